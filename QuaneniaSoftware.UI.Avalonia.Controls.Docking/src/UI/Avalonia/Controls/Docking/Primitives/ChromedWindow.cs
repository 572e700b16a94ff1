namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;
using global::Avalonia.Layout;
using QuaneniaSoftware;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Logging;
using System;
using System.Runtime.InteropServices;
using DragEventArgs = QuaneniaSoftware.Internal.DragEventArgs;

/// <summary>
/// Represents a chromed window.
/// </summary>
[TemplatePart("PART_DragBorderBottomLeftCorner", typeof(Border))]
[TemplatePart("PART_TitleBar", typeof(WindowTitleBar))]
[TemplatePart("PART_DragBorderTopRightCorner", typeof(Border))]
[TemplatePart("PART_DragBorderBottomRightCorner", typeof(Border))]
[TemplatePart("PART_DragBorderTopLeftCorner", typeof(Border))]
[TemplatePart("PART_DragBorderBottomSide", typeof(Border))]
[TemplatePart("PART_DragBorderLeftSide", typeof(Border))]
[TemplatePart("PART_DragBorderRightSide", typeof(Border))]
[TemplatePart("PART_DragBorderTopSide", typeof(Border))]
public class ChromedWindow : Window
{
	/// <summary>The logger instance.</summary>
	protected internal readonly Logger _logger;

	private static ChromedWindow? _active;

	private bool _isDragging, _isMoving;
	private IDragSession? _dragManager;
	private WindowTitleBar? _titleBar;
	private Border? _borderBottomLeftCorner, _borderBottomRightCorner, _borderBottomSide, _borderLeftSide, _borderRightSide, _borderTopLeftCorner, _borderTopRightCorner, _borderTopSide;
	private EventHandler? _windowStateChanged;
	private readonly object _monitor = new();
	private readonly PointerSampler _moveTracker = new();

	/// <summary>
	/// Identifies the <see cref="DragBorderThickness"/> property.
	/// </summary>
	public static readonly StyledProperty<Thickness> DragBorderThicknessProperty =
		AvaloniaProperty.Register<ChromedWindow, Thickness>(nameof(DragBorderThickness),
			defaultValue: OperatingSystem.IsLinux() ? new Thickness(8) : new Thickness(0));

