using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal
{
	internal class FloatingWindowController : NativeFloatingWindowHost
	{
		private PixelPoint? currentDragWindowPosition;
		private FloatingWindowDragController? dragController;
		private WindowState? restoredWindowState;

		/// <summary>
		/// Initializes an new instance of the <see cref="FloatingWindowController" /> class.
		/// </summary>
		/// <param name="dockHost">The <see cref="DockHost" /> owner.</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public FloatingWindowController(DockHost dockHost)
			: base(dockHost)
		{
			var window = GetChromedWindow();
			if (window is not null)
			{
				window.WindowState = dockHost.GetActualWindowState();
				window.Content = dockHost;
				UpdateWindowChrome();
			}
		}

		/// <summary>
		/// Called when the drag action has moved.
		/// </summary>
		/// <param name="e">The <see cref="DragEventArgs" /> instance containing the event data.</param>
		private void ChromedWindow_DragMove(object? sender, DragEventArgs e)
		{
			if (dragController is not null)
			{
				dragController.IsDragging = e.IsDetached;
				dragController.IsSuppressed = e.IsLocked;
			}

			currentDragWindowPosition = e.StartPoint;
		}

		/// <summary>
		/// Called when the drag action has started.
		/// </summary>
		/// <param name="e">The <see cref="DragEventArgs" /> instance containing the event data.</param>
		private void ChromedWindow_DragStarted(object? sender, DragEventArgs e)
		{
			var dockSite = DockSite;
			if (dockSite is null || DockHost is null)
				return;

			currentDragWindowPosition = e.StartPoint;
			this.dragController = dockSite.CreateFloatingWindowDragController(this);
		}

		/// <summary>
		/// Called when the drag action has stopped.
		/// </summary>
		/// <param name="e">The <see cref="DragCompletedEventArgs" /> instance containing the event data.</param>
		private void ChromedWindow_DragStopped(object? sender, DragCompletedEventArgs e)
		{
			// The position is cleared first, so GetSavedPosition returns null once the drag has
			// ended.
			currentDragWindowPosition = null;

			// A committed drag that has a drag controller completes its drop and drops the
			// controller. Otherwise the dock site is told the drag stopped, and the cancel flag is
			// the opposite of committed.
			if (!e.IsActive && this.dragController is not null)
			{
				this.dragController.CompleteDrop(null);
				this.dragController = null;
				return;
			}

			DockSite?.OnFloatingWindowDragStopped(this, e.IsActive, null);
		}

		/// <summary>
		/// Handles the pointer released event of the chromed window.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PointerReleasedEventArgs" /> instance containing the event data.</param>
		private void ChromedWindow_PointerReleased(object? sender, PointerReleasedEventArgs e)
		{
			// Only when the title bar is hidden: the release goes to the first container with a
			// selected window. If that container resets its drag-ready state, the event is marked
			// handled.
			if (DockHost is DockHost dockHost &&
				!dockHost.GetIsTitleBarVisible())
			{
				var toolWindowContainers = NodeSearch.FindNodes<ToolWindowContainer>(dockHost, null);
				if (toolWindowContainers is not null)
					foreach (var match in toolWindowContainers)
					{
						var container = match.GetNode();
						if (container?.SelectedWindow is not null)
						{
							e.Handled = container.TryResetDragReady();
							break;
						}
					}
			}
		}

		/// <summary>
		/// Called when the <see cref="WindowBase.Activated"/> event occurs for the window.
		/// </summary>
		private void newWindow_Activated(object? sender, EventArgs e)
		{
			var window = GetChromedWindow();
			if (window is not null)
				Dispatcher.UIThread.InvokeAsync(() => RestoreFocus(window), DispatcherPriority.Input);
		}

		/// <summary>
		/// Moves the focus to the <see cref="DockHost"/> when the active window holds no focused child element.
		/// </summary>
		/// <param name="window">The window that was activated.</param>
		private void RestoreFocus(ChromedWindow window)
		{
			// By the time the dispatcher runs this, the window may have been deactivated again.
			// Moving focus then would take it away from whichever window is now active.
			if (!window.IsActive)
				return;

			var focusedElement = FocusNavigation.GetFocusedElement(window);
			// Focus is left alone when a child element inside the window already holds keyboard
			// focus.
			if (focusedElement is not null &&
				!ReferenceEquals(focusedElement, window) &&
				window.IsKeyboardFocusWithin)
				return;

			var dockHost = DockHost;
			if (dockHost is not null)
				FocusNavigation.FocusInto(dockHost);
		}

		/// <inheritdoc />
		protected override ChromedWindow CreateWindow() => new SnappingChromedWindow();

		/// <inheritdoc/>
		protected override PixelPoint? GetSavedPosition()
		{
			return this.currentDragWindowPosition;
		}

		/// <inheritdoc />
		protected override void OnSizeChanged()
		{
			var dockHost = DockHost;
			if (dockHost is not null)
			{
				var window = GetChromedWindow();
				if (window is not null &&
					window.WindowState != dockHost.GetActualWindowState())
				{
					// The window is shown in the taskbar before it is minimized, so that a
					// minimized floating window can still be restored from the taskbar.
					if (dockHost.GetActualWindowState() == WindowState.Minimized)
						window.ShowInTaskbar = true;

					window.WindowState = dockHost.GetActualWindowState();
				}
			}
		}

		/// <inheritdoc />
		protected override void OnLayoutUpdated() => UpdateWindowChrome();

		/// <inheritdoc />
		protected override void OnWindowReplaced(Window? oldWindow, Window? newWindow)
		{
			if (oldWindow is not null)
			{
				// Handlers are moved from the old window to the new one. Without this, a replaced
				// window would keep raising events into this controller.
				oldWindow.Activated -= newWindow_Activated;

				if (oldWindow is SnappingChromedWindow oldChromedWindow)
				{
					oldChromedWindow.DragMove -= ChromedWindow_DragMove;
					oldChromedWindow.DragStarted -= ChromedWindow_DragStarted;
					oldChromedWindow.DragStopped -= ChromedWindow_DragStopped;
					oldChromedWindow.TitleBarPointerReleased -= ChromedWindow_PointerReleased;
				}
			}

			if (newWindow is not null)
			{
				newWindow.Activated += newWindow_Activated;

				if (newWindow is SnappingChromedWindow chromedWindow)
				{
					chromedWindow.DragMove += ChromedWindow_DragMove;
					chromedWindow.DragStarted += ChromedWindow_DragStarted;
					chromedWindow.DragStopped += ChromedWindow_DragStopped;
					chromedWindow.TitleBarPointerReleased += ChromedWindow_PointerReleased;
				}
			}

			// The base call comes after the handlers are wired, so that any events the base raises
			// on the new window are already seen.
			base.OnWindowReplaced(oldWindow, newWindow);
		}

		/// <inheritdoc />
		protected override void OnWindowLoaded()
		{
			if (this.restoredWindowState is WindowState windowState)
			{
				this.restoredWindowState = null;

				var window = GetChromedWindow();
				if (window is not null)
					window.WindowState = windowState;
			}
		}

		/// <inheritdoc />
		public override void SetDockState(bool asToolWindow, bool activate, bool asDialog)
		{
			var window = GetChromedWindow();
			if (window is null)
				return;

			// The window is put into Normal state before it is shown, and the earlier state is put
			// back in OnWindowLoaded. Any other state leaves restoredWindowState null, so a stale
			// value is never applied.
			if (window.WindowState != WindowState.Normal)
			{
				// Save the state, it is restored after the window has loaded
				this.restoredWindowState = window.WindowState;
				window.WindowState = WindowState.Normal;
			}
			else
				this.restoredWindowState = null;

			if (asDialog)
			{
				// Dialogs size themselves to their content only while they are being shown. At the
				// end of this method they go back to Manual, so later content changes do not
				// resize the window.
				window.SizeToContent = SizeToContent.WidthAndHeight;
			}
			else
			{
				ResetLayout();

				var dockSite = DockSite;
				if (asToolWindow &&
					dockSite?.IsFloatingWindowSnapToScreenEnabled == true)
					Detach();
			}

			// Make sure we're initialized before showing
			var dockHost = DockHost;
			// The template is applied before Show so that the content is built when the window
			// first measures itself.
			if (dockHost is not null &&
				!dockHost.IsInitialized)
				dockHost.ApplyTemplate();

			// The window gets an owner only when the host is meant to stay open when deactivated.
			// In every other case it is shown with no owner.
			Window? ownerWindow = DockHost?.GetIsRemainOpenOnDeactivate() == true ?
				DockSite?.FindAncestorOfType<Window>() : null;

			window.ShowActivated = activate;
			if (ownerWindow is not null)
				window.Show(ownerWindow);
			else
				window.Show();

			if (activate)
				window.Activate();
			else
				window.ShowActivated = true;

			window.SizeToContent = SizeToContent.Manual;
		}

		/// <inheritdoc />
		protected override void OnWindowStateChanged()
		{
			var window = GetChromedWindow();
			if (window is not null)
			{
				var dockHost = DockHost;
				if (dockHost is not null)
					window.ShowInTaskbar = dockHost.GetShowInTaskbar();
			}
		}

		/// <inheritdoc />
		protected override void UpdateWindowChrome()
		{
			var window = GetChromedWindow();
			if (window is null)
				return;

			var dockHost = DockHost;
			if (dockHost is null)
				return;

			var dockSite = DockSite;
			if (dockSite is null)
				return;

			window.IsTitleBarVisible = dockHost.GetIsTitleBarVisible();

			// Minimize and maximize permissions are applied only to these layout kinds. Restore is
			// offered when either of them is allowed.
			if (dockHost.LayoutKind is DockLayoutKind.ToolWindows or DockLayoutKind.Documents)
			{
				var hasMinimize = dockSite.FloatingToolWindowContainersHaveMinimizeButtons;
				var hasMaximize = dockSite.FloatingToolWindowContainersHaveMaximizeButtons;
				window.IsMinimizeButtonAllowed = hasMinimize;
				window.IsMaximizeButtonAllowed = hasMaximize;
				window.IsRestoreButtonAllowed = hasMaximize || hasMinimize;
			}

			window.IsCloseButtonAllowed = dockHost.CanClose;

			// This keeps ShowInTaskbar in step with the host each time the host changes.
			OnWindowStateChanged();
		}

		/// <inheritdoc />
		protected override void OnDockHostChanged()
		{
			var dockHost = DockHost;
			if (dockHost is not null)
			{
				var window = GetChromedWindow();
				if (window is not null)
					window.IsCloseButtonAllowed = dockHost.CanClose;
			}
		}

		/// <summary>
		/// Provides helpers for reading native sizing messages.
		/// </summary>
		private abstract class NativeHitTestHelper
		{
			/// <summary>
			/// Reads a native rectangle from the specified pointer.
			/// </summary>
			/// <param name="pointer">The pointer to the native rectangle.</param>
			/// <returns>The <see cref="PixelRect"/> that was read.</returns>
			public static PixelRect ReadPixelRect(nint pointer)
			{
				return Marshal.PtrToStructure<NativeRect>(pointer).ToPixelRect();
			}

			/// <summary>
			/// Maps the sizing edge of a sizing message to a resize operation.
			/// </summary>
			/// <param name="edge">The sizing edge.</param>
			/// <returns>The <see cref="ResizeOperation"/>, if the edge is known; otherwise, <c>null</c>.</returns>
			public static ResizeOperation? MapHitTestToResize(nint edge)
			{
				// This maps native sizing edge codes to resize operations. Any unknown code
				// returns null.
				switch (edge.ToInt32())
				{
					case 1:
						return ResizeOperation.Left;
					case 2:
						return ResizeOperation.Right;
					case 3:
						return ResizeOperation.Top;
					case 4:
						return ResizeOperation.TopLeft;
					case 5:
						return ResizeOperation.TopRight;
					case 6:
						return ResizeOperation.Bottom;
					case 7:
						return ResizeOperation.BottomLeft;
					case 8:
						return ResizeOperation.BottomRight;
					default:
						return null;
				}
			}

			/// <summary>
			/// Represents a native rectangle.
			/// </summary>
			internal struct NativeRect
			{
				public int Left;
				public int Top;
				public int Right;
				public int Bottom;

				public NativeRect()
				{
					Left = 0;
					Top = 0;
					Right = 0;
					Bottom = 0;
				}

				public static NativeRect FromPixelRect(PixelRect rect)
				{
					var result = new NativeRect();
					result.Left = rect.X;
					result.Top = rect.Y;
					result.Right = rect.Right;
					result.Bottom = rect.Bottom;
					return result;
				}

				public readonly PixelRect ToPixelRect()
				{
					return new PixelRect(Left, Top, Right - Left, Bottom - Top);
				}
			}
		}

		/// <summary>
		/// Represents a <see cref="ChromedWindow" /> that hosts the <see cref="DockHost" /> and snaps to other floating windows.
		/// </summary>
		private class SnappingChromedWindow : ChromedWindow, ISnapTarget
		{
			private const uint WM_SIZING = 0x0214;
			private const uint WM_EXITSIZEMOVE = 0x0232;

			private PixelVector? centerPointInDockHostDragRegion;
			private double currentMagnetismGapDistance;
			private double currentMagnetismSnapDistance;
			private List<ISnapTarget>? dragRegionItems;

			/// <summary>
			/// Initializes a new instance of the <see cref="SnappingChromedWindow" /> class.
			/// </summary>
			public SnappingChromedWindow()
				: base()
			{ }

			/// <summary>
			/// Applies a magnetism (snap) to the floating window based on the specified position.
			/// </summary>
			/// <param name="pointerWindowPosition">A pixel point that represents the window position for the pointer.</param>
			/// <param name="proposedWindowBounds">A rect that represents the proposed window bounds.</param>
			/// <returns>
			/// The magnetism applied rect for that bounds, or the original bounds rect if no magnetism applied.
			/// </returns>
			private Rect ApplyMagnetism(PixelPoint pointerWindowPosition, Rect proposedWindowBounds)
			{
				if (this.dragRegionItems is null ||
					this.dragRegionItems.Count == 0)
					return proposedWindowBounds;

				// If not already set, store a pixel vector from this window (top-left) to the pointer
				if (this.centerPointInDockHostDragRegion is null)
					this.centerPointInDockHostDragRegion = (PixelVector)(pointerWindowPosition - PixelPoint.FromPoint(proposedWindowBounds.Position, 1.0));

				// Realign this window with the pointer
				var alignedBounds = proposedWindowBounds.Translate(new Vector(
					pointerWindowPosition.X - (proposedWindowBounds.X + this.centerPointInDockHostDragRegion.Value.X),
					pointerWindowPosition.Y - (proposedWindowBounds.Y + this.centerPointInDockHostDragRegion.Value.Y)
				));

				var magnetizedBounds = MagnetismCalculator.GetDragRegionMagnetBounds(
					this.currentMagnetismGapDistance,
					this.currentMagnetismSnapDistance,
					this.dragRegionItems,
					this,
					alignedBounds);

				// If the magnetism calculation leaves the aligned bounds unchanged, the proposed
				// bounds are returned instead. The realignment on its own therefore never moves
				// the window.
				if (magnetizedBounds != alignedBounds)
					return alignedBounds.Translate(new Vector(magnetizedBounds.X - alignedBounds.X, magnetizedBounds.Y - alignedBounds.Y));
				else
					return proposedWindowBounds;
			}

			/// <summary>
			/// Calculates the bounds for the window that will represent a resize operation.
			/// </summary>
			/// <param name="operation">The operation.</param>
			/// <param name="desiredBounds">The desired window bounds.</param>
			/// <returns>
			/// A <see cref="Rect" /> value for the window bounds with magnetism applied to the moved edges.
			/// </returns>
			private Rect GetCalculatedDragRegionBounds(ResizeOperation operation, Rect desiredBounds)
			{
				if (this.dragRegionItems is null ||
					this.dragRegionItems.Count == 0)
					return desiredBounds;

				var left = desiredBounds.Left;
				var right = desiredBounds.Right;
				var top = desiredBounds.Top;
				var bottom = desiredBounds.Bottom;

				// Horizontal and vertical edges are handled in two separate switches so that
				// corner operations snap both of their edges. Any edge that is not being moved
				// keeps its desired value.
				switch (operation)
				{
					case ResizeOperation.Left:
					case ResizeOperation.TopLeft:
					case ResizeOperation.BottomLeft:
						left = GetDragRegionCoordinate(Dock.Left, desiredBounds);
						break;

					case ResizeOperation.Right:
					case ResizeOperation.TopRight:
					case ResizeOperation.BottomRight:
						right = GetDragRegionCoordinate(Dock.Right, desiredBounds);
						break;
				}

				switch (operation)
				{
					case ResizeOperation.Top:
					case ResizeOperation.TopLeft:
					case ResizeOperation.TopRight:
						top = GetDragRegionCoordinate(Dock.Top, desiredBounds);
						break;

					case ResizeOperation.Bottom:
					case ResizeOperation.BottomLeft:
					case ResizeOperation.BottomRight:
						bottom = GetDragRegionCoordinate(Dock.Bottom, desiredBounds);
						break;
				}

				return new Rect(left, top, right - left, bottom - top);
			}

			/// <summary>
			/// Gets the drag region coordinate.
			/// </summary>
			/// <param name="side">The side.</param>
			/// <param name="bounds">The proposed window bounds.</param>
			/// <returns>
			/// A coordinate value that represents the limits for the the specified side.
			/// </returns>
			private double GetDragRegionCoordinate(Dock side, Rect bounds)
			{
				var value = side switch
				{
					Dock.Left => bounds.Left,
					Dock.Top => bounds.Top,
					Dock.Right => bounds.Right,
					Dock.Bottom => bounds.Bottom,
					_ => 0.0
				};

				// The result is rounded because it is written back as whole pixels in the sizing
				// message.
				return Math.Round(MagnetismCalculator.GetDragRegionCoordinate(
					currentMagnetismGapDistance,
					currentMagnetismSnapDistance,
					dragRegionItems,
					this,
					bounds,
					value,
					side));
			}

			/// <summary>
			/// Clears the drag region items.
			/// </summary>
			private void clearDragRegionItems()
			{
				this.dragRegionItems = null;
				this.centerPointInDockHostDragRegion = null;
			}

			/// <summary>
			/// Initializes the drag region items from the other floating windows of the dock site.
			/// </summary>
			private void initializeDragRegionItems()
			{
				clearDragRegionItems();

				var dockHost = Content as DockHost;
				var dockSite = dockHost?.DockSite;
				if (dockSite is null)
					return;

				this.currentMagnetismGapDistance = dockSite.MagnetismGapDistance;
				this.currentMagnetismSnapDistance = dockSite.MagnetismSnapDistance;
				// A snap distance that is zero, negative or NaN leaves dragRegionItems null, which
				// turns snapping off. While sizing, that means the targets are rebuilt on every
				// sizing message.
				if (!(this.currentMagnetismSnapDistance > 0.0))
					return;

				this.dragRegionItems = new List<ISnapTarget>();
				foreach (var otherDockHost in dockSite.GetDockHosts())
				{
					// The window being dragged is never its own snap target.
					if (otherDockHost is null || otherDockHost == dockHost)
						continue;

					var window = otherDockHost.FindAncestorOfType<Window>();
					// Each target's bounds are captured here, once per drag. If another window
					// moves during this drag, its snap target keeps the old bounds.
					if (window is not null)
						this.dragRegionItems.Add(new WindowSnapTarget(window));
				}
			}

			/// <inheritdoc />
			internal override void OnDragStarted(DragEventArgs e)
			{
				initializeDragRegionItems();

				base.OnDragStarted(e);
			}

			/// <inheritdoc />
			internal override void OnDragMove(DragEventArgs e)
			{
				// Apply magnetism for floating windows
				if (e.StartPoint is PixelPoint pointerWindowPosition &&
					e.EndPoint is PixelPoint windowPosition)
				{
					var desiredBounds = new Rect(new Point(windowPosition.X, windowPosition.Y), this.Bounds.Size);
					var magnetizedBounds = ApplyMagnetism(pointerWindowPosition, desiredBounds);
					if (desiredBounds != magnetizedBounds)
						e.EndPoint = PixelPoint.FromPoint(magnetizedBounds.Position, 1.0);
				}

				base.OnDragMove(e);
			}

			/// <inheritdoc />
			internal override void OnDragStopped(DragCompletedEventArgs e)
			{
				clearDragRegionItems();

				base.OnDragStopped(e);
			}

			/// <inheritdoc />
			protected override Type StyleKeyOverride => typeof(ChromedWindow);

			/// <summary>
			/// Overridden WndProc provides access to snapping.
			/// </summary>
			/// <param name="hWnd">Window Handle of the form.</param>
			/// <param name="msg">Message received.</param>
			/// <param name="wParam">First message parameter.</param>
			/// <param name="lParam">Second message parameter.</param>
			/// <param name="handled">Whether we've already handled this message during our function's execution.</param>
			/// <returns>The result of the message.</returns>
			protected override IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool handled)
			{
				handled = false;

				IntPtr result = IntPtr.Zero;

				if (msg == WM_SIZING)
				{
					// A native resize does not go through OnDragStarted, so the snap targets are
					// built when the first sizing message arrives. A null list means they have not
					// been built yet. An empty list means they were built and nothing is in range.
					if (this.dragRegionItems is null)
						initializeDragRegionItems();

					// Only known sizing edges are snapped. For any other edge code the message is
					// left as it is, and nothing is written back through lParam.
					if (NativeHitTestHelper.MapHitTestToResize(wParam) is ResizeOperation operation)
					{
						// The message holds the rectangle where the window is about to be placed
						var proposedBounds = NativeHitTestHelper.ReadPixelRect(lParam).ToRect(1.0);
						var snappedBounds = GetCalculatedDragRegionBounds(operation, proposedBounds);
						if (proposedBounds != snappedBounds)
							Marshal.StructureToPtr(NativeHitTestHelper.NativeRect.FromPixelRect(PixelRect.FromRect(snappedBounds, 1.0)), lParam, false);
					}
				}
				else
				{
					// The snap targets of a native resize are released when the sizing loop ends.
					if (msg == WM_EXITSIZEMOVE)
						clearDragRegionItems();

					result = base.WndProc(hWnd, msg, wParam, lParam, ref handled);
				}

				return result;
			}

			#region ISnapTarget Members

			Rect ISnapTarget.Bounds
			{
				get { return Bounds; }
			}

			#endregion
		}

		/// <summary>
		/// Represents another floating window that is a magnetism target.
		/// </summary>
		private class WindowSnapTarget : ISnapTarget
		{
			private Rect bounds;

			/// <summary>
			/// Initializes a new instance of the <see cref="WindowSnapTarget" /> class.
			/// </summary>
			/// <param name="window">The window.</param>
			public WindowSnapTarget(Window window)
			{
				var position = window.Position;
				// The size is converted to screen pixels so it matches window.Position, which is
				// already in pixels. Both are then used with a scale of 1.0.
				var size = window.SizeToScreen(window.Bounds.Size);
				Bounds = new Rect(position.ToPoint(1.0), size.ToSize(1.0));
			}

			/// <inheritdoc />
			public Rect Bounds
			{
				get => this.bounds;
				private set => this.bounds = value;
			}
		}
	}
}
