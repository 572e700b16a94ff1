using System;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
#if CODE_ANALYSIS
using System.Diagnostics.CodeAnalysis;
#endif
namespace QuaneniaSoftware.Internal {
	#region FloatingWindowHost
	/// <summary>
	/// Provides a base implementation for hosting a dock host within a floating window.
	/// </summary>
	internal abstract partial class FloatingWindowHost : DockHostAdapter, DockGuideSource, IWindowHost {

		private IPointer pointer;
		private FloatingWindowControl floatingWindow;
		private Point floatingWindowPointerOrigin;
		private FloatingWindowDragController dragController;

		/// <summary>
		/// Applies the chrome settings to the floating window.
		/// </summary>
		protected abstract void ApplyChromeSettings();

#if CODE_ANALYSIS
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
#endif
		protected FloatingWindowHost(DockHost dockHost)
			: base(dockHost) {

			SetFloatingWindow(new FloatingWindowControl(this));
			GetFloatingWindowControl().Width = dockHost.GetFloatingWindowDesiredSize().Width.ClampToRange(GetFloatingWindowControl().MinWidth, GetFloatingWindowControl().MaxWidth);
			GetFloatingWindowControl().Height = dockHost.GetFloatingWindowDesiredSize().Height.ClampToRange(GetFloatingWindowControl().MinHeight, GetFloatingWindowControl().MaxHeight);

			var floatingLocation = dockHost.GetFloatingWindowLocation();
			if (floatingLocation != null) {
				GetFloatingWindowControl().Left = floatingLocation.Value.X;
				GetFloatingWindowControl().Top = floatingLocation.Value.Y;
			}

			ApplyChromeSettings();
		}

		/// <summary>
		/// Starts dragging the floating window with the pointer.
		/// </summary>
		/// <param name="e">An instance of <see cref="PointerEventArgs"/> containing event data.</param>
		private void DockHost_FirstMovePointerOrigin(PointerEventArgs e) {
			EndDrag(false);
			if (DockHost is null) return;

			var dockSite = DockSite;
			if (dockSite is null) return;

			var floatingWindow = GetFloatingWindowControl();
			if (floatingWindow is null) return;

			dockSite.PointerCaptureLost += DockSite_FloatingWindow_CaptureChanged;
			dockSite.PointerMoved += DockSite_MouseMove;
			dockSite.PointerReleased += DockSite_FloatingWindow_CaptureChanged;

			var mousePoint = e.GetPosition(dockSite);

			this.floatingWindowPointerOrigin = new Point(floatingWindow.Left - mousePoint.X, floatingWindow.Top - mousePoint.Y);

			pointer = e.Pointer;
			pointer.Capture(floatingWindow);

			SetDragSource(dockSite.CreateFloatingWindowDragController(this));
			GetDragSource().Changed += DragSource_Changed;
		}

		/// <summary>
		/// Occurs when the pointer capture is lost or the pointer is released.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">An instance of <see cref="EventArgs"/> containing event data.</param>
		private void DockSite_FloatingWindow_CaptureChanged(object sender, EventArgs e) {
			EndDrag(true);
		}

		/// <summary>
		/// Occurs when the drag controller changes.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">An instance of <see cref="EventArgs"/> containing event data.</param>
		private void DragSource_Changed(object sender, EventArgs e) {
			OnDragEnded();
		}

		/// <summary>
		/// Occurs when the LocationChanged event occurs.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void FloatingWindow_LocationChanged(object sender, RoutedEventArgs e) {
			var floatingWindow = GetFloatingWindowControl();
			if ((floatingWindow is not null) && (floatingWindow.WindowState == WindowState.Normal))
				SaveFloatingWindowLocation();

			UpdateFloatingWindowPosition();
		}

