using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a content host that scrolls content longer than its viewport, with scroll buttons at its ends while the
/// content overflows.
/// </summary>
/// <remarks>
/// A panel that arranges its children beyond its own bounds reports the full length of its content through
/// <see cref="ChildExtent"/>; other content is measured at its natural length.
/// </remarks>
[TemplatePart(ContentPresenterPartName, typeof(ContentPresenter))]
[TemplatePart(ScrollBackButtonPartName, typeof(RepeatButton))]
[TemplatePart(ScrollForwardButtonPartName, typeof(RepeatButton))]
[PseudoClasses(":overflowed", ":vertical")]
public class ScrollableOverflowPresenter : ContentControl, IOrientedElement {

	private const string ContentPresenterPartName = "PART_ContentPresenter";
	private const string ScrollBackButtonPartName = "PART_ScrollBackButton";
	private const string ScrollForwardButtonPartName = "PART_ScrollForwardButton";

	/// <summary>
	/// Identifies the <see cref="IsOverflowed"/> property.
	/// </summary>
	public static readonly DirectProperty<ScrollableOverflowPresenter, bool> IsOverflowedProperty = AvaloniaProperty.RegisterDirect<ScrollableOverflowPresenter, bool>(
		nameof(IsOverflowed), x => x.IsOverflowed);

	/// <summary>
	/// Identifies the <see cref="Orientation"/> property.
	/// </summary>
	public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<ScrollableOverflowPresenter, Orientation>(
		nameof(Orientation), Orientation.Horizontal);

	/// <summary>
	/// Identifies the <see cref="ScrollOffset"/> property.
	/// </summary>
	public static readonly StyledProperty<double> ScrollOffsetProperty = AvaloniaProperty.Register<ScrollableOverflowPresenter, double>(
		nameof(ScrollOffset), coerce: (o, v) => Math.Clamp(double.IsNaN(v) ? 0 : v, 0, ((ScrollableOverflowPresenter)o).MaxScrollOffset));

	private double childExtent;
	private ContentPresenter? contentPresenter;
	private bool isChildExtentReported;
	private bool isOverflowed;
	private RepeatButton? scrollBackButton;
	private RepeatButton? scrollForwardButton;
	private double viewportExtent;

	static ScrollableOverflowPresenter() {
		ClipToBoundsProperty.OverrideDefaultValue<ScrollableOverflowPresenter>(true);
		AffectsMeasure<ScrollableOverflowPresenter>(OrientationProperty);
		RequestBringIntoViewEvent.AddClassHandler<ScrollableOverflowPresenter>((x, e) => x.OnRequestBringIntoView(e));
	}

	/// <summary>
	/// Occurs when <see cref="ScrollOffset"/> changes.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? ScrollOffsetChanged;

	/// <summary>
	/// Gets or sets the full length of the content along the orientation.
	/// </summary>
	/// <value>The length of the content, which can exceed the viewport.</value>
	/// <remarks>Panels that arrange their children beyond their own bounds set this on every layout pass.</remarks>
	public double ChildExtent {
		get => this.childExtent;
		set {
			var isFirstReport = !this.isChildExtentReported;
			this.isChildExtentReported = true;
			if (this.childExtent.Equals(value) && !isFirstReport)
				return;

			this.childExtent = value;
			if (isFirstReport)
				this.InvalidateMeasure();
			this.UpdateScrollState();
		}
	}

	/// <summary>
	/// Gets whether the content is longer than the viewport.
	/// </summary>
	public bool IsOverflowed {
		get => this.isOverflowed;
		private set {
			if (this.SetAndRaise(IsOverflowedProperty, ref this.isOverflowed, value))
				this.PseudoClasses.Set(":overflowed", value);
		}
	}

	private double MaxScrollOffset => Math.Max(0, this.childExtent - this.viewportExtent);

	/// <summary>
	/// Gets or sets the orientation along which the content scrolls.
	/// </summary>
	/// <value>An <see cref="global::Avalonia.Layout.Orientation"/>. The default is <see cref="Orientation.Horizontal"/>.</value>
	public Orientation Orientation {
		get => this.GetValue(OrientationProperty);
		set => this.SetValue(OrientationProperty, value);
	}

	/// <summary>
	/// Gets or sets the distance that the content is scrolled from its start.
	/// </summary>
	public double ScrollOffset {
		get => this.GetValue(ScrollOffsetProperty);
		set => this.SetValue(ScrollOffsetProperty, value);
	}

	/// <summary>
	/// Gets whether the specified visual shows within the viewport of every <see cref="ScrollableOverflowPresenter"/> that contains it.
	/// </summary>
	/// <param name="descendant">The visual to examine.</param>
	/// <returns><c>true</c> if the visual is not scrolled out of view; otherwise <c>false</c>.</returns>
	public static bool IsDescendantVisibleWithin(Visual descendant) {
		var presenter = descendant.FindAncestorOfType<ScrollableOverflowPresenter>();
		if (presenter is null)
			return true;
		if (descendant.TransformToVisual(presenter) is not { } transform)
			return false;

		var bounds = new Rect(descendant.Bounds.Size).TransformToAABB(transform);
		return new Rect(presenter.Bounds.Size).Intersects(bounds) && IsDescendantVisibleWithin(presenter);
	}

