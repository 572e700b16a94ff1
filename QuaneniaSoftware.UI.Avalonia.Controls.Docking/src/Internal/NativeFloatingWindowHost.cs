namespace QuaneniaSoftware.Internal;

using System;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Converters;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Platform;

/// <summary>
/// Provides an adapter between a floating <see cref="ChromedWindow"/> and a <see cref="DockHost"/>.
/// </summary>
internal abstract class NativeFloatingWindowHost : DockHostAdapter, IDockHostAware, IWindowHost
{
	private bool isClosingViaWindow;
	private ChromedWindow window;
	private bool isFloating;
	private FloatingWindowDragController layoutNotifier;

	/// <summary>
	/// Creates the window.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
	protected NativeFloatingWindowHost(DockHost dockHost) : base(dockHost)
	{
		// CreateWindow is abstract and runs inside the constructor, so an override must not depend
		// on its own subclass fields, which are not set yet.
		var window = this.CreateWindow();
		this.SetFloating(true);

		// Size
		window.Width = dockHost.FloatingWindowDockedSize.Width.ClampToRange(window.MinWidth, window.MaxWidth);
		window.Height = dockHost.FloatingWindowDockedSize.Height.ClampToRange(window.MinHeight, window.MaxHeight);
		Point? windowOrigin = dockHost.FloatingWindowOrigin;
		if (windowOrigin == null)
		{
			// With no saved origin the window starts centred on its owner; otherwise it is placed
			// at the rounded origin.
			window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
		}
		else
		{
			// Move to point
			Avalonia.PixelPoint windowPosition = new(
				(int)windowOrigin.Value.X.Round(),
				(int)windowOrigin.Value.Y.Round());
			window.WindowStartupLocation = WindowStartupLocation.Manual;
			window.MoveTo(windowPosition);
		}

		// Initialize (which wires up events)
		this.SetChromedWindow(window);
	}

	/// <summary>
	/// Gets the saved window position.
	/// </summary>
	/// <returns>The saved window position, if any.</returns>
	protected abstract Avalonia.PixelPoint? GetSavedPosition();

	/// <summary>
	/// Creates a new window instance.
	/// </summary>
	/// <returns>A new window instance.</returns>
	protected abstract ChromedWindow CreateWindow();

	/// <summary>
	/// Called when the layout notifier raises its changed event.
	/// </summary>
	private void OnLayoutNotifierChanged(object sender, EventArgs e)
	{
		this.OnLayoutChanged();
	}

	/// <summary>
	/// Occurs when the window is closed.
	/// </summary>
	private void OnWindowClosed(object sender, EventArgs e)
	{
		// The content is detached before the window reference is dropped, so the panel can be
		// placed in another host.
		ChromedWindow window = this.GetChromedWindow();
		if (window is not null)
			window.Content = null;

		this.ClearWindowContent();
		this.SetChromedWindow(null);
	}

	/// <summary>
	/// Occurs when the window is closing.
	/// </summary>
	private void OnWindowClosing(object sender, WindowClosingEventArgs e)
	{
		// Prevent re-entrance
		if (this.isClosingViaWindow)
			return;
		// Another handler has already cancelled, so the dock host is not asked to close.
		if (e.Cancel)
			return;

		if (DockHost is {} dockHost)
		{
			// Only a close from the window itself (for example the close button) asks the dock
			// host. Other close reasons, such as an owner or the application closing, go through
			// unchanged.
			if (e.CloseReason == WindowCloseReason.WindowClosing)
			{
				if (dockHost.CanClose)
				{
					try
					{
						// The flag stays set while the dock host closes, so OnDockSiteChanged does
						// not call Close on a window that is already closing, and a nested Closing
						// event returns at once. The finally block clears it even if Close throws.
						this.isClosingViaWindow = true;
						// The window closes only when the dock host reports that it closed; a
						// panel that refuses keeps its window open.
						e.Cancel = !dockHost.Close(dockHost.IsActive);
					}
					finally
					{
						this.isClosingViaWindow = false;
					}
				}
				else
					e.Cancel = true;
			}
		}
	}