	/// <summary>
	/// Identifies the <see cref="IsCloseButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsCloseButtonAllowedProperty =
		AvaloniaProperty.Register<ChromedWindow, bool>(nameof(IsCloseButtonAllowed), defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="IsMaximizeButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMaximizeButtonAllowedProperty =
		AvaloniaProperty.Register<ChromedWindow, bool>(nameof(IsMaximizeButtonAllowed), defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="IsMinimizeButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMinimizeButtonAllowedProperty =
		AvaloniaProperty.Register<ChromedWindow, bool>(nameof(IsMinimizeButtonAllowed), defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="IsRestoreButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsRestoreButtonAllowedProperty =
		AvaloniaProperty.Register<ChromedWindow, bool>(nameof(IsRestoreButtonAllowed), defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="IsTitleBarVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsTitleBarVisibleProperty =
		AvaloniaProperty.Register<ChromedWindow, bool>(nameof(IsTitleBarVisible), defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="TitleBarContentHorizontalAlignment"/> property.
	/// </summary>
	public static readonly StyledProperty<HorizontalAlignment> TitleBarContentHorizontalAlignmentProperty =
		AvaloniaProperty.Register<ChromedWindow, HorizontalAlignment>(nameof(TitleBarContentHorizontalAlignment), defaultValue: HorizontalAlignment.Left);

	/// <summary>
	/// Identifies the <see cref="TitleBarContentVerticalAlignment"/> property.
	/// </summary>
	public static readonly StyledProperty<VerticalAlignment> TitleBarContentVerticalAlignmentProperty =
		AvaloniaProperty.Register<ChromedWindow, VerticalAlignment>(nameof(TitleBarContentVerticalAlignment), defaultValue: VerticalAlignment.Center);

	/// <summary>
	/// Identifies the <see cref="TitleBarMinHeight"/> property.
	/// </summary>
	public static readonly StyledProperty<double> TitleBarMinHeightProperty =
		AvaloniaProperty.Register<ChromedWindow, double>(nameof(TitleBarMinHeight),
			defaultValue: 28,
			validate: DoubleExtensions.IsNonnegative);

	/// <summary>
	/// Notifies that the window is being dragged.
	/// </summary>
	internal event EventHandler<DragEventArgs>? DragMove;

	/// <summary>
	/// Notifies that the window has started being dragged.
	/// </summary>
	internal event EventHandler<DragEventArgs>? DragStarted;

	/// <summary>
	/// Notifies that the window has stopped being dragged.
	/// </summary>
	internal event EventHandler<DragCompletedEventArgs>? DragStopped;

	/// <summary>
	/// Notifies that an unhandled <see cref="PointerReleasedEvent"/> occurred on the title bar.
	/// </summary>
	internal event EventHandler<PointerReleasedEventArgs>? TitleBarPointerReleased;

	/// <summary>
	/// Initializes the <see cref="ChromedWindow"/> class.
	/// </summary>
	static ChromedWindow()
	{
		// Class handlers re-lay the borders whenever the thickness or the window state changes,
		// not only when the template is applied.
		DragBorderThicknessProperty.Changed.AddClassHandler<ChromedWindow>((x, _) => x.ApplyDragBorderStyle());
		WindowStateProperty.Changed.AddClassHandler<ChromedWindow>((x, _) => x.OnWindowStateChanged());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ChromedWindow"/> class.
	/// </summary>
	public ChromedWindow()
	{
		// Create a logger instance for this class type
		this._logger = LoggerFactory.DefaultInstance.CreateLogger(this.GetType());

		this.PositionChanged += this.ChromedWindow_PositionChanged;

		// The WndProc hook is registered only on Windows. It is removed when the window unloads.
		if (OperatingSystem.IsWindows())
		{
			Win32Properties.AddWndProcHookCallback(this, this.WndProc);
			Unloaded += ChromedWindow_Unloaded;
		}
	}

	/// <summary>
	/// Gets or sets the thickness of the border that enables side and corner drag-resizing.
	/// </summary>
	/// <value>The thickness of the border that enables side and corner drag-resizing.</value>
	public Thickness DragBorderThickness
	{
		get => GetValue(DragBorderThicknessProperty);
		set => SetValue(DragBorderThicknessProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether a Close button is allowed.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if a Close button is allowed; otherwise, <see langword="false"/>. The default is
	/// <see langword="true"/>.
	/// </value>
	public bool IsCloseButtonAllowed
	{
		get => GetValue(IsCloseButtonAllowedProperty);
		set => SetValue(IsCloseButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether a Maximize button is allowed.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if a Maximize button is allowed; otherwise, <see langword="false"/>. The default is
	/// <see langword="true"/>.
	/// </value>
	public bool IsMaximizeButtonAllowed
	{
		get => GetValue(IsMaximizeButtonAllowedProperty);
		set => SetValue(IsMaximizeButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether a Minimize button is allowed.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if a Minimize button is allowed; otherwise, <see langword="false"/>. The default is
	/// <see langword="true"/>.
	/// </value>
	public bool IsMinimizeButtonAllowed
	{
		get => GetValue(IsMinimizeButtonAllowedProperty);
		set => SetValue(IsMinimizeButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether a Restore button is allowed.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if a Restore button is allowed; otherwise, <see langword="false"/>. The default is
	/// <see langword="true"/>.
	/// </value>
	public bool IsRestoreButtonAllowed
	{
		get => GetValue(IsRestoreButtonAllowedProperty);
		set => SetValue(IsRestoreButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether a title bar is visible.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if a title bar is visible; otherwise, <see langword="false"/>. The default is
	/// <see langword="true"/>.
	/// </value>
	public bool IsTitleBarVisible
	{
		get => GetValue(IsTitleBarVisibleProperty);
		set => SetValue(IsTitleBarVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets the horizontal alignment for the content of the title bar.
	/// </summary>
	/// <value>The horizontal alignment for the content of the title bar.</value>
	public HorizontalAlignment TitleBarContentHorizontalAlignment
	{
		get => GetValue(TitleBarContentHorizontalAlignmentProperty);
		set => SetValue(TitleBarContentHorizontalAlignmentProperty, value);
	}

	/// <summary>
	/// Gets or sets the vertical alignment for the content of the title bar.
	/// </summary>
	/// <value>The vertical alignment for the content of the title bar.</value>
	public VerticalAlignment TitleBarContentVerticalAlignment
	{
		get => GetValue(TitleBarContentVerticalAlignmentProperty);
		set => SetValue(TitleBarContentVerticalAlignmentProperty, value);
	}

	/// <summary>
	/// Gets or sets the minimum height of the title bar.
	/// </summary>
	/// <value>The minimum height of the title bar.</value>
	public double TitleBarMinHeight
	{
		get => GetValue(TitleBarMinHeightProperty);
		set => SetValue(TitleBarMinHeightProperty, value);
	}

	/// <summary>
	/// Adds a handler that is notified when the window state changes.
	/// </summary>
	/// <param name="value">The handler to add.</param>
	internal void AddWindowStateChanged(EventHandler value) => _windowStateChanged += value;

	/// <summary>
	/// Removes a handler that is notified when the window state changes.
	/// </summary>
	/// <param name="value">The handler to remove.</param>
	internal void RemoveWindowStateChanged(EventHandler value) => _windowStateChanged -= value;

	/// <summary>
	/// Moves the window by the specified vector.
	/// </summary>
	/// <param name="vector">The vector to move the window by.</param>
	public void MoveBy(PixelVector vector)
	{
		var point = Position;

		// A zero component leaves that axis as it is. A zero vector ends as a no-op in MoveTo.
		if (vector.X != 0)
		{
			point = point.WithX(point.X + vector.X);
		}

		if (vector.Y != 0)
		{
			point = point.WithY(point.Y + vector.Y);
		}

		MoveTo(point);
	}

	/// <summary>
	/// Moves the window to the specified position.
	/// </summary>
	/// <param name="position">The position to move the window to.</param>
	public void MoveTo(PixelPoint position)
	{
		// An unchanged position does nothing: the flag is not raised and the samples are not
		// cleared.
		if (Position != position)
		{
			_isMoving = true;
			// The finally block clears the flag even if the Position setter throws. Otherwise
			// later system moves would be ignored.
			try
			{
				Position = position;
			}
			finally
			{
				_isMoving = false;

				// The samples are cleared after a programmatic move, so positions from before and
				// after it are not counted as one system move.
				this.ResetMoveSetMomentum();
			}
		}
	}

	/// <summary>
	/// Occurs whenever the control's template is applied.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnApplyTemplate(global::Avalonia.Controls.Primitives.TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		BorderBottomLeftCorner = e.NameScope.Find<Border>("PART_DragBorderBottomLeftCorner");
		TitleBar = e.NameScope.Find<WindowTitleBar>("PART_TitleBar");
		BorderBottomRightCorner = e.NameScope.Find<Border>("PART_DragBorderBottomRightCorner");
		BorderBottomSide = e.NameScope.Find<Border>("PART_DragBorderBottomSide");
		BorderLeftSide = e.NameScope.Find<Border>("PART_DragBorderLeftSide");
		BorderTopLeftCorner = e.NameScope.Find<Border>("PART_DragBorderTopLeftCorner");
		BorderRightSide = e.NameScope.Find<Border>("PART_DragBorderRightSide");
		BorderTopRightCorner = e.NameScope.Find<Border>("PART_DragBorderTopRightCorner");
		BorderTopSide = e.NameScope.Find<Border>("PART_DragBorderTopSide");

		// This runs after all parts are found, because the borders only exist once the template is
		// applied. A part that is missing stays null and is skipped.
		this.ApplyDragBorderStyle();
	}

	/// <summary>
	/// Raises the <see cref="DragMove"/> event.
	/// </summary>
	/// <param name="eventArgs">The event arguments.</param>
	internal virtual void OnDragMove(DragEventArgs eventArgs)
	{
		DragMove?.Invoke(this, eventArgs);
	}

	/// <summary>
	/// Raises the <see cref="DragStarted"/> event.
	/// </summary>
	/// <param name="eventArgs">The event arguments.</param>
	internal virtual void OnDragStarted(DragEventArgs eventArgs)
	{
		DragStarted?.Invoke(this, eventArgs);
	}

	/// <summary>
	/// Raises the <see cref="DragStopped"/> event.
	/// </summary>
	/// <param name="eventArgs">The event arguments.</param>
	internal virtual void OnDragStopped(DragCompletedEventArgs eventArgs)
	{
		DragStopped?.Invoke(this, eventArgs);
	}

	/// <summary>
	/// Called when the window's size changes.
	/// </summary>
	/// <param name="e">Details of the event.</param>
	protected override void OnSizeChanged(SizeChangedEventArgs e)
	{
		// Position changes that come with a resize start a fresh count instead of adding to move
		// detection.
		this.ResetMoveSetMomentum();

		base.OnSizeChanged(e);
	}

	#region Private Methods

	private void ApplyBorderCursor(Border? border, WindowEdge edge)
	{
		if (border == null) return;

		var cursorType = edge switch
		{
			WindowEdge.North => StandardCursorType.TopSide,
			WindowEdge.SouthWest => StandardCursorType.BottomLeftCorner,
			WindowEdge.NorthWest => StandardCursorType.TopLeftCorner,
			WindowEdge.West => StandardCursorType.RightSide,
			WindowEdge.NorthEast => StandardCursorType.TopRightCorner,
			WindowEdge.South => StandardCursorType.BottomSide,
			WindowEdge.SouthEast => StandardCursorType.BottomRightCorner,
			WindowEdge.East => StandardCursorType.LeftSide,
			_ => StandardCursorType.None
		};
		border.Cursor = cursorType == StandardCursorType.None ? null : new Cursor(cursorType);
		// The tag holds the edge that BorderDragResize_PointerPressed reads back when it starts
		// the resize.
		border.Tag = edge;
		this.SetBorderDragEvents(border, true);
	}

	private void ApplyDragBorderStyle()
	{
		// No resize borders while maximized
		var thickness = (WindowState == WindowState.Maximized) ? new Thickness(0) : this.DragBorderThickness;
		var left = thickness.Left;
		var right = thickness.Right;
		var top = thickness.Top;
		var bottom = thickness.Bottom;

		SetBorderSize(BorderTopLeftCorner, left, top);
		SetBorderSize(BorderTopRightCorner, right, top);
		SetBorderSize(BorderBottomLeftCorner, left, bottom);
		SetBorderSize(BorderBottomRightCorner, right, bottom);
		SetBorderSize(BorderLeftSide, left, null);
		SetBorderSize(BorderRightSide, right, null);
		SetBorderSize(BorderTopSide, null, top);
		SetBorderSize(BorderBottomSide, null, bottom);
	}

	/// <summary>
	/// Corners get both a width and a height. Sides get only the dimension across the edge and keep
	/// their template size along it. A border is visible only if at least one given dimension is
	/// above zero. A zero or null dimension leaves the previous Width or Height as it was. With a
	/// thickness of 8, corners are 8 by 8 and the left side is 8 wide. With the default of 0 off
	/// Linux, all eight borders are hidden.
	/// </summary>
	internal static void SetBorderSize(Border? border, double? width, double? height)
	{
		if (border != null)
		{
			var isVisible = false;

			if (width.HasValue && width.Value > 0)
			{
				isVisible = true;
				border.Width = width.Value;
			}

			if (height.HasValue && height.Value > 0)
			{
				isVisible = true;
				border.Height = height.Value;
			}

			border.IsVisible = isVisible;
		}
	}

	private void ChromedWindow_PositionChanged(object? sender, PixelPointEventArgs e)
	{
		// Position changes made before the window has loaded are ignored.
		if (!IsLoaded)
			return;

		// Ignore moves that were initiated programmatically
		if (_isMoving)
			return;

		bool isSampleComplete = false;
		PixelPoint? startPoint;

		// _monitor guards _moveTracker. ResetMoveSetMomentum takes the same lock.
		// OnWindowBeginDrag is called after the lock is released.
		lock (_monitor)
		{
			if (!_isDragging)
				_moveTracker.RecordSample(e, out isSampleComplete);

			startPoint = _moveTracker.GetStartPoint();
		}

		// The sampler reports completion only on the fifth distinct position it has recorded, and
		// it records nothing while a drag is active. So one DragStarted fires per detected system
		// move. For example, moves to (100,100), (101,100), (101,100), (103,102), (105,104) and
		// (108,106) complete on the last one, because the repeated position is not counted. The
		// first sample, (100,100), becomes the start point.
		if (startPoint.HasValue & isSampleComplete)
			this.OnWindowBeginDrag();
	}

	private void ChromedWindow_Unloaded(object? sender, RoutedEventArgs e) => Win32Properties.RemoveWndProcHookCallback(this, WndProc);

	private void BorderDragResize_PointerPressed(object? sender, PointerPressedEventArgs e)
	{
		if (sender is Control control)
		{
			if (control.Tag is WindowEdge edgeValue)
			{
				// Resizing is handed to the platform through Avalonia's BeginResizeDrag for the
				// edge stored in Tag.
				this.BeginResizeDrag(edgeValue, e);
			}
		}
	}

	internal void StartDragSession(PointerPressedEventArgs e, PixelPoint? windowScreenPositionOffset)
	{
		_dragManager = SnapHelper.Create(this, e, windowScreenPositionOffset)
			.OnDragMove(session =>
			{
				var args = new DragEventArgs()
				{
					IsDetached = session.IsCtrlKeyDown,
					IsLocked = session.IsShiftKeyDown,
					StartPoint = session.CurrentPointerScreenPosition,
					EndPoint = session.CurrentWindowScreenPosition,
				};
				this.OnDragMove(args);
				// A DragMove subscriber may replace EndPoint, and that value becomes the window's
				// screen position for this step. StartPoint carries the pointer position and
				// EndPoint the window position. Ctrl maps to IsDetached and Shift to IsLocked.
				session.CurrentWindowScreenPosition = args.EndPoint;
			})
			.OnDragComplete(session => this.OnWindowBeginDragComplete());
	}

	internal virtual void RaiseTitleBarPointerReleased(PointerReleasedEventArgs e)
	{
		TitleBarPointerReleased?.Invoke(this, e);
	}

	private void OnWindowBeginDrag()
	{
		if (_isDragging) return;

		_isDragging = true;
		// This static field holds the window with the current drag and is cleared when that drag
		// ends.
		_active = this;

		this.OnDragStarted(new DragEventArgs()
		{
			StartPoint = _dragManager?.CurrentPointerScreenPosition,
		});
	}

	private void OnWindowBeginDragComplete()
	{
		if (!_isDragging) return;

		_isDragging = false;
		_active = null;

		// Detection of the next system move starts from an empty sample set.
		_moveTracker.Reset();

		bool wasCanceled = false;
		if (_dragManager != null)
		{
			// Canceled is read before the session is disposed and the reference is dropped.
			wasCanceled = _dragManager.Canceled;
			_dragManager.Dispose();
			_dragManager = null;
		}

		this.OnDragStopped(new DragCompletedEventArgs()
		{
			IsActive = wasCanceled,
		});
	}

	private void OnWindowStateChanged()
	{
		this.ApplyDragBorderStyle();

		// Subscribers are notified after the borders have been re-laid for the new state.
		_windowStateChanged?.Invoke(this, EventArgs.Empty);
	}

	#endregion

	#region Private Fields

	#region BorderBottomLeftCorner

	/// <summary>
	/// Gets the bottom-left corner border.
	/// </summary>
	private Border? BorderBottomLeftCorner
	{
		get => _borderBottomLeftCorner;
		set
		{
			// The handler is removed from the old border before the field is replaced.
			// ApplyBorderCursor then adds it again, so assigning the same border twice leaves one
			// subscription.
			if (_borderBottomLeftCorner != null)
				this.SetBorderDragEvents(_borderBottomLeftCorner, false);

			_borderBottomLeftCorner = value;

			if (_borderBottomLeftCorner != null)
				this.ApplyBorderCursor(_borderBottomLeftCorner, WindowEdge.SouthWest);
		}
	}

	#endregion

	#region BorderBottomRightCorner

	/// <summary>
	/// Gets the bottom-right corner border.
	/// </summary>
	private Border? BorderBottomRightCorner
	{
		get => _borderBottomRightCorner;
		set
		{
			if (_borderBottomRightCorner != null)
				this.SetBorderDragEvents(_borderBottomRightCorner, false);

			_borderBottomRightCorner = value;

			if (_borderBottomRightCorner != null)
				this.ApplyBorderCursor(_borderBottomRightCorner, WindowEdge.SouthEast);
		}
	}

	#endregion

	#region BorderBottomSide

	/// <summary>
	/// Gets the bottom-side border.
	/// </summary>
	private Border? BorderBottomSide
	{
		get => _borderBottomSide;
		set
		{
			if (_borderBottomSide != null)
				this.SetBorderDragEvents(_borderBottomSide, false);

			_borderBottomSide = value;

			if (_borderBottomSide != null)
				this.ApplyBorderCursor(_borderBottomSide, WindowEdge.South);
		}
	}

	#endregion

	#region BorderLeftSide

	/// <summary>
	/// Gets the left-side border.
	/// </summary>
	private Border? BorderLeftSide
	{
		get => _borderLeftSide;
		set
		{
			if (_borderLeftSide != null)
				this.SetBorderDragEvents(_borderLeftSide, false);

			_borderLeftSide = value;

			if (_borderLeftSide != null)
				this.ApplyBorderCursor(_borderLeftSide, WindowEdge.West);
		}
	}

	#endregion

	#region BorderRightSide

	/// <summary>
	/// Gets the right-side border.
	/// </summary>
	private Border? BorderRightSide
	{
		get => _borderRightSide;
		set
		{
			if (_borderRightSide != null)
				this.SetBorderDragEvents(_borderRightSide, false);

			_borderRightSide = value;

			if (_borderRightSide != null)
				this.ApplyBorderCursor(_borderRightSide, WindowEdge.East);
		}
	}

	#endregion

	#region BorderTopLeftCorner

	/// <summary>
	/// Gets the top-left corner border.
	/// </summary>
	private Border? BorderTopLeftCorner
	{
		get => _borderTopLeftCorner;
		set
		{
			if (_borderTopLeftCorner != null)
				this.SetBorderDragEvents(_borderTopLeftCorner, false);

			_borderTopLeftCorner = value;

			if (_borderTopLeftCorner != null)
				this.ApplyBorderCursor(_borderTopLeftCorner, WindowEdge.NorthWest);
		}
	}

	#endregion

	#region BorderTopRightCorner

	/// <summary>
	/// Gets the top-right corner border.
	/// </summary>
	private Border? BorderTopRightCorner
	{
		get => _borderTopRightCorner;
		set
		{
			if (_borderTopRightCorner != null)
				this.SetBorderDragEvents(_borderTopRightCorner, false);

			_borderTopRightCorner = value;

			if (_borderTopRightCorner != null)
				this.ApplyBorderCursor(_borderTopRightCorner, WindowEdge.NorthEast);
		}
	}

	#endregion

	#region BorderTopSide

	/// <summary>
	/// Gets the top-side border.
	/// </summary>
	private Border? BorderTopSide
	{
		get => _borderTopSide;
		set
		{
			if (_borderTopSide != null)
				this.SetBorderDragEvents(_borderTopSide, false);

			_borderTopSide = value;

			if (_borderTopSide != null)
				this.ApplyBorderCursor(_borderTopSide, WindowEdge.North);
		}
	}

	#endregion

	#region TitleBar

	/// <summary>
	/// Gets the title bar.
	/// </summary>
	private WindowTitleBar? TitleBar
	{
		get => _titleBar;
		set
		{
			// The old title bar is unsubscribed before the swap, so re-templating does not leave
			// handlers on the old one.
			if (_titleBar != null)
			{
				_titleBar.PointerPressed -= TitleBar_PointerPressed;
				_titleBar.PointerReleased -= TitleBar_PointerReleased;
			}

			_titleBar = value;

			if (_titleBar != null)
			{
				_titleBar.PointerPressed += TitleBar_PointerPressed;
				_titleBar.PointerReleased += TitleBar_PointerReleased;
			}
		}
	}

	#endregion

	#endregion

	void SetBorderDragEvents(Border? border, bool active)
	{
		if (border != null)
		{
			if (active)
				border.PointerPressed += BorderDragResize_PointerPressed;
			else
				border.PointerPressed -= BorderDragResize_PointerPressed;
		}
	}

	private void TitleBar_PointerPressed(object? sender, PointerPressedEventArgs e)
	{
		if (e.Handled)
			return;

		var point = e.GetCurrentPoint(this);
		var pointProperties = point.Properties;

		// Only an unhandled left-button press starts a drag session, and no window offset is
		// passed.
		if (pointProperties.IsLeftButtonPressed)
		{
			this.StartDragSession(e, null);
		}
	}

	private void TitleBar_PointerReleased(object? sender, PointerReleasedEventArgs e)
	{
		if (e.Handled)
			return;

		// Only unhandled releases of a press made with the right button are forwarded to
		// TitleBarPointerReleased.
		if (e.InitialPressMouseButton == MouseButton.Right)
			this.RaiseTitleBarPointerReleased(e);
	}

	private void ResetMoveSetMomentum()
	{
		lock (_monitor)
		{
			_moveTracker.Reset();
		}
	}

	#region TemplatedControl Members

	/// <inheritdoc/>
	protected override void ArrangeCore(Rect finalRect)
	{
		base.ArrangeCore(finalRect);

		// This runs only on Linux and only in the Normal state.
		if (OperatingSystem.IsLinux() && (WindowState == WindowState.Normal))
		{
			var position = Position;
			if (position.X != 0)
			{
				// Reapply the current position
				Position = Position;
			}
		}
	}

	#endregion

	#region Platform Methods

	/// <summary>
	/// Integrates the WndProc callback with the Win32 window message loop.
	/// </summary>
	/// <param name="hWnd">The window handle.</param>
	/// <param name="msg">The window message.</param>
	/// <param name="wParam">The wParam field of the message.</param>
	/// <param name="lParam">The lParam field of the message.</param>
	/// <param name="handled">An indicator that lets callers know whether the wndproc callback handled the message or not.</param>
	/// <returns>The result of the message processing.</returns>
	protected virtual IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool handled)
	{
		// By default the message is left unhandled and passed on to normal processing. Overrides
		// may set handled.
		handled = false;

		return IntPtr.Zero;
	}

	#endregion

	#region Nested Types

	/// <summary>
	/// Collects window position samples to detect a window being moved by the system.
	/// </summary>
	private class PointerSampler
	{
		private PixelPointEventArgs? _firstSample;
		private PixelPointEventArgs? _lastSample;
		private int _sampleCount;

		public int GetSampleCount() => _sampleCount;

		public PixelPoint? GetStartPoint() => _firstSample?.Point;

		public void RecordSample(PixelPointEventArgs e, out bool isComplete)
		{
			isComplete = false;

			// Ignore samples that don't change the position
			if ((_lastSample != null) && !(_lastSample.Point != e.Point))
				return;

			if (_firstSample == null)
				_firstSample = e;

			_lastSample = e;

			var count = GetSampleCount() + 1;
			_sampleCount = count;

			// The count keeps growing past 5, so every later recorded sample also reports
			// completion until Reset is called.
			if (count >= 5)
				isComplete = true;
		}

		public void Reset()
		{
			_firstSample = null;
			_lastSample = null;
			_sampleCount = 0;
		}
	}

	#endregion
}
