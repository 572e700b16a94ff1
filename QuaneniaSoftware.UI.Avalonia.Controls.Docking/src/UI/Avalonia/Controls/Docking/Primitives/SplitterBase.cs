using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives
{
	/// <summary>
	/// Provides a base class for a splitter.
	/// </summary>
	public abstract class SplitterBase : TemplatedControl, IOrientedElement
	{
		#region Static Constructor

		/// <summary>
		/// Initializes static members of the <see cref="SplitterBase"/> class.
		/// </summary>
		static SplitterBase()
		{
			OrientationProperty = AvaloniaProperty.Register<SplitterBase, Orientation>(nameof(Orientation), defaultValue: Orientation.Horizontal, defaultBindingMode: BindingMode.OneWay);
			HighlightBrushProperty = AvaloniaProperty.Register<SplitterBase, IBrush?>(nameof(HighlightBrush), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
			// The constructor also calls UpdateCursor, because this handler only fires when
			// Orientation changes and never for the default Horizontal value.
			OrientationProperty.Changed.AddClassHandler<SplitterBase>((x, e) => x.UpdateCursor());
			IsHighlightedProperty = AvaloniaProperty.Register<SplitterBase, bool>(nameof(IsHighlighted), defaultValue: false, defaultBindingMode: BindingMode.OneWay);
		}

		#endregion
		private IPointer? executeButtonPointerCaptor;
		private Point lastDragPoint;
		private Internal.DragOperation? splitDragProcessor;
		private bool supportsCloneResize = true;

		#region HighlightBrush

		/// <summary>
		/// Identifies the <see cref="HighlightBrushProperty"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<IBrush?> HighlightBrushProperty;

		#endregion
		#region IsHighlighted

		/// <summary>
		/// Identifies the <see cref="IsHighlightedProperty"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsHighlightedProperty;

		#endregion

		#region Orientation

		/// <summary>
		/// Identifies the <see cref="OrientationProperty"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<Orientation> OrientationProperty;

		#endregion
		private double previousSetSourceLocation;
		private double position;

		/// <summary>
		/// Creates a <see cref="Internal.DragOperation"/> instance for the splitter.
		/// </summary>
		/// <returns>A <see cref="Internal.DragOperation"/> instance for the splitter.</returns>
		internal abstract Internal.DragOperation CreateSplitDragProcessor();

		internal bool GetApplyOffset()
		{
			return this.supportsCloneResize;
		}

		internal void SetApplyOffset(bool value)
		{
			this.supportsCloneResize = value;
		}

		internal Rect GetSplitterRect()
		{
			// A horizontal splitter's position lies on the X axis and a vertical one's on the Y
			// axis. The size always comes from the current Bounds.
			if (Orientation != Orientation.Horizontal)
				return new Rect(new Point(0, this.GetPosition()), Bounds.Size);
			return new Rect(new Point(this.GetPosition(), 0), Bounds.Size);
		}

		/// <summary>
		/// Gets or sets the element before the splitter, which a drag resizes.
		/// </summary>
		internal Control? ElementBefore { get; set; }

		/// <summary>
		/// Gets or sets the element after the splitter, which a drag resizes.
		/// </summary>
		internal Control? ElementAfter { get; set; }

		/// <summary>
		/// Returns the coordinate of a point along the direction in which the splitter moves.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns>The coordinate.</returns>
		internal double GetLocationExtent(Point point) => this.GetOrientedValue(point.X, point.Y);

		internal double GetPosition()
		{
			return this.position;
		}

		internal void SetPosition(double value)
		{
			this.position = value;
		}

		#region Offset

		internal double GetOffset()
		{
			return this.previousSetSourceLocation;
		}

		/// <summary>
		/// The offset is always stored, but it only moves the splitter visually while ApplyOffset
		/// is true. Otherwise the transform is reset to 0. For example, a horizontal splitter with
		/// offset 12 gets X=12 and Y=0.
		/// </summary>
		internal void SetOffset(double value)
		{
			this.previousSetSourceLocation = value;
			// An existing TranslateTransform is reused. Any other kind of RenderTransform is
			// replaced by a new TranslateTransform.
			var renderTransform = RenderTransform as TranslateTransform;
			if (renderTransform == null)
				RenderTransform = renderTransform = new TranslateTransform();

			double offset = this.GetApplyOffset() ? value : 0;
			if (Orientation == Orientation.Horizontal)
			{
				renderTransform.X = offset;
				renderTransform.Y = 0;
			}
			else
			{
				renderTransform.X = 0;
				renderTransform.Y = offset;
			}
		}

		#endregion

		private void UpdateCursor()
		{
			Cursor = new Cursor(this.GetOrientedValue(StandardCursorType.SizeWestEast, StandardCursorType.SizeNorthSouth));
		}

		#region HighlightBrush

		/// <summary>
		/// Gets or sets the <see cref="HighlightBrushProperty"/> dependency property.
		/// </summary>
		public IBrush? HighlightBrush
		{
			get => GetValue(HighlightBrushProperty);
			set => SetValue(HighlightBrushProperty, value);
		}

		#endregion

		#region IsHighlighted

		/// <summary>
		/// Gets or sets the avalonia property value that indicates whether the splitter is visually highlighted for user dragging and resizing.
		/// </summary>
		public bool IsHighlighted
		{
			get => GetValue(IsHighlightedProperty);
			set => SetValue(IsHighlightedProperty, value);
		}

		#endregion

		#region Orientation

		/// <summary>
		/// Gets or sets the orientation of the splitter.
		/// </summary>
		public Orientation Orientation
		{
			get => GetValue(OrientationProperty);
			set => SetValue(OrientationProperty, value);
		}

		#endregion
		#region Construction/Destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="SplitterBase"/> class.
		/// </summary>
		protected SplitterBase()
		{
			this.UpdateCursor();
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Called when the <see cref="InputElement.PointerCaptureLost"/> routed event is raised on this element.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
		{
			// Capture was lost without a release, so there is no release position. The drag ends
			// at the last point recorded by OnPointerMoved.
			if (this.splitDragProcessor != null)
			{
				this.splitDragProcessor.EndDrag(this.lastDragPoint);
				this.splitDragProcessor = null;
			}

			base.OnPointerCaptureLost(e);
		}

		/// <summary>
		/// Called when the <see cref="InputElement.PointerMoved"/> routed event is raised on this element.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnPointerMoved(PointerEventArgs e)
		{
			if (this.splitDragProcessor != null)
			{
				// Points are taken relative to the processor's panel, so begin, progress and end
				// all share one coordinate space.
				this.lastDragPoint = e.GetPosition(this.splitDragProcessor.GetHostControl());
				this.splitDragProcessor.UpdateDragPosition(this.lastDragPoint);
			}

			base.OnPointerMoved(e);
		}

		/// <summary>
		/// Called when the <see cref="InputElement.PointerPressed"/> routed event is raised on this element.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnPointerPressed(PointerPressedEventArgs e)
		{
			// Presses that are already handled, or that arrive while a drag is running, start
			// nothing. If no drag processor is created, the press is not marked handled and the
			// pointer is not captured.
			if (!e.Handled && this.splitDragProcessor == null)
			{
				var splitDragProcessor = CreateSplitDragProcessor();
				if (splitDragProcessor != null)
				{
					// Prevent other HitTest interactions
					e.Handled = true;

					// The pointer is captured so that moves and the release still reach the
					// splitter once the pointer leaves its bounds.
					this.executeButtonPointerCaptor = e.Pointer;
					this.executeButtonPointerCaptor.Capture(this);

					this.splitDragProcessor = splitDragProcessor;
					this.splitDragProcessor.BeginDrag(e.GetPosition(this.splitDragProcessor.GetHostControl()));
				}
			}

			base.OnPointerPressed(e);
		}

		/// <summary>
		/// Called when the <see cref="InputElement.PointerReleased"/> routed event is raised on this element.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnPointerReleased(PointerReleasedEventArgs e)
		{
			if (this.splitDragProcessor != null)
			{
				// Prevent other HitTest interactions
				e.Handled = true;

				// The drag processor is cleared before capture is released. The capture-lost
				// handler that runs when capture is released then finds no drag, so EndDrag is not
				// called a second time.
				this.splitDragProcessor.EndDrag(e.GetPosition(this.splitDragProcessor.GetHostControl()));
				this.splitDragProcessor = null;

				this.executeButtonPointerCaptor?.Capture(null);
				this.executeButtonPointerCaptor = null;
			}

			base.OnPointerReleased(e);
		}
		#endregion
	}
}