	/// <summary>
	/// Occurs when the window has loaded.
	/// </summary>
	private void OnWindowLoaded(object sender, RoutedEventArgs e)
	{
		this.OnWindowLoaded();
	}

	/// <summary>
	/// Occurs when the window position changes.
	/// </summary>
	private void OnWindowPositionChanged(object sender, PixelPointEventArgs e)
	{
		ChromedWindow window = this.GetChromedWindow();
		if (window is null)
			return;

		if (DockHost is null)
			return;

		// Only moves in the normal state are saved as the floating origin, so a maximized position
		// does not overwrite where the window comes back to.
		if (window.WindowState == WindowState.Normal)
			this.NotifyWindowDragged();

		DockSite dockSite = this.DockSite;
		if (dockSite is null)
			return;

		// The dock site is told about moves only while it is dragging a floating window, and only
		// when a saved position exists.
		if (!dockSite.IsFloatingWindowDragging)
			return;

		// Notify dock site and pass the position
		Avalonia.PixelPoint? position = this.GetSavedPosition();
		if (!position.HasValue)
			return;

		Avalonia.PixelPoint pixelPosition = position.Value;
		dockSite.NotifyWindowDragMove(new Avalonia.Point(pixelPosition.X, pixelPosition.Y));
	}

	/// <summary>
	/// Called when the window's size changes.
	/// </summary>
	/// <param name="sender">The object sending the event.</param>
	/// <param name="e">A <see cref="SizeChangedEventArgs"/> that contains the event data.</param>
	private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
	{
		ChromedWindow window = this.GetChromedWindow();
		if (window is null)
			return;

		DockHost dockHost = DockHost;
		if (dockHost is null)
			return;

		Avalonia.Size newSize = e.NewSize;

		// Apply the new size to the docked content
		if (dockHost.Child is DockablePanel dockablePanel)
		{
			// Each axis is compared with the stored docked size on its own, so only an axis that
			// really changed is written to the panel. The stored size is read again before the
			// height check because setting DockedSize on the panel may update it.
			Avalonia.Size windowSize = dockHost.FloatingWindowDockedSize;
			if (!windowSize.Width.IsCloseTo(newSize.Width))
			{
				dockablePanel.DockedSize = new Avalonia.Size(
					newSize.Width,
					dockablePanel.DockedSize.Height);
			}

			windowSize = dockHost.FloatingWindowDockedSize;
			if (!windowSize.Height.IsCloseTo(newSize.Height))
			{
				dockablePanel.DockedSize = new Avalonia.Size(
					dockablePanel.DockedSize.Width,
					newSize.Height);
			}
		}

		// Maximized or minimized sizes are not stored, so the size saved for restoring stays the
		// last normal size.
		if (window.WindowState != WindowState.Normal)
			return;

		dockHost.FloatingWindowDockedSize = newSize;
	}

	/// <summary>
	/// Called when the window's window state changes.
	/// </summary>
	/// <param name="sender">The object sending the event.</param>
	/// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
	private void OnWindowWindowStateChanged(object sender, EventArgs e)
	{
		ChromedWindow window = this.GetChromedWindow();
		if (window is null)
			return;

		if (DockHost is {} dockHost)
		{
			dockHost.FloatingWindowState = window.WindowState;
			this.OnWindowStateChanged();
		}
	}

	/// <summary>
	/// Stores the window position on the dock host.
	/// </summary>
	private void NotifyWindowDragged()
	{
		if (DockHost is {} dockHost)
		{
			dockHost.FloatingWindowOrigin = new Avalonia.Point(this.GetWindowPosition().X, this.GetWindowPosition().Y);
		}
	}

	/// <summary>
	/// Gets the window.
	/// </summary>
	/// <returns>The window.</returns>
	internal ChromedWindow GetChromedWindow() => this.window;