		/// <summary>
		/// Occurs when the SizeChanged event occurs.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void FloatingWindow_SizeChanged(object sender, RoutedEventArgs e) {
			var dockHost = DockHost;
			if (dockHost is null) return;
			var floatingWindow = GetFloatingWindowControl();
			if (floatingWindow is null) return; 
			if (floatingWindow.WindowState == WindowState.Normal) {
				dockHost.SaveFloatingWindowDesiredSize(floatingWindow.Bounds.Size);
			}
		}

		/// <summary>
		/// Occurs when the StateChanged event occurs.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">An instance of <see cref="RoutedEventArgs"/> containing event data.</param>
		private void FloatingWindow_StateChanged(object sender, RoutedEventArgs e) {
			var dockHost = DockHost;
			if (dockHost is null) return;
			var floatingWindow = GetFloatingWindowControl();
			if (floatingWindow is null) return;
			dockHost.SaveFloatingWindowState(floatingWindow.WindowState);
		}

		/// <summary>
		/// Ends any drag in progress and releases the pointer capture.
		/// </summary>
		/// <param name="isCommitted">Whether the drag ended by releasing the pointer.</param>
		private void EndDrag(bool isCommitted) {
			if (GetDragSource() is not null) {
				GetDragSource().Changed -= DragSource_Changed;
				SetDragSource(null);
			}

			var dockSite = DockSite;
			if (dockSite is not null) {
				dockSite.PointerCaptureLost -= DockSite_FloatingWindow_CaptureChanged;
				dockSite.PointerMoved -= DockSite_MouseMove;
				dockSite.PointerReleased -= DockSite_FloatingWindow_CaptureChanged;
				dockSite.OnFloatingWindowDragStateChanged(this, isCommitted, () => OnDragStateChanged(isCommitted));
			}

			if (pointer is not null) {
				pointer.Capture(null);
				pointer = null;
			}
		}


		/// <summary>
		/// Saves the location.
		/// </summary>
		private void SaveFloatingWindowLocation() {
            var dockHost = DockHost;
            if (dockHost is not null)
                dockHost.SaveFloatingWindowLocation(GetFloatingPosition());
		}

		private void UpdateFloatingWindowPosition()
        {
			var floatingWindow = GetFloatingWindowControl();
			if (floatingWindow is null) return;
            Canvas.SetLeft(floatingWindow, floatingWindow.Left);
            Canvas.SetTop(floatingWindow, floatingWindow.Top);
		}


		/// <summary>
		/// Gets the floating window.
		/// </summary>
		/// <returns>The floating window.</returns>
		internal FloatingWindowControl GetFloatingWindowControl() {
			return floatingWindow;
		}

		/// <summary>
		/// Sets the floating window.
		/// </summary>
		/// <param name="value">The floating window.</param>
		internal void SetFloatingWindow(FloatingWindowControl value) {
			if (floatingWindow == value)
				return;

			if (floatingWindow is not null) {
				// Unbind properties
				floatingWindow.LocationChanged -= FloatingWindow_LocationChanged;
				floatingWindow.SizeChanged -= FloatingWindow_SizeChanged;
				floatingWindow.StateChanged -= FloatingWindow_StateChanged;
				floatingWindow.ClearValue(WindowControl.IconProperty);
				floatingWindow.ClearValue(WindowControl.IconTemplateProperty);
				floatingWindow.ClearValue(WindowControl.TitleProperty);
			}

			floatingWindow = value;

			if (floatingWindow is not null) {
				// Bind properties
				floatingWindow.LocationChanged += FloatingWindow_LocationChanged;
				floatingWindow.SizeChanged += FloatingWindow_SizeChanged;
				floatingWindow.StateChanged += FloatingWindow_StateChanged;
				var dockHost = DockHost;
				if (dockHost is not null) {
					floatingWindow.BindToProperty(WindowControl.IconProperty, dockHost, DockHost.IconProperty, BindingMode.OneWay);
					floatingWindow.BindToProperty(WindowControl.IconTemplateProperty, dockHost, DockHost.IconTemplateProperty, BindingMode.OneWay);
					floatingWindow.BindToProperty(WindowControl.TitleProperty, dockHost, DockHost.TitleProperty, BindingMode.OneWay);
				}
			}
		}

		/// <summary>
		/// Applies the size from the floating window opening event.
		/// </summary>
		protected override void ResetLayout() {
			var dockHost = DockHost;
			if (dockHost is null) return;
			var dockSite = DockSite;
			if (dockSite is null) return;
			var floatingWindow = GetFloatingWindowControl();
			if (floatingWindow is null) return;

			if (floatingWindow.WindowState != WindowState.Normal)
				return;

			var floatingWindowDesiredSize = dockHost.GetFloatingWindowDesiredSize();
			var eventArgs = new FloatingWindowOpeningEventArgs(dockHost) {
				Size = floatingWindowDesiredSize
			};
			dockSite.OnFloatingWindowOpening(eventArgs);

			var size = eventArgs.Size;
			if (!floatingWindowDesiredSize.Width.IsCloseTo(size.Width, FloatingPointPrecision.NextHigher))
				floatingWindow.Width = size.Width;

			if (!floatingWindowDesiredSize.Height.IsCloseTo(size.Height, FloatingPointPrecision.NextHigher))
				floatingWindow.Height = size.Height;
		}

		/// <summary>
		/// Ends any drag in progress.
		/// </summary>
		public override void Refresh() {
			EndDrag(false);
		}

		/// <summary>
		/// Gets the drag controller.
		/// </summary>
		/// <returns>The drag controller.</returns>
		protected FloatingWindowDragController GetDragSource() {
			return dragController;
		}

		/// <summary>
		/// Sets the drag controller.
		/// </summary>
		/// <param name="value">The drag controller.</param>
		private void SetDragSource(FloatingWindowDragController value) {
			dragController = value;
		}

		/// <summary>
		/// Gets the location of the floating window.
		/// </summary>
		/// <returns>The location of the floating window.</returns>
		public Point GetFloatingPosition() {
			var floatingWindow = GetFloatingWindowControl();
			return floatingWindow is null ? default : new Point(floatingWindow.Left, floatingWindow.Top);
		}

		/// <summary>
		/// Sets the location of the floating window.
		/// </summary>
		/// <param name="value">The location.</param>
		public void SetFloatingPosition(Point value) {
			var floatingWindow = GetFloatingWindowControl();
			if (floatingWindow is null) return;
			floatingWindow.Left = value.X;
			floatingWindow.Top = value.Y;
		}

		/// <summary>
		/// Releases the floating window from the dock site.
		/// </summary>
		protected override void OnDockSiteChanged() {
			var floatingWindow = GetFloatingWindowControl();
			if (floatingWindow is null) return;

			var dockSite = DockSite;

			// Clear the content
			floatingWindow.Content = null;

			// Clear the reference to the DockHost
			DockHost = null;

			if (dockSite is not null)
				dockSite.RemoveFloatingWindow(floatingWindow);

			SetFloatingWindow(null);
		}

		/// <summary>
		/// Handles when the host pointer button is pressed.
		/// </summary>
		/// <param name="e">The <see cref="PointerPressRoutedEventArgs"/> instance containing the event data.</param>
		protected override void OnDockEventRaised(PointerPressRoutedEventArgs e) {
			var floatingWindow = GetFloatingWindowControl();
			if (floatingWindow is null) return;

			if (!floatingWindow.IsActive)
				SetDockState(false, true, false);

			var dockSite = DockSite;
			if (dockSite is null) return;

			var pointerEventArgs = e.GetSourceEventArgs();
			if (pointerEventArgs is null) return;

			// Move floating window
			var offset = DockHost?.GetFloatingWindowOffset();
			if (offset.HasValue && (offset.Value != Vector.Zero)) {
				DockHost.SetFloatingWindowOffset(Vector.Zero);
				if (offset.Value.X != 0)
					floatingWindow.Left -= offset.Value.X;
				if (offset.Value.Y != 0)
					floatingWindow.Top -= offset.Value.Y;
			}

			dockSite.PrepareFloatingWindowDrag();
			DockHost_FirstMovePointerOrigin(pointerEventArgs);
		}

		/// <summary>
		/// Applies the dock host's window state to the floating window.
		/// </summary>
		protected override void OnSizeChanged() {
			var dockHost = DockHost;
			if (dockHost is null) return;
			var floatingWindow = GetFloatingWindowControl();
			if (floatingWindow is null) return;

			if (floatingWindow.WindowState != dockHost.GetFloatingWindowState())
				floatingWindow.WindowState = dockHost.GetFloatingWindowState();
		}

		/// <summary>
		/// Applies the chrome settings.
		/// </summary>
		protected override void OnLayoutUpdated() {
			ApplyChromeSettings();
		}

		/// <summary>
		/// Updates the min and max sizes of the floating window.
		/// </summary>
		protected override void OnActiveStateChanged() {
			var dockHost = DockHost;
			if (dockHost is null)
				return;
			var floatingWindow = GetFloatingWindowControl();
            if (floatingWindow is null)
                return;

            var minPadding = floatingWindow.BorderThickness;

            // Update the min size from the content
            var calculatedMinSize = dockHost.GetFloatingWindowDesiredMinSize();
            var adder = (dockHost.LayoutKind == DockLayoutKind.Single) ? 0.0 : 28.0;
            floatingWindow.MinWidth = Math.Max(136, minPadding.Left + dockHost.Padding.Left + calculatedMinSize.Width + dockHost.Padding.Right + minPadding.Right);
            floatingWindow.MinHeight = Math.Max(50, minPadding.Top + adder + dockHost.Padding.Top + calculatedMinSize.Height + dockHost.Padding.Bottom + minPadding.Bottom);

            // Update the max size from the content
            var calculatedMaxSize = dockHost.GetFloatingWindowDesiredMaxSize();
            floatingWindow.MaxWidth = Math.Max(floatingWindow.MinWidth, minPadding.Left + dockHost.Padding.Left + calculatedMaxSize.Width + dockHost.Padding.Right + minPadding.Right);
            floatingWindow.MaxHeight = Math.Max(floatingWindow.MinHeight, minPadding.Top + adder + dockHost.Padding.Top + calculatedMaxSize.Height + dockHost.Padding.Bottom + minPadding.Bottom);
		}

		/// <summary>
		/// Occurs when the drag controller changes.
		/// </summary>
		protected virtual void OnDragEnded() {
		}

		/// <summary>
		/// Occurs when a drag ends.
		/// </summary>
		/// <param name="isCommitted">Whether the drag ended by releasing the pointer.</param>
		protected virtual void OnDragStateChanged(bool isCommitted) {
		}

		/// <summary>
		/// Updates the bounds of the floating window.
		/// </summary>
		/// <param name="snapToScreenBounds">Whether to snap to the screen bounds.</param>
		/// <param name="updateLayout">Whether to update the layout.</param>
		/// <param name="forceComputedSize">Whether to force a computed size.</param>
		public override void SetDockState(bool snapToScreenBounds, bool updateLayout, bool forceComputedSize) {
			var dockSite = DockSite;
			if (dockSite is null) return;
			var floatingWindow = GetFloatingWindowControl();
			if (floatingWindow is null) return;

			if (!forceComputedSize) {
				ResetLayout();

				if (snapToScreenBounds) {
					if (dockSite.IsFloatingWindowSnapToScreenEnabled)
						Detach();
				}
			}

			// Update floating window bounds
			dockSite.UpdateFloatingWindowBounds(floatingWindow);

			if (forceComputedSize) {
				floatingWindow.UpdateLayout();
				floatingWindow.Width = double.NaN;
				floatingWindow.Height = double.NaN;
				floatingWindow.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				floatingWindow.Width = Math.Ceiling(floatingWindow.DesiredSize.Width);
				floatingWindow.Height = Math.Ceiling(floatingWindow.DesiredSize.Height);
			}
		}

		/// <summary>
		/// Snaps the floating window to the screen bounds.
		/// </summary>
		protected override void Detach() {
			var dockSite = DockSite;
			if (dockSite is null) return;
			var floatingWindow = GetFloatingWindowControl();
			if (floatingWindow is null) return;

			var dockSiteScreenBounds = new Rect(new Point(), dockSite.Bounds.Size);

			var snappedBounds = DockHostAdapter.ConstrainRectToBounds(floatingWindow.LayoutBounds, dockSiteScreenBounds, dockSite.FloatingWindowSnapToScreenThreshold);
			if (!floatingWindow.Left.IsCloseTo(snappedBounds.Left, FloatingPointPrecision.NextHigher)) floatingWindow.Left = snappedBounds.Left;
			if (!floatingWindow.Top.IsCloseTo(snappedBounds.Top, FloatingPointPrecision.NextHigher)) floatingWindow.Top = snappedBounds.Top;
		}

		/// <summary>
		/// Gets the floating window.
		/// </summary>
		/// <returns>The floating window.</returns>
		public override FloatingWindowControl GetFloatingWindow() {
			return GetFloatingWindowControl();
		}
	}
	#endregion
}