	/// <inheritdoc/>
	protected override Size ArrangeOverride(Size finalSize) {
		var result = base.ArrangeOverride(finalSize);
		this.viewportExtent = this.GetSizeExtent(finalSize);

		if (this.contentPresenter is { } presenter) {
			if (!this.isChildExtentReported) {
				// Content that does not report its extent is arranged at its natural length
				this.childExtent = this.GetSizeExtent(presenter.DesiredSize);
				presenter.Arrange(new Rect(this.CreateSize(Math.Max(this.viewportExtent, this.childExtent), this.GetSizeAscent(finalSize))));
			}
		}
		this.UpdateScrollState();
		return result;
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size availableSize) {
		if (this.isChildExtentReported)
			return base.MeasureOverride(availableSize);

		// Content that does not report its extent is measured at its natural length, of which the viewport shows a part
		var size = base.MeasureOverride(this.CreateSize(double.PositiveInfinity, this.GetSizeAscent(availableSize)));
		return this.CreateSize(Math.Min(this.GetSizeExtent(size), this.GetSizeExtent(availableSize)), this.GetSizeAscent(size));
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		if (this.scrollBackButton is not null)
			this.scrollBackButton.Click -= this.OnScrollBackButtonClick;
		if (this.scrollForwardButton is not null)
			this.scrollForwardButton.Click -= this.OnScrollForwardButtonClick;

		this.contentPresenter = e.NameScope.Find<ContentPresenter>(ContentPresenterPartName);
		this.scrollBackButton = e.NameScope.Find<RepeatButton>(ScrollBackButtonPartName);
		this.scrollForwardButton = e.NameScope.Find<RepeatButton>(ScrollForwardButtonPartName);

		if (this.scrollBackButton is not null)
			this.scrollBackButton.Click += this.OnScrollBackButtonClick;
		if (this.scrollForwardButton is not null)
			this.scrollForwardButton.Click += this.OnScrollForwardButtonClick;

		this.UpdateScrollState();
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
		base.OnPropertyChanged(change);

		if (change.Property == ScrollOffsetProperty) {
			this.UpdateScrollState();
			this.ScrollOffsetChanged?.Invoke(this, new RoutedEventArgs());
		}
		else if (change.Property == OrientationProperty)
			this.PseudoClasses.Set(":vertical", this.Orientation == Orientation.Vertical);
	}

	private void OnRequestBringIntoView(RequestBringIntoViewEventArgs e) {
		if ((e.TargetObject is not Visual target) || (this.contentPresenter is not { } presenter) || (target == this) || !this.IsOverflowed)
			return;
		if (target.TransformToVisual(presenter) is not { } transform)
			return;

		// The rectangle is taken in the unscrolled content's coordinates
		var rect = e.TargetRect.TransformToAABB(transform);
		var start = this.GetOrientedValue(rect.X, rect.Y);
		var end = start + this.GetSizeExtent(rect);
		var offset = this.ScrollOffset;
		if (start < offset)
			this.ScrollOffset = start;
		else if (end > offset + this.viewportExtent)
			this.ScrollOffset = Math.Min(start, end - this.viewportExtent);
		e.Handled = true;
	}

	private void OnScrollBackButtonClick(object? sender, RoutedEventArgs e) => this.ScrollBy(-1);

	private void OnScrollForwardButtonClick(object? sender, RoutedEventArgs e) => this.ScrollBy(1);

	/// <summary>
	/// Scrolls the content by a number of steps of a quarter of the viewport.
	/// </summary>
	/// <param name="steps">The number of steps; negative values scroll back.</param>
	private void ScrollBy(double steps) => this.ScrollOffset += steps * Math.Max(16, this.viewportExtent / 4);

	private void UpdateScrollState() {
		this.IsOverflowed = this.childExtent > this.viewportExtent + 0.5;
		this.CoerceValue(ScrollOffsetProperty);

		var offset = this.ScrollOffset;
		if (this.contentPresenter is { } presenter) {
			var transform = presenter.RenderTransform as TranslateTransform ?? new TranslateTransform();
			transform.X = this.GetOrientedValue(-offset, 0);
			transform.Y = this.GetOrientedValue(0, -offset);
			presenter.RenderTransform = transform;
		}
		if (this.scrollBackButton is not null)
			this.scrollBackButton.IsVisible = this.IsOverflowed && (offset > 0.5);
		if (this.scrollForwardButton is not null)
			this.scrollForwardButton.IsVisible = this.IsOverflowed && (offset < this.MaxScrollOffset - 0.5);
	}

}
