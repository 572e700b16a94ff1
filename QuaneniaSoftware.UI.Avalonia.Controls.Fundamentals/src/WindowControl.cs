using System;
using System.Threading.Tasks;
using System.Windows.Input;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Styling;
using Avalonia.VisualTree;
using CornerRadius = Avalonia.CornerRadius;
using WindowState = Avalonia.Controls.WindowState;
using Math = System.Math;
using InputElement = Avalonia.Input.InputElement;
using Visual = Avalonia.Visual;
using Panel = Avalonia.Controls.Panel;
using ScrollViewer = Avalonia.Controls.ScrollViewer;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
	/// <summary>Represents a window control that can be decorated with a chromed title bar.</summary>
	[TemplatePart("PART_TitleBar", typeof(ChromedTitleBar))]
	[PseudoClasses(":active")]
	[PseudoClasses(":maximized", ":minimized", ":normal")]
	public class WindowControl : ContentControl
	{
		private Popup popup;
		private IPointer pointer;
		private Point pointerPressWindowPosition;
		private Point pointerPressClientPoint;
		private Size pointerPressClientSize;
		private ChromedTitleBar titleBar;
		private DelegateCommand<object> closeCommand;

		/// <summary>
		/// Identifies the <see cref="CanClose"/> styled property.
		/// </summary>
		public static readonly StyledProperty<bool> CanCloseProperty = AvaloniaProperty.Register<WindowControl, bool>(
			nameof(CanClose), true);

		/// <summary>
		/// Identifies the <see cref="CanResize"/> styled property.
		/// </summary>
		public static readonly StyledProperty<bool> CanResizeProperty =
			AvaloniaProperty.Register<WindowControl, bool>(nameof(CanResize), true);

		/// <summary>Identifies the <see cref="CloseCommand"/> direct property.</summary>
		public static readonly DirectProperty<WindowControl, ICommand> CloseCommandProperty =
			AvaloniaProperty.RegisterDirect<WindowControl, ICommand>(nameof(CloseCommand), control => control.CloseCommand);

		/// <summary>Identifies the <see cref="Elevation"/> styled property.</summary>
		public static readonly StyledProperty<int> ElevationProperty =
			ShadowChrome.ElevationProperty.AddOwner<WindowControl>(new StyledPropertyMetadata<int>(8));

		/// <summary>Identifies the <see cref="HasTitleBar"/> styled property.</summary>
		public static readonly StyledProperty<bool> HasTitleBarProperty = AvaloniaProperty.Register<WindowControl, bool>(
			nameof(HasTitleBar), true);

		/// <summary>Identifies the <see cref="Icon"/> styled property.</summary>
		public static readonly StyledProperty<object> IconProperty =
			AvaloniaProperty.Register<WindowControl, object>(nameof(Icon));

		/// <summary>Identifies the <see cref="IconTemplate"/> styled property.</summary>
		public static readonly StyledProperty<IDataTemplate> IconTemplateProperty =
			AvaloniaProperty.Register<WindowControl, IDataTemplate>(nameof(IconTemplate));

		/// <summary>Identifies the <see cref="InnerBorderBrush"/> styled property.</summary>
		public static readonly StyledProperty<IBrush> InnerBorderBrushProperty = AvaloniaProperty.Register<WindowControl, IBrush>(
			nameof(InnerBorderBrush));

		/// <summary>Identifies the <see cref="IsActive"/> styled property.</summary>
		public static readonly StyledProperty<bool> IsActiveProperty = ThemeProperties.IsActiveProperty.AddOwner<WindowControl>();

		/// <summary>
		/// Identifies the <see cref="IsCloseButtonAllowed"/> styled property.
		/// </summary>
		public static readonly StyledProperty<bool> IsCloseButtonAllowedProperty = AvaloniaProperty.Register<WindowControl, bool>(
			nameof(IsCloseButtonAllowed), true);

		/// <summary>
		/// Identifies the <see cref="IsIconVisible"/> styled property.
		/// </summary>
		public static readonly StyledProperty<bool?> IsIconVisibleProperty = AvaloniaProperty.Register<WindowControl, bool?>(
			nameof(IsIconVisible));

		/// <summary>
		/// Identifies the <see cref="IsMaximizeButtonAllowed"/> styled property.
		/// </summary>
		public static readonly StyledProperty<bool> IsMaximizeButtonAllowedProperty = AvaloniaProperty.Register<WindowControl, bool>(
			nameof(IsMaximizeButtonAllowed), true);

		/// <summary>
		/// Identifies the <see cref="IsMaximizedFrameVisible"/> styled property.
		/// </summary>
		public static readonly StyledProperty<bool> IsMaximizedFrameVisibleProperty = AvaloniaProperty.Register<WindowControl, bool>(
			nameof(IsMaximizedFrameVisible), true);

		/// <summary>
		/// Identifies the <see cref="IsMinimizeButtonAllowed"/> styled property.
		/// </summary>
		public static readonly StyledProperty<bool> IsMinimizeButtonAllowedProperty = AvaloniaProperty.Register<WindowControl, bool>(
			nameof(IsMinimizeButtonAllowed), true);

		/// <summary>
		/// Identifies the <see cref="IsRestoreButtonAllowed"/> styled property.
		/// </summary>
		public static readonly StyledProperty<bool> IsRestoreButtonAllowedProperty = AvaloniaProperty.Register<WindowControl, bool>(
			nameof(IsRestoreButtonAllowed), true);

		/// <summary>
		/// Identifies the <see cref="IsShadowEnabled"/> styled property.
		/// </summary>
		public static readonly StyledProperty<bool> IsShadowEnabledProperty = ShadowChrome.IsShadowEnabledProperty.AddOwner<WindowControl>();

		/// <summary>Identifies the <see cref="Left"/> styled property.</summary>
		public static readonly StyledProperty<double> LeftProperty = AvaloniaProperty.Register<WindowControl, double>(nameof(Left));

		/// <summary>Identifies the <see cref="MaximizeCommand"/> direct property.</summary>
		public static readonly DirectProperty<WindowControl, ICommand> MaximizeCommandProperty =
			AvaloniaProperty.RegisterDirect<WindowControl, ICommand>(nameof(MaximizeCommand), control => control.MaximizeCommand);

		/// <summary>Identifies the <see cref="MinimizeCommand"/> direct property.</summary>
		public static readonly DirectProperty<WindowControl, ICommand> MinimizeCommandProperty =
			AvaloniaProperty.RegisterDirect<WindowControl, ICommand>(nameof(MinimizeCommand), control => control.MinimizeCommand);

		/// <summary>Identifies the <see cref="RestoreCommand"/> direct property.</summary>
		public static readonly DirectProperty<WindowControl, ICommand> RestoreCommandProperty =
			AvaloniaProperty.RegisterDirect<WindowControl, ICommand>(nameof(RestoreCommand), control => control.RestoreCommand);

		/// <summary>Identifies the <see cref="RestoredBounds"/> styled property.</summary>
		public static readonly StyledProperty<Rect> RestoredBoundsProperty = AvaloniaProperty.Register<WindowControl, Rect>(
			nameof(RestoredBounds), new Rect(0, 0, 300, 200));

		/// <summary>Identifies the <see cref="ShadowColor"/> styled property.</summary>
		public static readonly StyledProperty<Color> ShadowColorProperty = ShadowChrome.ShadowColorProperty.AddOwner<WindowControl>();

		/// <summary>Identifies the <see cref="ShadowOpacity"/> styled property.</summary>
		public static readonly StyledProperty<double> ShadowOpacityProperty = ShadowChrome.ShadowOpacityProperty.AddOwner<WindowControl>();

		/// <summary>Identifies the <see cref="TitleBarTheme"/> styled property.</summary>
		public static readonly StyledProperty<ControlTheme> TitleBarThemeProperty =
			AvaloniaProperty.Register<WindowControl, ControlTheme>(nameof(TitleBarTheme));

		/// <summary>Identifies the <see cref="Title"/> styled property.</summary>
		public static readonly StyledProperty<string> TitleProperty = AvaloniaProperty.Register<WindowControl, string>(nameof(Title));

		/// <summary>Identifies the <see cref="Top"/> styled property.</summary>
		public static readonly StyledProperty<double> TopProperty = AvaloniaProperty.Register<WindowControl, double>(nameof(Top));

		/// <summary>Identifies the <see cref="WindowState"/> styled property.</summary>
		public static readonly StyledProperty<WindowState> WindowStateProperty =
			AvaloniaProperty.Register<WindowControl, WindowState>(nameof(WindowState));

		/// <summary>
		/// Occurs when the window is activated.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> ActivatedEvent = RoutedEvent.Register<WindowControl, RoutedEventArgs>(
			nameof(Activated), RoutingStrategies.Bubble);

		/// <summary>
		/// Occurs when the window is closed.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> ClosedEvent = RoutedEvent.Register<WindowControl, RoutedEventArgs>(
			nameof(Closed), RoutingStrategies.Bubble);

		/// <summary>
		/// Occurs when the window is closing.
		/// </summary>
		public static readonly RoutedEvent<CancelRoutedEventArgs> ClosingEvent = RoutedEvent.Register<WindowControl, CancelRoutedEventArgs>(
			nameof(Closing), RoutingStrategies.Bubble);

		/// <summary>
		/// Occurs when the window is deactivated.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> DeactivatedEvent = RoutedEvent.Register<WindowControl, RoutedEventArgs>(
			nameof(Deactivated), RoutingStrategies.Bubble);

		/// <summary>
		/// Occurs when a drag movement has completed.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> DragMovedEvent = RoutedEvent.Register<WindowControl, RoutedEventArgs>(
			nameof(DragMoved), RoutingStrategies.Bubble);

		/// <summary>
		/// Occurs when a drag movement is starting.
		/// </summary>
		public static readonly RoutedEvent<CancelRoutedEventArgs> DragMovingEvent = RoutedEvent.Register<WindowControl, CancelRoutedEventArgs>(
			nameof(DragMoving), RoutingStrategies.Bubble);

		/// <summary>
		/// Occurs when a drag resize has completed.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> DragResizedEvent = RoutedEvent.Register<WindowControl, RoutedEventArgs>(
			nameof(DragResized), RoutingStrategies.Bubble);

		/// <summary>
		/// Occurs when a window resize operation is starting.
		/// </summary>
		public static readonly RoutedEvent<CancelRoutedEventArgs> DragResizingEvent = RoutedEvent.Register<WindowControl, CancelRoutedEventArgs>(
			nameof(DragResizing), RoutingStrategies.Bubble);

		/// <summary>
		/// Occurs when the window's location has changed.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> LocationChangedEvent = RoutedEvent.Register<WindowControl, RoutedEventArgs>(
			nameof(LocationChanged), RoutingStrategies.Bubble);

		/// <summary>
		/// Occurs when the window is opened.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> OpenedEvent = RoutedEvent.Register<WindowControl, RoutedEventArgs>(
			nameof(Opened), RoutingStrategies.Bubble);

		/// <summary>
		/// Occurs when the window's state has changed.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> StateChangedEvent = RoutedEvent.Register<WindowControl, RoutedEventArgs>(
			nameof(StateChanged), RoutingStrategies.Bubble);

		/// <summary>
		/// Occurs when the window's title bar has been double-tapped.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> TitleBarDoubleTappedEvent = RoutedEvent.Register<WindowControl, RoutedEventArgs>(
			nameof(TitleBarDoubleTapped), RoutingStrategies.Bubble);

		/// <summary>
		/// Occurs when the window's title bar's menu is opening.
		/// </summary>
		public static readonly RoutedEvent<MenuEventArgs> TitleBarMenuOpeningEvent = RoutedEvent.Register<WindowControl, MenuEventArgs>(
			nameof(TitleBarMenuOpening), RoutingStrategies.Bubble);

		/// <summary>
		/// This field is static, so the minimized width is shared by every WindowControl instance.
		/// </summary>
		private static double minimizedWidth = 200;
		private bool isDragMoving;
		private bool isDragResizing;
		private ResizeOperation resizeOperation = ResizeOperation.None;
		private readonly WindowControlTemplateSettings templateSettings = new WindowControlTemplateSettings();

		static WindowControl()
		{
			// Border and corner changes recalculate the inner corner radius that templates use.
			BorderThicknessProperty.Changed.AddClassHandler<WindowControl>((x, _) => x.AdjustInnerCornerRadius());
			CanCloseProperty.Changed.AddClassHandler<WindowControl>((x, _) => x.OnCanCloseChanged());
			CornerRadiusProperty.Changed.AddClassHandler<WindowControl>((x, _) => x.AdjustInnerCornerRadius());
			IsActiveProperty.Changed.AddClassHandler<WindowControl>((x, _) => x.OnIsActiveChanged());
			// A LocationChanged event is raised for each axis. A move on both axes raises it
			// twice.
			LeftProperty.Changed.AddClassHandler<WindowControl>((x, _) => x.RaiseLocationChanged());
			RestoredBoundsProperty.Changed.AddClassHandler<WindowControl>((x, _) => x.OnRestoredBoundsChanged());
			TopProperty.Changed.AddClassHandler<WindowControl>((x, _) => x.RaiseLocationChanged());
			WindowStateProperty.Changed.AddClassHandler<WindowControl>((x, e) => x.OnWindowStateChanged(e));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WindowControl"/> class.
		/// </summary>
		public WindowControl()
		{
			AssemblyInfo.Instance.ValidateLicense(this);

			// A press in a resize zone is taken in the tunnel phase, before the content can take it
			AddHandler(PointerPressedEvent, OnPreviewPointerPressed, RoutingStrategies.Tunnel);
		}

		/// <summary>
		/// This records the popup so that the window stays active while focus is inside it. It
		/// subscribes to Closed so activity can be checked again when the popup goes away. It
		/// returns false if the focus lookup is cancelled.
		/// </summary>
		private async Task<bool> DetectPopupAsync()
		{
			try
			{
				// Look for an open popup that contains the focused element and belongs to this window
				var focusedElement = await TopLevelExtensions.GetFocusedElementAsync(TopLevel.GetTopLevel(this));
				if (focusedElement is ILogical logical)
				{
					var focusedPopup = logical.FindLogicalAncestorOfType<Popup>();
					// The popup must be open and a logical descendant of this window. Focus in
					// another window's popup does not count.
					if (focusedPopup is not null && focusedPopup.IsOpen && this.IsLogicalAncestorOf(focusedPopup))
					{
						popup = focusedPopup;
						// The handler removes itself in OnPopupClosed. Each detected popup is
						// subscribed once per detection.
						popup.Closed += OnPopupClosed;
						return true;
					}
				}
			}
			catch (TaskCanceledException)
			{
			}

			return false;
		}

		/// <summary>
		/// The result is relative to the parent panel and kept inside its client area. Dragging
		/// past an edge therefore stops at the edge instead of carrying the window off-screen.
		/// </summary>
		private Point GetClientPoint(PointerEventArgs? sourceEventArgs, bool useDefaultScrollBarSize)
		{
			if (sourceEventArgs is null)
				throw new ArgumentNullException(nameof(sourceEventArgs));

			var parent = GetParentElementForRelativePointerLocation();
			if (parent is null)
				return default;

			// Relative to our parent
			var point = sourceEventArgs.GetPosition(parent);
			// Client bounds start at the origin because the point is already relative to the
			// parent.
			var clientBounds = new Rect(default(Point), parent.Bounds.Size);

			// Exclude scroll bar areas if the parent is a ScrollViewer
			if (parent is ScrollViewer sv)
			{
				if (useDefaultScrollBarSize)
				{
					// Scroll bar space is removed whenever scrolling is not Disabled, even if the
					// bar is hidden at the moment.
					if (sv.HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled)
						clientBounds = clientBounds.WithWidth(clientBounds.Width - 3);

					if (sv.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled)
						clientBounds = clientBounds.WithHeight(clientBounds.Height - 3);
				}
				else
				{
					var scrollBarSize = 0d;
					// If the theme resource is missing or is not a double, nothing is removed for
					// scroll bars.
					if (this.TryFindResource(ThemeResourceKind.ScrollBarThickness.ToResourceKey(), out var resource) && resource is double size)
						scrollBarSize = size;

					if (sv.HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled)
						clientBounds = clientBounds.WithWidth(clientBounds.Width - scrollBarSize);

					if (sv.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled)
						clientBounds = clientBounds.WithHeight(clientBounds.Height - scrollBarSize);
				}
			}

			// Clamp right/left locations
			if (point.X >= clientBounds.Right)
				point = point.WithX(clientBounds.Right - 1);
			if (point.X < clientBounds.Left)
				point = point.WithX(clientBounds.Left);

			// Clamp bottom/top locations
			if (point.Y >= clientBounds.Bottom)
				point = point.WithY(clientBounds.Bottom - 1);
			if (point.Y < clientBounds.Top)
				point = point.WithY(clientBounds.Top);

			return point;
		}

		private void OnCanCloseChanged()
		{
			// The close button's enabled state follows CanClose only through this notification.
			closeCommand?.RaiseCanExecuteChanged();
		}

		private void OnIsActiveChanged()
		{
			// Pseudo class state
			UpdatePseudoClasses();

			if (IsActive)
				RaiseActivated();
			else
				RaiseDeactivated();
		}

		private void OnRestoredBoundsChanged()
		{
			// A RestoredBounds change is applied live only in the Normal state. In other states it
			// waits for the next return to Normal.
			if (WindowState != WindowState.Normal)
				return;

			var restoredBounds = RestoredBounds;
			if (restoredBounds != default)
				LayoutBounds = restoredBounds;
		}

		private void OnTitleBarDoubleTapped(object? sender, TappedEventArgs e)
		{
			// The first press of a double tap has already started a move. That move is ended here
			// so the double tap does not leave a drag running.
			StopDragMoveAndResize();
			RaiseTitleBarDoubleTapped();
		}

		private void OnTitleBarMenuOpening(object? sender, MenuEventArgs e)
		{
			// Activating before raising the event makes the window active while its menu is
			// showing.
			Activate();

			// Raise the event from this window and pass the results back to the title bar
			var args = new MenuEventArgs { Menu = e.Menu, Handled = e.Handled };
			RaiseTitleBarMenuOpening(args);
			e.Menu = args.Menu;
			e.Handled = args.Handled;
		}

		private void OnTitleBarPointerPressed(object? sender, PointerPressedEventArgs e)
		{
			// Don't move a window if the event is already handled by a child, or if the press is in a
			// resize zone, which is left to OnPointerPressed
			if (e.Handled || (HitTestResizeOperation(e.GetPosition(this)) != ResizeOperation.None))
				return;

			// Only single presses start a move. Double presses are left for the title bar's
			// DoubleTapped handling.
			if (e.ClickCount != 1)
				return;

			var point = e.GetCurrentPoint(sender as Visual);
			if (!point.Properties.IsLeftButtonPressed)
				return;

			e.Handled = true;
			Activate();

			// A maximized window cannot be moved by its title bar.
			if ((WindowState == WindowState.Normal) || (WindowState == WindowState.Minimized))
				StartDragMove(e);
		}

		private void OnWindowStateChanged(AvaloniaPropertyChangedEventArgs e)
		{
			var (oldState, newState) = e.GetOldAndNewValue<WindowState>();

			// When a derived type reports that external logic handles state bounds, none of the
			// bounds saving or restoring below runs. Pseudo classes, StateChanged and activation
			// still happen.
			if (!AreWindowStateBoundsChangedWithExternalLogic)
			{
				// Remember the normal bounds when leaving the normal state
				if ((oldState == WindowState.Normal) && IsInitialized)
				{
					var restoredBounds = LayoutBounds;
					// This uses Width and Height, not LayoutBounds' measured fallback, so an auto
					// size (NaN) is saved as auto.
					restoredBounds = restoredBounds.WithWidth(Width);
					RestoredBounds = restoredBounds.WithHeight(Height);
				}

				if (newState == WindowState.Minimized)
				{
					// A minimized window takes the shared static width and an automatic height.
					// Restoring relies on RestoredBounds to bring the old height back.
					Width = MinimizedWidth;
					ClearValue(HeightProperty);
				}
				else if (RestoredBounds != default)
				{
					LayoutBounds = RestoredBounds;
				}
			}

			UpdatePseudoClasses();
			RaiseStateChanged();

			// Only Normal and Maximized take focus. A window that has just been minimized is not
			// activated.
			if ((newState == WindowState.Normal) || (newState == WindowState.Maximized))
				Activate();
		}

		private void OnPointerMoveDuringDragMove(PointerEventArgs e)
		{
			var point = GetClientPoint(e, false);
			point = point.WithX(point.X - pointerPressClientPoint.X);
			point = point.WithY(point.Y - pointerPressClientPoint.Y);

			// Candidate bounds are the press-time position plus the pointer offset, with the size
			// held at its press-time value. For example, press at (40,10) on a window at (100,50),
			// then move to (70,25): the offset is (30,15), so the new bounds start at (130,65).
			var bounds = new Rect(new Point(pointerPressWindowPosition.X + point.X, pointerPressWindowPosition.Y + point.Y), pointerPressClientSize);
			var adjustedBounds = GetAdjustedBounds(bounds, ResizeOperation.Move);

			// A derived GetAdjustedBounds may change the size as well as the position. When it
			// does, all four bounds are applied together. Otherwise only Left and Top are set,
			// which leaves Width and Height as they were, including NaN for auto-sizing.
			if (!pointerPressClientSize.Equals(adjustedBounds.Size))
			{
				LayoutBounds = adjustedBounds;
				return;
			}

			// Each coordinate is compared before it is set, so an axis that has not moved raises
			// no LocationChanged event.
			if (Left != adjustedBounds.Left)
				Left = adjustedBounds.Left;

			if (Top != adjustedBounds.Top)
				Top = adjustedBounds.Top;
		}

		private void OnPointerMoveDuringDragResize(PointerEventArgs e)
		{
			// Resizing measures from a fixed 3-pixel scroll bar inset, while moving uses the
			// themed scroll bar thickness. The press point and every later move point must use the
			// same choice, or the delta would jump by the difference.
			var point = GetClientPoint(e, true);
			var deltaX = point.X - pointerPressClientPoint.X;
			var deltaY = point.Y - pointerPressClientPoint.Y;

			var width = pointerPressClientSize.Width;
			var height = pointerPressClientSize.Height;

			switch (resizeOperation)
			{
				case ResizeOperation.Left:
					width -= deltaX;
					break;
				case ResizeOperation.Right:
					width += deltaX;
					break;
				case ResizeOperation.Top:
					height -= deltaY;
					break;
				case ResizeOperation.Bottom:
					height += deltaY;
					break;
				case ResizeOperation.TopLeft:
					width -= deltaX;
					height -= deltaY;
					break;
				case ResizeOperation.TopRight:
					width += deltaX;
					height -= deltaY;
					break;
				case ResizeOperation.BottomLeft:
					width -= deltaX;
					height += deltaY;
					break;
				case ResizeOperation.BottomRight:
					width += deltaX;
					height += deltaY;
					break;
			}

			// Width and height are clamped to the Min/Max limits before any edge shift is worked
			// out. This keeps the opposite edge fixed even when the clamp stops the resize.
			var bounds = new Rect(Left, Top, width.ClampToRange(MinWidth, MaxWidth), height.ClampToRange(MinHeight, MaxHeight));

			// Shift the location when resizing from the left or top edges
			var layoutBounds = LayoutBounds;
			// The change is measured against the current bounds, not the press-time size. This is
			// because Left and Top have already moved on earlier pointer moves.
			var widthChange = bounds.Width - layoutBounds.Width;
			var heightChange = bounds.Height - layoutBounds.Height;

			// Dragging a left or top edge must move the origin by the full size change, so the
			// right or bottom edge stays put. For example, growing from 300 to 340 wide from the
			// left moves X from 100 to 60.
			switch (resizeOperation)
			{
				case ResizeOperation.Left:
				case ResizeOperation.BottomLeft:
					bounds = bounds.WithX(bounds.X - widthChange);
					break;
				case ResizeOperation.Top:
				case ResizeOperation.TopRight:
					bounds = bounds.WithY(bounds.Y - heightChange);
					break;
				case ResizeOperation.TopLeft:
					bounds = bounds.WithX(bounds.X - widthChange);
					bounds = bounds.WithY(bounds.Y - heightChange);
					break;
			}

			// A derived GetAdjustedBounds gets the last say on the final rectangle. It is told
			// which edge is being dragged.
			LayoutBounds = GetAdjustedBounds(bounds, resizeOperation);
		}

		/// <summary>
		/// Async void: the detection continues after this handler has returned, so IsActive may
		/// update a little later.
		/// </summary>
		private async void OnPopupClosed(object? sender, EventArgs e)
		{
			if (sender is Popup closedPopup)
				closedPopup.Closed -= OnPopupClosed;

			popup = null;

			// Focus may have moved to another popup of this window
			if (!await DetectPopupAsync())
				IsActive = IsKeyboardFocusWithin;
		}

		private void OnTitleBarClose(object? parameter)
		{
			// CanClose is checked again here because the command can be executed without asking
			// CanExecute first.
			if (!CanClose)
				return;

			Close();
		}

		private bool OnTitleBarCloseCanExecute(object? parameter)
		{
			return CanClose;
		}

		internal void StartDragMove(PointerPressedEventArgs sourceEventArgs)
		{
			if (sourceEventArgs is null)
				throw new ArgumentNullException(nameof(sourceEventArgs));

			// When external logic handles moving, nothing is raised and the press is not marked
			// handled.
			if (ShouldDragMoveWithExternalLogic(sourceEventArgs))
				return;

			// Listeners may cancel before capture. A cancelled start leaves the pointer uncaptured
			// and the press unhandled.
			RaiseDragMoving(out var isCancelled);
			if (isCancelled)
				return;

			sourceEventArgs.Handled = true;
			pointer = sourceEventArgs.Pointer;
			// Capture keeps move and release events coming to this control even when the pointer
			// leaves its bounds.
			pointer.Capture(this);

			pointerPressWindowPosition = new Point(Left, Top);
			pointerPressClientPoint = GetClientPoint(sourceEventArgs, false);
			// An unset Width or Height is NaN. In that case the measured Bounds size is used, so
			// the drag always works from a real size.
			pointerPressClientSize = new Size(double.IsNaN(Width) ? Bounds.Width : Width, double.IsNaN(Height) ? Bounds.Height : Height);
			isDragMoving = true;
		}

		internal void StartDragResize(PointerPressedEventArgs sourceEventArgs, ResizeOperation operation)
		{
			if (sourceEventArgs is null)
				throw new ArgumentNullException(nameof(sourceEventArgs));

			// Resizing has no external-logic check, so only DragResizing listeners can stop it.
			RaiseDragResizing(out var isCancelled);
			if (isCancelled)
				return;

			sourceEventArgs.Handled = true;
			pointer = sourceEventArgs.Pointer;
			pointer.Capture(this);

			pointerPressClientPoint = GetClientPoint(sourceEventArgs, true);
			// Resizing starts from the size at press time. OnPointerMoveDuringDragResize adds the
			// pointer delta to this size, not to the current size.
			pointerPressClientSize = new Size(double.IsNaN(Width) ? Bounds.Width : Width, double.IsNaN(Height) ? Bounds.Height : Height);
			isDragResizing = true;
			resizeOperation = operation;
		}

		private void StopDragMoveAndResize()
		{
			// A resize is detected through resizeOperation, not isDragResizing. The two are set
			// together in StartDragResize and cleared together below.
			if (!isDragMoving && (resizeOperation == ResizeOperation.None))
				return;

			// Only a drag in the Normal state updates RestoredBounds. A drag while Minimized
			// leaves the size that will be restored unchanged.
			if (WindowState == WindowState.Normal)
			{
				var restoredBounds = LayoutBounds;
				restoredBounds = restoredBounds.WithWidth(Width);
				RestoredBounds = restoredBounds.WithHeight(Height);
			}

			if (isDragMoving)
				RaiseDragMoved();

			if (isDragResizing)
				RaiseDragResized();

			isDragMoving = false;
			isDragResizing = false;
			resizeOperation = ResizeOperation.None;

			// Pointer capture is released last, after the completion events have been raised.
			pointer?.Capture(null);
			pointer = null;
		}

		private ChromedTitleBar? TitleBar
		{
			get => titleBar;
			set
			{
				if (titleBar == value)
					return;

				// Handlers and the command binding are removed from the old title bar before the
				// new one is wired up. This stops a replaced template from keeping this window
				// alive through events.
				if (titleBar is not null)
				{
					titleBar.DoubleTapped -= OnTitleBarDoubleTapped;
					titleBar.MenuOpening -= OnTitleBarMenuOpening;
					titleBar.PointerPressed -= OnTitleBarPointerPressed;
					titleBar.ClearValue(ChromedTitleBar.CloseCommandProperty);
				}

				titleBar = value;

				if (titleBar is not null)
				{
					titleBar.DoubleTapped += OnTitleBarDoubleTapped;
					titleBar.MenuOpening += OnTitleBarMenuOpening;
					titleBar.PointerPressed += OnTitleBarPointerPressed;
					// A one-way binding lets the title bar's close button run this window's close
					// command.
					AvaloniaObjectExtensions.BindToProperty(titleBar, ChromedTitleBar.CloseCommandProperty, this, CloseCommandProperty, BindingMode.OneWay);
				}
			}
		}

		private void RaiseActivated()
		{
			var e = new RoutedEventArgs { RoutedEvent = ActivatedEvent, Source = this };
			OnActivated(e);
			this.RaiseEvent(e);
		}

		private void RaiseClosed()
		{
			var e = new RoutedEventArgs { RoutedEvent = ClosedEvent, Source = this };
			OnClosed(e);
			this.RaiseEvent(e);
		}

		private void RaiseClosing(out bool isCancelled)
		{
			var e = new CancelRoutedEventArgs { RoutedEvent = ClosingEvent, Source = this };
			OnClosing(e);
			RaiseEvent(e);
			isCancelled = e.Cancel;
		}

		private void RaiseDeactivated()
		{
			var e = new RoutedEventArgs { RoutedEvent = DeactivatedEvent, Source = this };
			OnDeactivated(e);
			RaiseEvent(e);
		}

		private void RaiseDragMoved()
		{
			var e = new RoutedEventArgs { RoutedEvent = DragMovedEvent, Source = this };
			OnDragMoved(e);
			this.RaiseEvent(e);
		}

		private void RaiseDragMoving(out bool isCancelled)
		{
			var e = new CancelRoutedEventArgs { RoutedEvent = DragMovingEvent, Source = this };
			OnDragMoving(e);
			RaiseEvent(e);
			isCancelled = e.Cancel;
		}

		private void RaiseDragResized()
		{
			var e = new RoutedEventArgs { RoutedEvent = DragResizedEvent, Source = this };
			OnDragResized(e);
			RaiseEvent(e);
		}

		private void RaiseDragResizing(out bool isCancelled)
		{
			var e = new CancelRoutedEventArgs { RoutedEvent = DragResizingEvent, Source = this };
			OnDragResizing(e);
			RaiseEvent(e);
			isCancelled = e.Cancel;
		}

		private void RaiseLocationChanged()
		{
			var e = new RoutedEventArgs { RoutedEvent = LocationChangedEvent, Source = this };
			OnLocationChanged(e);
			RaiseEvent(e);
		}

		private void RaiseOpened()
		{
			var e = new RoutedEventArgs { RoutedEvent = OpenedEvent, Source = this };
			OnOpened(e);
			RaiseEvent(e);
		}

		private void RaiseStateChanged()
		{
			var e = new RoutedEventArgs { RoutedEvent = StateChangedEvent, Source = this };
			OnStateChanged(e);
			RaiseEvent(e);
		}

		private void RaiseTitleBarDoubleTapped()
		{
			var e = new RoutedEventArgs { RoutedEvent = TitleBarDoubleTappedEvent, Source = this };
			OnTitleBarDoubleTapped(e);
			RaiseEvent(e);
		}

		private void RaiseTitleBarMenuOpening(MenuEventArgs e)
		{
			// The RoutedEvent and Source are filled in only when missing, so caller-supplied
			// values are kept.
			if (e.RoutedEvent is null)
				e.RoutedEvent = TitleBarMenuOpeningEvent;

			if (e.Source is null)
				e.Source = this;

			OnTitleBarMenuOpening(e);
			RaiseEvent(e);
		}

		/// <summary>
		/// Activates the window, bringing it to the foreground and giving it focus.
		/// </summary>
		public virtual bool Activate()
		{
			// Focus goes to the first focusable descendant, or to the window itself if there is
			// none. This counts as success even when Focus() fails, as long as focus is already
			// inside.
			var focusableElement = VisualExtensions.GetFirstFocusableVisualDescendant(this) ?? this;
			if (focusableElement.Focus())
				return true;
			return focusableElement.IsKeyboardFocusWithin;
		}

		/// <summary>
		/// When implemented in a derived or composing type, gets whether the window's bounds are based on window state changes handled by external
		/// logic (like an underyling implementor).
		/// </summary>
		protected virtual bool AreWindowStateBoundsChangedWithExternalLogic => false;

		/// <summary>
		/// Gets or sets whether the window can be closed via progmatic or title bar close button means.
		/// </summary>
		public bool CanClose
		{
			get => GetValue(CanCloseProperty);
			set => SetValue(CanCloseProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the window can be resized.
		/// </summary>
		public bool CanResize
		{
			get => GetValue(CanResizeProperty);
			set => SetValue(CanResizeProperty, value);
		}

		/// <summary>
		/// Closes the window, raising the <see cref="ClosingEvent"/>, <see cref="ClosedEvent"/>, and <see cref="Closed"/> events.
		/// </summary>
		public void Close()
		{
			// A hidden window cannot be closed. Closing raises events only and does not hide
			// anything itself.
			if (!IsVisible)
				return;

			// Check if default behavior has been cancelled
			RaiseClosing(out var isCancelled);
			// Closed is raised only if no Closing handler cancelled.
			if (!isCancelled)
				RaiseClosed();
		}

		/// <summary>Gets the <see cref="ICommand"/> to close the window.</summary>
		/// <value>A command that is bound to the <see cref="Close"/> method.</value>
		public ICommand CloseCommand => closeCommand ??= new DelegateCommand<object>(OnTitleBarClose, OnTitleBarCloseCanExecute);

		/// <summary>Performs a drag move operation.</summary>
		/// <param name="e">
		/// The <see cref="PointerPressedEventArgs"/> that contains the event data.
		/// </param>
		public void DragMove(PointerPressedEventArgs e)
		{
			StartDragMove(e);
		}

		/// <summary>Gets or sets the window's elevation, affecting its shadow effect.</summary>
		/// <value>The window's elevation, affecting its shadow effect.</value>
		public int Elevation
		{
			get => GetValue(ElevationProperty);
			set => SetValue(ElevationProperty, value);
		}

		/// <summary>
		/// When implemented in a derived or composing type, gets the new bounds to use when a core window resize is occurring.
		/// </summary>
		/// <param name="bounds">The <see cref="Rect"/> to adjust.</param>
		/// <param name="resizeOperation">A <see cref="ResizeOperation"/> that specifies the type of resize operation(s) that may occur.</param>
		public virtual Rect GetAdjustedBounds(Rect bounds, ResizeOperation resizeOperation)
		{
			return bounds;
		}

		/// <summary>
		/// Gets the parent control that pointer locations are relative to while the window is being moved or resized, which by default is the
		/// nearest ancestor <see cref="Panel"/>.
		/// </summary>
		/// <returns>
		/// The <see cref="Visual"/>, otherwise <see langword="null"/>.
		/// </returns>
		protected virtual Visual? GetParentElementForRelativePointerLocation()
		{
			return (TemplatedParent as Visual ?? this).FindAncestorOfType<Panel>();
		}

		/// <summary>Gets or sets whether the window has a title bar.</summary>
		/// <value>Whether the window has a title bar.</value>
		public bool HasTitleBar
		{
			get => GetValue(HasTitleBarProperty);
			set => SetValue(HasTitleBarProperty, value);
		}

		/// <summary>
		/// Gets a <see cref="ResizeOperation"/> that represents the operation that should occur if a mouse down and drag happened at the specified
		/// coordinates.
		/// </summary>
		/// <param name="point">The <see cref="Point"/> to test.</param>
		/// <returns>
		/// A <see cref="ResizeOperation"/>.
		/// </returns>
		public ResizeOperation HitTestResizeOperation(Point point)
		{
			// Only the Normal state has resize zones. Maximized and Minimized windows always
			// return None.
			if (!CanResize)
				return ResizeOperation.None;

			if (WindowState == WindowState.Normal)
			{
				var rect = new Rect(0, 0, Bounds.Width, Bounds.Height);
				// ContainsExclusive leaves out points on the far edges. Only points strictly
				// inside the window can start a resize.
				if (!rect.ContainsExclusive(point))
					return ResizeOperation.None;

				// Use only the small border area around the perimeter for the resize capture target area
				var (l, t, r, b) = BorderThickness;
				var resizeInset = new Thickness(Math.Max(5, l), Math.Max(5, t), Math.Max(5, r), Math.Max(5, b));

				// Corners extend a bit further along each edge
				var cornerSize = 4d;

				// The left and right bands are tested before the top and bottom bands, so a point
				// in both is judged by the left and right checks. Along those sides, corners reach
				// 4 pixels beyond the inset. For example, with a 5-pixel inset, the top-left
				// corner covers Y below 9.
				if ((point.X >= rect.Left) && (point.X < rect.Left + resizeInset.Left))
				{
					if ((point.Y >= rect.Top) && (point.Y < rect.Top + resizeInset.Top + cornerSize))
						return ResizeOperation.TopLeft;
					if ((point.Y >= rect.Bottom - resizeInset.Bottom - cornerSize) && (point.Y < rect.Bottom))
						return ResizeOperation.BottomLeft;
					return ResizeOperation.Left;
				}

				if ((point.X >= rect.Right - resizeInset.Right) && (point.X < rect.Right))
				{
					if ((point.Y >= rect.Top) && (point.Y < rect.Top + resizeInset.Top + cornerSize))
						return ResizeOperation.TopRight;
					if ((point.Y >= rect.Bottom - resizeInset.Bottom - cornerSize) && (point.Y < rect.Bottom))
						return ResizeOperation.BottomRight;
					return ResizeOperation.Right;
				}

				// This is reached only when the point is not in the left or right band. Along the
				// top and bottom, the corner zones reach past the side band by the same 4 pixels.
				if ((point.Y >= rect.Top) && (point.Y < rect.Top + resizeInset.Top))
				{
					if ((point.X >= rect.Left) && (point.X < rect.Left + resizeInset.Left + cornerSize))
						return ResizeOperation.TopLeft;
					if ((point.X >= rect.Right - resizeInset.Right - cornerSize) && (point.X < rect.Right))
						return ResizeOperation.TopRight;
					return ResizeOperation.Top;
				}

				if ((point.Y >= rect.Bottom - resizeInset.Bottom) && (point.Y < rect.Bottom))
				{
					if ((point.X >= rect.Left) && (point.X < rect.Left + resizeInset.Left + cornerSize))
						return ResizeOperation.BottomLeft;
					if ((point.X >= rect.Right - resizeInset.Right - cornerSize) && (point.X < rect.Right))
						return ResizeOperation.BottomRight;
					return ResizeOperation.Bottom;
				}
			}

			return ResizeOperation.None;
		}

		/// <summary>Gets or sets the content displayed in the window's title bar.</summary>
		/// <value>The content displayed in the window's title bar.</value>
		[DependsOn(nameof(IconTemplate))]
		public object? Icon
		{
			get => GetValue(IconProperty);
			set => SetValue(IconProperty, value);
		}

		/// <summary>
		/// Gets or sets data template used to display the content of the window's title bar.
		/// </summary>
		/// <value>The template to display the window's title bar's content.</value>
		public IDataTemplate? IconTemplate
		{
			get => GetValue(IconTemplateProperty);
			set => SetValue(IconTemplateProperty, value);
		}

		/// <summary>Gets or sets the brush used to draw the inner border.</summary>
		/// <value>The brush used to draw the inner border.</value>
		public IBrush? InnerBorderBrush
		{
			get => GetValue(InnerBorderBrushProperty);
			set => SetValue(InnerBorderBrushProperty, value);
		}

		/// <summary>Gets whether the window is active.</summary>
		/// <value>Whether the window is active.</value>
		public bool IsActive
		{
			get => GetValue(IsActiveProperty);
			protected set => SetValue(IsActiveProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the close button is allowed to be visible in the title bar.
		/// </summary>
		/// <value>
		/// Whether the close button is allowed to be visible in the title bar.
		/// </value>
		public bool IsCloseButtonAllowed
		{
			get => GetValue(IsCloseButtonAllowedProperty);
			set => SetValue(IsCloseButtonAllowedProperty, value);
		}

		/// <summary>Gets or sets whether the window's icon is visible.</summary>
		/// <value>Whether the window's icon is visible.</value>
		public bool? IsIconVisible
		{
			get => GetValue(IsIconVisibleProperty);
			set => SetValue(IsIconVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the maximize button is allowed to be visible in the title bar.
		/// </summary>
		/// <value>
		/// Whether the maximize button is allowed to be visible in the title bar.
		/// </value>
		public bool IsMaximizeButtonAllowed
		{
			get => GetValue(IsMaximizeButtonAllowedProperty);
			set => SetValue(IsMaximizeButtonAllowedProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the chromed maximized frame is defined and visible.
		/// </summary>
		/// <value>
		/// Whether the chromed maximized frame is defined and visible.
		/// </value>
		public bool IsMaximizedFrameVisible
		{
			get => GetValue(IsMaximizedFrameVisibleProperty);
			set => SetValue(IsMaximizedFrameVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the minimize button is allowed to be visible in the title bar.
		/// </summary>
		/// <value>
		/// Whether the minimize button is allowed to be visible in the title bar.
		/// </value>
		public bool IsMinimizeButtonAllowed
		{
			get => GetValue(IsMinimizeButtonAllowedProperty);
			set => SetValue(IsMinimizeButtonAllowedProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the restore button is allowed to be visible in the title bar.
		/// </summary>
		/// <value>
		/// Whether the restore button is allowed to be visible in the title bar.
		/// </value>
		public bool IsRestoreButtonAllowed
		{
			get => GetValue(IsRestoreButtonAllowedProperty);
			set => SetValue(IsRestoreButtonAllowedProperty, value);
		}

		/// <summary>
		/// Gets or sets whether a shadow is drawn beneath the window.
		/// </summary>
		/// <value>Whether a shadow is drawn beneath the window</value>
		public bool IsShadowEnabled
		{
			get => GetValue(IsShadowEnabledProperty);
			set => SetValue(IsShadowEnabledProperty, value);
		}

		/// <summary>
		/// Gets or sets the window's layout bounds without having to worry about the order you set each value.
		/// </summary>
		/// <value>The window's layout bounds.</value>
		public Rect LayoutBounds
		{
			// Unset Width or Height (NaN) is reported as the measured size, so the rectangle is
			// always concrete.
			get => new Rect(Left, Top, double.IsNaN(Width) ? Bounds.Width : Width, double.IsNaN(Height) ? Bounds.Height : Height);
			set
			{
				if (Left != value.X)
					Left = value.X;

				if (Top != value.Y)
					Top = value.Y;

				if (Width != value.Width)
					Width = value.Width;

				if (Height != value.Height)
					Height = value.Height;
			}
		}

		/// <summary>Gets or sets the window's left position.</summary>
		/// <value>The window's left position.</value>
		public double Left
		{
			get => GetValue(LeftProperty);
			set => SetValue(LeftProperty, value);
		}

		/// <summary>Gets the maximize command.</summary>
		/// <value>The maximize command.</value>
		public ICommand? MaximizeCommand => TitleBar?.MaximizeCommand;

		/// <summary>Gets the minimize command.</summary>
		/// <value>The minimize command.</value>
		public ICommand? MinimizeCommand => TitleBar?.MinimizeCommand;

		/// <summary>
		/// Gets or sets the minimized width of a window.
		/// </summary>
		/// <value>
		/// The minimized width of a window.
		/// </value>
		public static double MinimizedWidth
		{
			get => minimizedWidth;
			set => minimizedWidth = value;
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call
		/// <see cref="Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application.
		/// </summary>
		/// <param name="e">
		/// The <see cref="TemplateAppliedEventArgs"/> that contains the event data.
		/// </param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
		{
			base.OnApplyTemplate(e);

			TitleBar = e.NameScope.Find<ChromedTitleBar>("PART_TitleBar");
		}

		/// <summary>Creates an <see cref="AutomationPeer"/> for this control.</summary>
		/// <returns>The <see cref="AutomationPeer"/> for this control.</returns>
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new WindowControlAutomationPeer(this);
		}

		/// <summary>Provides class handling for the <see cref="InputElement.GotFocusEvent"/> routed event that occurs when this element gets focus.</summary>
		/// <param name="e">
		/// The <see cref="GotFocusEventArgs"/> that contains the event data.
		/// </param>
		protected override void OnGotFocus(GotFocusEventArgs e)
		{
			base.OnGotFocus(e);

			IsActive = IsKeyboardFocusWithin;
		}

		/// <summary>Provides class handling for the <see cref="InputElement.LostFocusEvent"/> routed event that occurs when this element loses focus.</summary>
		/// <param name="e">
		/// The <see cref="RoutedEventArgs"/> that contains the event data.
		/// </param>
		protected override async void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);

			// Focus may have moved into a popup, which is outside this visual tree. Without this
			// check, opening a menu or dropdown would deactivate the window.
			if (!IsKeyboardFocusWithin)
			{
				try
				{
					// Remain active while focus is within a popup of this window
					if (await DetectPopupAsync())
						return;
				}
				catch (TaskCanceledException)
				{
				}
			}

			// This is also reached when focus only moved between children of this window. In that
			// case IsActive stays true.
			IsActive = IsKeyboardFocusWithin;
		}

		/// <summary>Provides class handling for the pointer move event.</summary>
		/// <param name="e">
		/// The <see cref="PointerEventArgs"/> that contains the event data.
		/// </param>
		protected override void OnPointerMoved(PointerEventArgs e)
		{
			// Determine cursor
			var pt = e.GetPosition(this);
			// The cursor is worked out again on every move, even during a drag, so it follows
			// whichever zone is under the pointer.
			var operation = HitTestResizeOperation(pt);

			var cursor = StandardCursorType.Arrow;
			switch (operation)
			{
				case ResizeOperation.Bottom:
				case ResizeOperation.Top:
					cursor = StandardCursorType.SizeNorthSouth;
					break;
				case ResizeOperation.BottomLeft:
					cursor = StandardCursorType.BottomLeftCorner;
					break;
				case ResizeOperation.BottomRight:
					cursor = StandardCursorType.BottomRightCorner;
					break;
				case ResizeOperation.Left:
				case ResizeOperation.Right:
					cursor = StandardCursorType.SizeWestEast;
					break;
				case ResizeOperation.TopLeft:
					cursor = StandardCursorType.TopLeftCorner;
					break;
				case ResizeOperation.TopRight:
					cursor = StandardCursorType.TopRightCorner;
					break;
			}

			Cursor = new Cursor(cursor);

			// Moving and resizing never happen at once. Moving is checked first.
			if (isDragMoving)
				OnPointerMoveDuringDragMove(e);
			else if (resizeOperation != ResizeOperation.None)
				OnPointerMoveDuringDragResize(e);

			base.OnPointerMoved(e);
		}

		/// <summary>Handles pointer input messages.</summary>
		/// <param name="e">
		/// The <see cref="PointerPressedEventArgs"/> that contains the event data.
		/// </param>
		protected override void OnPointerPressed(PointerPressedEventArgs e)
		{
			// A press in a resize zone has started a resize in OnPreviewPointerPressed. A press
			// anywhere else only activates the window.
			if (!IsActive)
				Activate();

			// The press is always marked handled, so it does not bubble to the panel or to
			// siblings below the window.
			e.Handled = true;
			base.OnPointerPressed(e);
		}

		private void OnPreviewPointerPressed(object? sender, PointerPressedEventArgs e)
		{
			// A press in a resize zone starts a resize, whatever the content under it
			var operation = HitTestResizeOperation(e.GetPosition(this));
			if (operation != ResizeOperation.None)
				StartDragResize(e, operation);
		}

		/// <summary>Provides class handling for the <see cref="InputElement.PointerReleasedEvent"/> routed event that occurs when a pointer button is released.</summary>
		/// <param name="e">
		/// The <see cref="PointerReleasedEventArgs"/> that contains the event data.
		/// </param>
		protected override void OnPointerReleased(PointerReleasedEventArgs e)
		{
			// Any release, even one outside a drag, goes through the stop logic. That logic
			// returns early when no drag is in progress.
			StopDragMoveAndResize();

			base.OnPointerReleased(e);
		}

		/// <summary>
		/// Gets a command to restore the window to the normal state.
		/// </summary>
		/// <value>
		/// A command to restore the window to the normal state.
		/// </value>
		public ICommand? RestoreCommand => TitleBar?.RestoreCommand;

		/// <summary>Gets or sets the restore bounds associated with the window.</summary>
		/// <value>The restore bounds associated with the window.</value>
		public Rect RestoredBounds
		{
			get => GetValue(RestoredBoundsProperty);
			set => SetValue(RestoredBoundsProperty, value);
		}

		/// <summary>
		/// Gets or sets the windows's <see cref="Color"/> used to compute the default shadow brush color.
		/// </summary>
		/// <value>
		/// The base shadow color of the window.
		/// </value>
		public Color ShadowColor
		{
			get => GetValue(ShadowColorProperty);
			set => SetValue(ShadowColorProperty, value);
		}

		/// <summary>
		/// Gets or sets the window's shadow opacity.
		/// </summary>
		/// <value>The window's shadow opacity.</value>
		public double ShadowOpacity
		{
			get => GetValue(ShadowOpacityProperty);
			set => SetValue(ShadowOpacityProperty, value);
		}

		/// <summary>
		/// When implemented in a derived or composing type, checks whether dragging is handled by external logic when the specified pointer event occurs.
		/// </summary>
		/// <param name="e">The <see cref="PointerPressedEventArgs"/> to check.</param>
		/// <returns>
		/// <see langword="true"/> if dragging is handled by external logic; otherwise <see langword="false"/>.
		/// </returns>
		protected virtual bool ShouldDragMoveWithExternalLogic(PointerPressedEventArgs e)
		{
			return false;
		}

		/// <summary>
		/// Shows the window as a non-modal window.
		/// </summary>
		public void Show()
		{
			// Showing an already visible window does nothing. Otherwise it only raises Opened.
			if (IsVisible)
				return;

			RaiseOpened();
		}

		/// <summary>
		/// Gets the template settings that aid in implementing custom templates.
		/// </summary>
		/// <value>
		/// The template settings that aid in implementing custom templates.
		/// </value>
		public WindowControlTemplateSettings TemplateSettings => templateSettings;

		/// <summary>Gets or sets the content displayed in the window's title bar.</summary>
		/// <value>The content displayed in the window's title bar.</value>
		public string Title
		{
			get => GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		/// <summary>
		/// Gets or sets a <see cref="ControlTheme"/> instance used to style the window's title bar.
		/// </summary>
		/// <value>
		/// A <see cref="ControlTheme"/> instance used to style the window's title bar.
		/// </value>
		public ControlTheme TitleBarTheme
		{
			get => GetValue(TitleBarThemeProperty);
			set => SetValue(TitleBarThemeProperty, value);
		}

		/// <summary>
		/// Toggles the <see cref="WindowState"/> between maximized and normal.
		/// </summary>
		public void ToggleWindowState()
		{
			// Any state other than Normal, including Minimized, toggles back to Normal.
			var state = WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;

			if (state == WindowState.Maximized)
			{
				// The title bar's command is used when one exists, so its own logic runs. Without
				// a title bar, the state is set directly.
				var maximizeCommand = MaximizeCommand;
				if (maximizeCommand is not null)
					maximizeCommand.Execute(null);
				else
					this.SetCurrentValue(WindowStateProperty, state);
			}
			else
			{
				var restoreCommand = RestoreCommand;
				if (restoreCommand is not null)
					restoreCommand.Execute(null);
				else
					this.SetCurrentValue(WindowStateProperty, state);
			}
		}

		/// <summary>Gets or sets the window's top position.</summary>
		/// <value>The window's top position.</value>
		public double Top
		{
			get => GetValue(TopProperty);
			set => SetValue(TopProperty, value);
		}

		/// <summary>Gets or sets the window state.</summary>
		/// <value>The window state.</value>
		public WindowState WindowState
		{
			get => GetValue(WindowStateProperty);
			set => SetValue(WindowStateProperty, value);
		}

		/// <summary>
		/// Occurs when the window is activated.
		/// </summary>
		public event EventHandler<RoutedEventArgs> Activated
		{
			add => AddHandler(ActivatedEvent, value);
			remove => RemoveHandler(ActivatedEvent, value);
		}

		/// <summary>
		/// Occurs when the window is closed.
		/// </summary>
		public event EventHandler<RoutedEventArgs> Closed
		{
			add => AddHandler(ClosedEvent, value);
			remove => RemoveHandler(ClosedEvent, value);
		}

		/// <summary>
		/// Occurs when the window is closing.
		/// </summary>
		public event EventHandler<CancelRoutedEventArgs> Closing
		{
			add => AddHandler(ClosingEvent, value);
			remove => RemoveHandler(ClosingEvent, value);
		}

		/// <summary>
		/// Occurs when the window is deactivated.
		/// </summary>
		public event EventHandler<RoutedEventArgs> Deactivated
		{
			add => AddHandler(DeactivatedEvent, value);
			remove => RemoveHandler(DeactivatedEvent, value);
		}

		/// <summary>
		/// Occurs when a drag movement has completed.
		/// </summary>
		public event EventHandler<RoutedEventArgs> DragMoved
		{
			add => AddHandler(DragMovedEvent, value);
			remove => RemoveHandler(DragMovedEvent, value);
		}

		/// <summary>
		/// Occurs when a drag movement is starting.
		/// </summary>
		public event EventHandler<CancelRoutedEventArgs> DragMoving
		{
			add => AddHandler(DragMovingEvent, value);
			remove => RemoveHandler(DragMovingEvent, value);
		}

		/// <summary>
		/// Occurs when a drag resize has completed.
		/// </summary>
		public event EventHandler<RoutedEventArgs> DragResized
		{
			add => AddHandler(DragResizedEvent, value);
			remove => RemoveHandler(DragResizedEvent, value);
		}

		/// <summary>
		/// Occurs when a drag resize is starting.
		/// </summary>
		public event EventHandler<CancelRoutedEventArgs> DragResizing
		{
			add => AddHandler(DragResizingEvent, value);
			remove => RemoveHandler(DragResizingEvent, value);
		}

		/// <summary>
		/// Occurs when the window's location has changed.
		/// </summary>
		public event EventHandler<RoutedEventArgs> LocationChanged
		{
			add => AddHandler(LocationChangedEvent, value);
			remove => RemoveHandler(LocationChangedEvent, value);
		}

		/// <summary>
		/// Occurs when the window is opened.
		/// </summary>
		public event EventHandler<RoutedEventArgs> Opened
		{
			add => AddHandler(OpenedEvent, value);
			remove => RemoveHandler(OpenedEvent, value);
		}

		/// <summary>
		/// Occurs when the window's state has changed.
		/// </summary>
		public event EventHandler<RoutedEventArgs> StateChanged
		{
			add => AddHandler(StateChangedEvent, value);
			remove => RemoveHandler(StateChangedEvent, value);
		}

		/// <summary>
		/// Occurs when the window's title bar has been double-tapped.
		/// </summary>
		public event EventHandler<RoutedEventArgs> TitleBarDoubleTapped
		{
			add => AddHandler(TitleBarDoubleTappedEvent, value);
			remove => RemoveHandler(TitleBarDoubleTappedEvent, value);
		}

		/// <summary>
		/// Occurs when the window's title bar's menu is opening.
		/// </summary>
		public event EventHandler<MenuEventArgs> TitleBarMenuOpening
		{
			add => AddHandler(TitleBarMenuOpeningEvent, value);
			remove => RemoveHandler(TitleBarMenuOpeningEvent, value);
		}

		/// <summary>Raises the <see cref="ActivatedEvent"/> routed event.</summary>
		/// <param name="e">
		/// The <see cref="RoutedEventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnActivated(RoutedEventArgs e)
		{
		}

		/// <summary>Raises the <see cref="ClosedEvent"/> routed event.</summary>
		/// <param name="e">
		/// The <see cref="RoutedEventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnClosed(RoutedEventArgs e)
		{
		}

		/// <summary>Raises the <see cref="ClosingEvent"/> routed event.</summary>
		/// <param name="e">
		/// The <see cref="CancelRoutedEventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnClosing(CancelRoutedEventArgs e)
		{
		}

		/// <summary>Raises the <see cref="DeactivatedEvent"/> routed event.</summary>
		/// <param name="e">
		/// The <see cref="RoutedEventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnDeactivated(RoutedEventArgs e)
		{
		}

		/// <summary>Raises the <see cref="DragMovedEvent"/> routed event.</summary>
		/// <param name="e">
		/// The <see cref="RoutedEventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnDragMoved(RoutedEventArgs e)
		{
		}

		/// <summary>Raises the <see cref="DragMovingEvent"/> routed event.</summary>
		/// <param name="e">
		/// The <see cref="CancelRoutedEventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnDragMoving(CancelRoutedEventArgs e)
		{
		}

		/// <summary>Raises the <see cref="DragResizedEvent"/> routed event.</summary>
		/// <param name="e">
		/// The <see cref="RoutedEventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnDragResized(RoutedEventArgs e)
		{
		}

		/// <summary>Raises the <see cref="DragResizingEvent"/> routed event.</summary>
		/// <param name="e">
		/// The <see cref="CancelRoutedEventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnDragResizing(CancelRoutedEventArgs e)
		{
		}

		/// <summary>Raises the <see cref="LocationChangedEvent"/> routed event.</summary>
		/// <param name="e">
		/// The <see cref="RoutedEventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnLocationChanged(RoutedEventArgs e)
		{
		}

		/// <summary>Raises the <see cref="OpenedEvent"/> routed event.</summary>
		/// <param name="e">
		/// The <see cref="RoutedEventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnOpened(RoutedEventArgs e)
		{
		}

		/// <summary>Raises the <see cref="StateChangedEvent"/> routed event.</summary>
		/// <param name="e">
		/// The <see cref="RoutedEventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnStateChanged(RoutedEventArgs e)
		{
		}

		/// <summary>Raises the <see cref="TitleBarDoubleTappedEvent"/> routed event.</summary>
		/// <param name="e">
		/// The <see cref="RoutedEventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnTitleBarDoubleTapped(RoutedEventArgs e)
		{
		}

		/// <summary>Raises the <see cref="TitleBarMenuOpeningEvent"/> routed event.</summary>
		/// <param name="e">
		/// The <see cref="MenuEventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnTitleBarMenuOpening(MenuEventArgs e)
		{
		}
		/// <summary>
		/// The <see cref="WindowControl"/> template settings that aids in implementing custom templates.
		/// </summary>
		public class WindowControlTemplateSettings : AvaloniaObject
		{
			/// <summary>
			/// Identifies the <see cref="InnerCornerRadius"/> styled property.
			/// </summary>
			public static readonly StyledProperty<CornerRadius> InnerCornerRadiusProperty =
				AvaloniaProperty.Register<WindowControlTemplateSettings, CornerRadius>(nameof(InnerCornerRadius));

			/// <summary>
			/// Gets the inner corner radius or the default if not set.
			/// </summary>
			/// <value>The inner corner radius or the default if not set.</value>
			public CornerRadius InnerCornerRadius
			{
				get => GetValue(InnerCornerRadiusProperty);
				set => SetValue(InnerCornerRadiusProperty, value);
			}
		}

		private void AdjustInnerCornerRadius()
		{
			var cr = CornerRadius;
			var bt = BorderThickness;

			// A zero radius or a zero border gives square inner corners.
			if (cr.IsZero() || bt.IsZero())
			{
				// The result is zero if the corner radius or border thickness is zero
				TemplateSettings.InnerCornerRadius = new CornerRadius(0);
				return;
			}

			// Each inner radius is the outer radius minus the thicker of the two borders that meet
			// at that corner, and never goes below zero. For example, a radius of 8 with borders
			// of 1 and 3 gives 5.
			var topLeft = (cr.TopLeft - Math.Max(bt.Top, bt.Left)).ClampToNonnegative();
			var topRight = (cr.TopRight - Math.Max(bt.Top, bt.Right)).ClampToNonnegative();
			var bottomRight = (cr.BottomRight - Math.Max(bt.Bottom, bt.Right)).ClampToNonnegative();
			var bottomLeft = (cr.BottomLeft - Math.Max(bt.Bottom, bt.Left)).ClampToNonnegative();
			TemplateSettings.InnerCornerRadius = new CornerRadius(topLeft, topRight, bottomRight, bottomLeft);
		}

		private void UpdatePseudoClasses()
		{
			var state = WindowState;

			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":minimized", state == WindowState.Minimized);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":maximized", state == WindowState.Maximized);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":normal", state == WindowState.Normal);

			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":active", IsActive);
		}
	}
}