	/// <summary>
	/// Wires up the window.
	/// </summary>
	/// <param name="window">The <see cref="ChromedWindow"/>.</param>
	internal void SetChromedWindow(ChromedWindow window)
	{
		// Setting the same window twice is ignored, so its handlers are never attached twice.
		if (this.window == window)
			return;

		ChromedWindow oldWindow = this.window;

		// Unwire the old object
		if (this.window != null)
		{
			this.window.Closed -= this.OnWindowClosed;
			this.window.Closing -= this.OnWindowClosing;
			this.window.Loaded -= this.OnWindowLoaded;
			this.window.PositionChanged -= this.OnWindowPositionChanged;
			this.window.SizeChanged -= this.OnWindowSizeChanged;
			this.window.RemoveWindowStateChanged(this.OnWindowWindowStateChanged);
			// Clearing the bindings releases the old window from the dock host's icon, title and
			// flow direction.
			this.window.ClearValue(Window.IconProperty);
			this.window.ClearValue(Window.TitleProperty);
			this.window.ClearValue(Visual.FlowDirectionProperty);
		}

		// Assign
		this.window = window;

		// Wire new object (if not null)
		if (this.window != null)
		{
			this.window.Closed += this.OnWindowClosed;
			this.window.Closing += this.OnWindowClosing;
			this.window.Loaded += this.OnWindowLoaded;
			this.window.PositionChanged += this.OnWindowPositionChanged;
			this.window.SizeChanged += this.OnWindowSizeChanged;
			this.window.AddWindowStateChanged(this.OnWindowWindowStateChanged);

			DockHost dockHost = DockHost;
			if (dockHost is not null)
			{
				this.window.BindToProperty(Window.IconProperty, dockHost, DockHost.IconProperty, BindingMode.OneWay, new WindowIconConverter(), dockHost.IconTemplate);
				this.window.BindToProperty(Window.TitleProperty, dockHost, DockHost.TitleProperty, BindingMode.OneWay);

				DockSite dockSite = this.DockSite;
				if (dockSite is not null)
					this.window.BindToProperty(Visual.FlowDirectionProperty, dockSite, Visual.FlowDirectionProperty, BindingMode.OneWay);
			}
		}

		// Subclasses are told about the change after the new window is fully wired. Either
		// argument may be null.
		this.OnWindowReplaced(oldWindow, this.window);
	}

	/// <summary>
	/// Synchronizes floating window size with the dock site.
	/// </summary>
	protected override void ResetLayout()
	{
		ChromedWindow window = this.GetChromedWindow();
		if (window is null)
			return;

		// Size is only adjusted in the normal state. The dock site may change the proposed size
		// through the opening event args, and only an axis that changed is applied.
		if (window.WindowState != WindowState.Normal)
			return;

		DockHost dockHost = DockHost;
		if (dockHost is null)
			return;

		var dockSite = this.DockSite;
		if (dockSite is null)
			return;

		Avalonia.Size windowSize = dockHost.FloatingWindowDockedSize;

		// Notify dock site that we're opening a window
		var args = new FloatingWindowOpeningEventArgs(dockHost)
		{
			Size = windowSize,
		};
		dockSite.OnFloatingWindowOpening(args);
		Avalonia.Size newSize = args.Size;
		if (!windowSize.Width.IsCloseTo(newSize.Width))
			window.Width = newSize.Width;
		if (!windowSize.Height.IsCloseTo(newSize.Height))
			window.Height = newSize.Height;
	}

	/// <summary>
	/// Attaches the layout notifier.
	/// </summary>
	protected void AttachLayoutNotifier()
	{
		// Only one notifier is attached at a time, so the Changed handler is never subscribed
		// twice.
		if (this.LayoutNotifier() != null)
			return;

		DockSite dockSite = this.DockSite;
		if (dockSite == null)
			return;

		if (DockHost == null)
			return;

		FloatingWindowDragController notifier = dockSite.CreateDragController(this);
		notifier.Changed += this.OnLayoutNotifierChanged;
		this.SetLayoutNotifier(notifier);
	}

	/// <summary>
	/// Refreshes the host.
	/// </summary>
	public override void Refresh()
	{
		DockSite dockSite = this.DockSite;
		if (dockSite != null)
			dockSite.RefreshFloatingHost(this, false, null);
	}

	/// <summary>
	/// Gets whether the host is floating.
	/// </summary>
	/// <returns><c>true</c> if the host is floating; otherwise, <c>false</c>.</returns>
	public bool IsFloating() => this.isFloating;

	/// <summary>
	/// Sets whether the host is floating.
	/// </summary>
	/// <param name="value">Whether the host is floating.</param>
	public void SetFloating(bool value)
	{
		this.isFloating = value;
	}

	/// <summary>
	/// Closes the host if its dock host is active.
	/// </summary>
	public void CloseHost()
	{
		DockHost dockHost = DockHost;
		if (dockHost is null)
			return;

		if (!dockHost.IsActive)
			return;

		// Pending state and host are cleared first, so closing does not go on to re-dock the panel
		// somewhere else.
		dockHost.SetPendingState(null);
		dockHost.PendingHost = null;
		dockHost.Close(true);
	}

	/// <summary>
	/// Detaches the layout notifier.
	/// </summary>
	protected void DetachLayoutNotifier()
	{
		if (this.LayoutNotifier() == null)
			return;

		this.LayoutNotifier().Changed -= this.OnLayoutNotifierChanged;
		this.SetLayoutNotifier(null);
	}

	/// <summary>
	/// Gets the layout notifier.
	/// </summary>
	/// <returns>The layout notifier.</returns>
	protected FloatingWindowDragController LayoutNotifier() => this.layoutNotifier;

	/// <summary>
	/// Sets the layout notifier.
	/// </summary>
	/// <param name="notifier">The layout notifier.</param>
	private void SetLayoutNotifier(FloatingWindowDragController notifier)
	{
		this.layoutNotifier = notifier;
	}

	/// <summary>
	/// Gets the window position.
	/// </summary>
	/// <returns>The window position.</returns>
	public Avalonia.PixelPoint GetWindowPosition()
	{
		ChromedWindow window = this.GetChromedWindow();
		if (window is not null)
			return window.Position;

		return Avalonia.PixelPoint.Origin;
	}

	/// <summary>
	/// Moves the window to the specified position.
	/// </summary>
	/// <param name="position">The position.</param>
	public void MoveWindowTo(Avalonia.PixelPoint position)
	{
		ChromedWindow window = this.GetChromedWindow();
		if (window is not null)
			window.MoveTo(position);
	}

	/// <summary>
	/// Called when the dock site changes.
	/// </summary>
	protected override void OnDockSiteChanged()
	{
		if (DockHost is null)
			return;

		// The dock host is cleared before the window closes, so the closing handler finds no dock
		// host and does not ask it to close a second time.
		DockHost = null;

		if (this.isClosingViaWindow)
			return;

		ChromedWindow window = this.window;
		if (window is not null)
			window.Close();
	}

	/// <summary>
	/// Called when a pointer press starts a drag of the window.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnDockEventRaised(PointerPressRoutedEventArgs e)
	{
		ChromedWindow window = this.GetChromedWindow();
		if (window is null)
			return;

		// With snapping turned off, the window moves by the pointer offset at once. With snapping
		// on, any drag offset stored on the dock host is undone once and then reset to zero so it
		// is not applied twice.
		bool isSnapDisabled = SnapHelper.IsSnapDisabled(e.GetSourceEventArgs());
		if (isSnapDisabled && e.GetOffset() != Vector.Zero)
			window.MoveBy(window.VectorToScreen(e.GetOffset()));

		if (!isSnapDisabled)
		{
			DockHost dockHost = DockHost;
			Vector? dragOffset = (dockHost is not null) ? dockHost.DragOffset : null;
			if (dragOffset.HasValue)
			{
				Vector offset = dragOffset.Value;
				if (offset != Vector.Zero)
				{
					// This writes the DockHost read a few lines above, so it assumes the dock host
					// did not change in between.
					DockHost.DragOffset = Vector.Zero;
					window.MoveBy(window.VectorToScreen(-offset));
				}
			}
		}

		// An inactive window first has its dock state set before the platform drag starts, because
		// StartDragSession takes over the pointer.
		if (!window.IsActive)
			this.SetDockState(false, true, false);

		// The drag starts last, after every position change above, so it begins from the adjusted
		// window position.
		window.StartDragSession(e.GetSourceEventArgs(), e.GetPixelOrigin());
	}

	/// <summary>
	/// Updates the window size limits when the active state changes.
	/// </summary>
	protected override void OnActiveStateChanged()
	{
		if (!this.IsFloating())
			return;

		DockHost dockHost = DockHost;
		if (dockHost is null)
			return;

		ChromedWindow window = this.GetChromedWindow();
		if (window is null)
			return;

		Thickness border = window.BorderThickness;
		// Tabbed layouts leave no room for the window's own title bar, so only non-tabbed layouts
		// reserve TitleBarMinHeight in the height limits.
		double titleBarHeight = (dockHost.LayoutKind == DockLayoutKind.Tabbed) ? 0d : window.TitleBarMinHeight;
		Avalonia.Size minSize = dockHost.MinimumContentSize;
		Avalonia.Size maxSize = dockHost.MaximumContentSize;
		Thickness padding = dockHost.Padding;

		// Width and height limits add border, padding and content size on each side, with a floor
		// of 136 by 50. The maximum never drops below the minimum, so a maximum content size
		// smaller than the minimum still gives a usable range. For example, border 1, padding 4
		// and minimum content width 100 give 1+4+100+4+1 = 110, so the floor of 136 applies.
		window.MinWidth = Math.Max(136d, border.Left + padding.Left + minSize.Width + padding.Right + border.Right);
		window.MinHeight = Math.Max(50d, border.Top + titleBarHeight + padding.Top + minSize.Height + padding.Bottom + border.Bottom);
		window.MaxWidth = Math.Max(window.MinWidth, border.Left + padding.Left + maxSize.Width + padding.Right + border.Right);
		window.MaxHeight = Math.Max(window.MinHeight, border.Top + titleBarHeight + padding.Top + maxSize.Height + padding.Bottom + border.Bottom);
	}

	/// <summary>
	/// Called when the layout changes.
	/// </summary>
	protected virtual void OnLayoutChanged()
	{
	}

	/// <summary>
	/// Called when the window is replaced.
	/// </summary>
	/// <param name="oldWindow">The old window.</param>
	/// <param name="newWindow">The new window.</param>
	protected virtual void OnWindowReplaced(Window oldWindow, Window newWindow)
	{
	}

	/// <summary>
	/// Clears the window content.
	/// </summary>
	protected virtual void ClearWindowContent()
	{
	}

	/// <summary>
	/// Occurs when the window loads.
	/// </summary>
	protected virtual void OnWindowLoaded()
	{
	}

	/// <summary>
	/// Snaps the window to the working area of its screen.
	/// </summary>
	protected override void Detach()
	{
		ChromedWindow window = this.GetChromedWindow();
		if (window is null)
			return;

		var dockSite = DockSite;
		if (dockSite is null)
			return;

		Screen screen;

		// Try to get screen the window is in
		if (window.IsLoaded)
			screen = window.Screens.ScreenFromWindow(window);
		else
			screen = window.Screens.ScreenFromBounds(new PixelRect(window.Position, window.SizeToScreen(new Avalonia.Size(window.Width, window.Height))));

		if (screen is null)
			return;

		// Try to snap window to the screen
		var thresholdPixels = dockSite.FloatingWindowSnapToScreenThreshold * screen.Scaling;
		var windowRect = new PixelRect(window.Position, window.SizeToScreen(new Avalonia.Size(window.Width, window.Height)));
		// Both rects are built with scale 1, so window and working area stay in physical pixels;
		// the threshold above was scaled to pixels to match. For example, a threshold of 10 on a
		// screen with scaling 1.5 snaps within 15 pixels.
		PixelRect windowAdjustedRect = PixelRect.FromRect(ConstrainRectToBounds(windowRect.ToRect(1d), screen.WorkingArea.ToRect(1d), thresholdPixels), 1d);
		window.MoveTo(windowAdjustedRect.Position);
	}

	/// <summary>
	/// Called when the window's window state changes.
	/// </summary>
	protected virtual void OnWindowStateChanged()
	{
	}

	/// <summary>
	/// Updates the title bar and the buttons of the window from the dock host.
	/// </summary>
	protected virtual void UpdateWindowChrome()
	{
	}

	/// <summary>
	/// Gets the window.
	/// </summary>
	/// <returns>The window.</returns>
	public override Window GetOwnerWindow() => this.window;
}
