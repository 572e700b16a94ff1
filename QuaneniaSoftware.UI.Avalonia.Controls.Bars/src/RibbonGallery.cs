using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a Ribbon gallery control.
/// </summary>
[PseudoClasses(":layout-mode-classic", ":layout-mode-simplified")]
[TemplatePart(Name = "PART_CollapsedButton", Type = typeof(BarPopupButton))]
[TemplatePart(Name = "PART_ExpandedElement", Type = typeof(Control))]
[TemplatePart(Name = "PART_MoreButton", Type = typeof(RibbonGalleryMoreButton))]
public class RibbonGallery : BarMenuGalleryHostBase, IOrientedElement, IVariantSizeItem
{
	/// <summary>Identifies the <see cref="CanAutoScrollToSelectedItem"/> dependency property.</summary>
	public static readonly StyledProperty<bool> CanAutoScrollToSelectedItemProperty =
		AvaloniaProperty.Register<RibbonGallery, bool>(
			name: nameof(CanAutoScrollToSelectedItem),
			defaultValue: false);

	/// <summary>Identifies the <see cref="CollapsedButtonToolTip"/> dependency property.</summary>
	public static readonly StyledProperty<object?> CollapsedButtonToolTipProperty =
		AvaloniaProperty.Register<RibbonGallery, object?>(
			name: nameof(CollapsedButtonToolTip),
			defaultValue: null);

	/// <summary>Identifies the <see cref="IsScrolling"/> dependency property.</summary>
	public static readonly StyledProperty<bool> IsScrollingProperty =
		AvaloniaProperty.Register<RibbonGallery, bool>(
			name: nameof(IsScrolling),
			defaultValue: false);

	/// <summary>Identifies the <see cref="KeyTipText"/> dependency property.</summary>
	public static readonly StyledProperty<string> KeyTipTextProperty =
		AvaloniaProperty.Register<RibbonGallery, string>(
			name: nameof(KeyTipText),
			defaultValue: string.Empty,
			coerce: (obj, s) => KeyTipService.TryCoerceKeyTipTextPropertyValue(obj, s, false, out var result) ? result : s,
			validate: KeyTipService.ValidateKeyTipTextPropertyValue);

	/// <summary>Identifies the <see cref="LayoutMode"/> dependency property.</summary>
	public static readonly StyledProperty<RibbonLayoutMode> LayoutModeProperty =
		Ribbon.LayoutModeProperty.AddOwner<RibbonGallery>();

	/// <summary>Identifies the <see cref="MaxColumnCount"/> dependency property.</summary>
	public static readonly StyledProperty<int> MaxColumnCountProperty =
		AvaloniaProperty.Register<RibbonGallery, int>(
			name: nameof(MaxColumnCount),
			defaultValue: 15,
			validate: v => v.IsPositive());

	/// <summary>Identifies the <see cref="MaxItemsPresenterHeight"/> dependency property.</summary>
	public static readonly StyledProperty<double> MaxItemsPresenterHeightProperty =
		AvaloniaProperty.Register<RibbonGallery, double>(
			name: nameof(MaxItemsPresenterHeight),
			defaultValue: double.PositiveInfinity);

	/// <summary>Identifies the <see cref="MinLargeColumnCount"/> dependency property.</summary>
	public static readonly StyledProperty<int> MinLargeColumnCountProperty =
		AvaloniaProperty.Register<RibbonGallery, int>(
			name: nameof(MinLargeColumnCount),
			defaultValue: 5,
			validate: v => v.IsPositive());

	/// <summary>Identifies the <see cref="MinMediumColumnCount"/> dependency property.</summary>
	public static readonly StyledProperty<int> MinMediumColumnCountProperty =
		AvaloniaProperty.Register<RibbonGallery, int>(
			name: nameof(MinMediumColumnCount),
			defaultValue: 3,
			validate: v => v.IsPositive());

	/// <summary>Identifies the <see cref="ToolBarItemCollapseBehavior"/> dependency property.</summary>
	public static readonly StyledProperty<ItemCollapseBehavior> ToolBarItemCollapseBehaviorProperty =
		BarControlService.ToolBarItemCollapseBehaviorProperty.AddOwner<RibbonGallery>();

	/// <summary>Identifies the <see cref="ToolBarItemVariantBehavior"/> dependency property.</summary>
	public static readonly StyledProperty<ItemVariantBehavior> ToolBarItemVariantBehaviorProperty =
		BarControlService.ToolBarItemVariantBehaviorProperty.AddOwner<RibbonGallery>();

	/// <summary>Identifies the <see cref="VariantSize"/> dependency property.</summary>
	public static readonly StyledProperty<VariantSize> VariantSizeProperty =
		BarControlService.VariantSizeProperty.AddOwner<RibbonGallery>(new StyledPropertyMetadata<VariantSize>(
			defaultValue: QuaneniaSoftware.UI.Avalonia.Controls.Bars.VariantSize.Large));

	private DispatcherTimer? sequentialMouseEventTimer;
	private RibbonGalleryCollapsedButton? collapsedButton;
	private int currentStepIndex;
	private bool invalidateMeasureQueued;
	private RibbonGalleryMoreButton? moreButton;
	private DelegateCommand<object?>? scrollDownCommand, scrollUpCommand;
	private Control? expandedElement;

	/// <summary>
	/// Initializes static members of the <see cref="RibbonGallery"/> class.
	/// </summary>
	[SuppressMessage("Microsoft.Reliability", "CA2961:MethodsShouldNotContainTooManyStatements", Justification = "Maintainability is acceptable.")]
	static RibbonGallery()
	{
		// Visibility is coerced to false whenever VariantSize is Unsupported, regardless of the
		// value that was set.
		IsVisibleProperty.OverrideMetadata<RibbonGallery>(new StyledPropertyMetadata<bool>(
			coerce: (owner, newValue) =>
			{
				var ribbonGallery = (RibbonGallery)owner;
				var isSupported = ribbonGallery.VariantSize != VariantSize.Unsupported;
				return newValue && isSupported;
			}));

		// PROPERTIES /////////////////////////////////////////////////////////////
		LabelProperty.Changed.AddClassHandler<RibbonGallery>((x, e) => x.OnLabelPropertyValueChanged(e));
		LayoutModeProperty.Changed.AddClassHandler<RibbonGallery>((s, e) => s.UpdatePseudoClasses());
		MaxColumnCountProperty.Changed.AddClassHandler<RibbonGallery>((s, e) => s.InvalidateMeasureInternal());
		MinLargeColumnCountProperty.Changed.AddClassHandler<RibbonGallery>((s, e) => s.InvalidateMeasureInternal());
		MinMediumColumnCountProperty.Changed.AddClassHandler<RibbonGallery>((s, e) => s.InvalidateMeasureInternal());
		VariantSizeProperty.Changed.AddClassHandler<RibbonGallery>((s, e) => s.OnVariantSizePropertyChanged(e));
		BarControlService.IsInRibbonQuickAccessToolBarProperty.Changed.AddClassHandler<RibbonGallery>((x, e) => x.UpdateVariant());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonGallery"/> class.
	/// </summary>
	public RibbonGallery()
	{
		// A change in item count changes the step counts, so the enclosing tab is asked to
		// recompute variants.
		Items.CollectionChanged += Items_CollectionChanged;
		Loaded += this.OnControlLoaded;
		this.SelectionChanged += this.OnControlSelectionChanged;
		this.AddHandler(RequestBringIntoViewEvent, this.OnRequestBringIntoView);

		this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Gets the orientation of the element.
	/// </summary>
	/// <value>
	/// <c>Orientation.Horizontal</c> is this element can be measured/arranged horizontally, <c>Orientation.Vertical</c> if
	/// this element can be measured/arranged vertically.
	/// </value>
	Orientation IOrientedElement.Orientation => Orientation.Vertical;

	/// <summary>
	/// Returns the count of variant step sizes for the specified <see cref="VariantSize"/>.
	/// </summary>
	/// <param name="variantSize">The <see cref="VariantSize"/> to check.</param>
	/// <returns>The count of variant step sizes for the specified <see cref="VariantSize"/>.</returns>
	int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize)
	{
		return this.GetVariantStepCount(variantSize);
	}

	/// <summary>
	/// Gets a value indicating whether the specified <see cref="VariantSize"/> is supported by this element given its
	/// parent item container.
	/// </summary>
	/// <param name="container">The item container.</param>
	/// <param name="variantSize">The <see cref="VariantSize"/> to check.</param>
	/// <returns>
	/// A value indicating whether the specified <see cref="VariantSize"/> is supported by this element.
	/// </returns>
	bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize)
	{
		// Simplified
		if (this.LayoutMode == RibbonLayoutMode.Simplified)
			return BarControlService.IsToolBarVariantSizeSupportedByBehavior(this.ToolBarItemCollapseBehavior, this.ToolBarItemVariantBehavior, variantSize);

		// Regular
		return variantSize > VariantSize.Unsupported;
	}

	/// <summary>
	/// Calls the item container to measure itself using the specified size and returns the desired size as determined
	/// by the item's measurement.
	/// </summary>
	/// <param name="container">The container.</param>
	/// <param name="availableSize">The available size that container can give to the child.</param>
	/// <returns>The desired size of the element in layout.</returns>
	Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize)
	{
		if (container == null)
			throw new ArgumentNullException(nameof(container));

		// Measure the proper size
		this.Measure(((IOrientedElement)container).CreateSize(double.PositiveInfinity, ((IOrientedElement)container).GetSizeAscent(availableSize)));

		// Return the desired size
		return this.DesiredSize;
	}

	/// <summary>
	/// Gets or sets the current variant step index.
	/// </summary>
	int IVariantSizeItem.VariantStepIndex
	{
		get => this.CurrentStepIndex;
		set => this.CurrentStepIndex = value;
	}

	private void OnAutoScrollTimerTick(object? sender, EventArgs e)
	{
		this.sequentialMouseEventTimer?.Stop();
		this.ScrollToSelectedItem(false);
	}

	private void EnsureAutoScrollTimer()
	{
		if (this.sequentialMouseEventTimer is null)
		{
			// Loaded priority with a 500 ms interval delays the scroll until layout and selection
			// have settled. The tick handler stops the timer, so each Start yields a single
			// scroll. Calling Start again while it is running reschedules it.
			this.sequentialMouseEventTimer = new DispatcherTimer(DispatcherPriority.Loaded);
			this.sequentialMouseEventTimer.Interval = TimeSpan.FromMilliseconds(500);

			this.sequentialMouseEventTimer.Tick += this.OnAutoScrollTimerTick;
		}
	}

	private void RequestAutoScroll(bool invokeOnLoaded = false)
	{
		// Auto-scroll does nothing unless it is enabled and the control is loaded.
		if (!this.CanAutoScrollToSelectedItem || !this.IsLoaded)
			return;

		if (invokeOnLoaded)
		{
			this.EnsureAutoScrollTimer();
			this.sequentialMouseEventTimer!.Start();
		}
		else
			this.ScrollToSelectedItem(false);
	}

	/// <summary>
	/// Gets the collapsed button.
	/// </summary>
	internal RibbonGalleryCollapsedButton? CollapsedButton
	{
		get => this.collapsedButton;
		private set
		{
			// Handlers and bindings are moved from the old button to the new one, so a re-applied
			// template never leaves duplicate subscriptions.
			if (!ReferenceEquals(this.collapsedButton, value))
			{
				if (this.collapsedButton is not null)
				{
					this.collapsedButton.Opening -= this.OnCollapsedButtonOpening;
					BarsHelper.ClearCommonParentElementPropertyBindings(this.collapsedButton,
						BarControlService.IsInRibbonQuickAccessToolBarProperty,
						Ribbon.LayoutModeProperty,
						ThemeProperties.IsOverflowedProperty);
				}

				this.collapsedButton = value;

				if (this.collapsedButton is not null)
				{
					this.collapsedButton.Opening += this.OnCollapsedButtonOpening;
					BarsHelper.BindToCommonPropertiesFromParentElement(this.collapsedButton, this,
						BarControlService.IsInRibbonQuickAccessToolBarProperty,
						Ribbon.LayoutModeProperty,
						ThemeProperties.IsOverflowedProperty);
				}
			}
		}
	}

	/// <summary>
	/// Gets the current step index.
	/// </summary>
	internal int CurrentStepIndex
	{
		get => this.currentStepIndex;
		set
		{
			// The measure pass is invalidated only on a real change, which avoids redundant layout
			// passes.
			if (this.currentStepIndex != value)
			{
				this.currentStepIndex = value;

				this.InvalidateMeasureInternal();
			}
		}
	}

	private bool EnsureVisible(BarGalleryItem item)
	{
		var itemsHostPanel = this.ItemsHostPanel;
		// A gallery that is not loaded or has zero extent has no meaningful row layout, so no
		// scroll is attempted.
		if ((item is not null) && this.IsLoaded && (OrientedElementExtensions.GetSizeExtent(this, this.Bounds) > 0) && (itemsHostPanel is not null))
		{
			var itemIndex = itemsHostPanel.Children.IndexOf(item);
			if (itemIndex == -1)
				return false;

			// The item's row is its child index divided by the arranged column count. For example,
			// index 17 with 5 columns is row 3. The visible rows run from FirstRowIndex through
			// FirstRowIndex + ArrangedRowCount - 1.
			var columnIndex = itemIndex / itemsHostPanel.ArrangedColumnCount;
			var firstColumnIndex = itemsHostPanel.FirstRowIndex;
			var lastColumnIndex = firstColumnIndex + itemsHostPanel.ArrangedRowCount - 1;

			// If the row is already visible, no scroll happens and false is returned, so the
			// bring-into-view request stays unhandled.
			if ((columnIndex >= firstColumnIndex) && (columnIndex <= lastColumnIndex))
				return false;
			try
			{
				this.IsScrolling = true;

				// This scrolls by the exact number of rows needed to put the item's row at the
				// nearest visible edge. The value is negative (scroll up) when the row is above
				// the visible range. For example, row 3 with visible rows 0..1 gives +2.
				var delta = (columnIndex < firstColumnIndex) ? (columnIndex - firstColumnIndex) : (columnIndex - lastColumnIndex);

				itemsHostPanel?.Scroll(delta);

				// Layout is run synchronously so that the new rows are arranged while IsScrolling
				// is still true.
				this.UpdateLayout();

				return true;
			}
			finally
			{
				// Clearing this in finally means IsScrolling is true only for the duration of the
				// scroll and its layout pass, even if either one throws.
				this.IsScrolling = false;
			}
		}

		return false;
	}

	/// <summary>
	/// Gets the expanded content display element.
	/// </summary>
	internal Control? ExpandedElement
	{
		get => this.expandedElement;
		private set => this.expandedElement = value;
	}

	/// <summary>
	/// Gets the column count of the current <see cref="VariantSize"/>.
	/// </summary>
	internal int GetCurrentColumnCount()
	{
		// The step index is added to the minimum column count for the size, so a higher index
		// means more columns. Large starts from the larger of the two minimums, so it never shows
		// fewer columns than Medium's minimum. With the defaults, Large at step 5 gives 5 + 5 = 10
		// columns and Medium at step 2 gives 3 + 2 = 5. Small and Unsupported always use 1 column.
		return this.VariantSize switch
		{
			VariantSize.Medium => Math.Max(1, this.MinMediumColumnCount + this.GetCurrentStepIndexResolved()),
			VariantSize.Large => Math.Max(1, Math.Max(this.MinLargeColumnCount, this.MinMediumColumnCount) + this.GetCurrentStepIndexResolved()),
			_ => 1,
		};
	}

	/// <summary>
	/// Gets the current step index, ensured to be within the current step count.
	/// </summary>
	internal int GetCurrentStepIndexResolved()
	{
		var count = this.GetVariantStepCount(this.VariantSize);
		// The stored index can outlive a change in item count or size, so it is clamped to
		// 0..count-1. When there is a single step, the result is always 0.
		return Math.Max(0, Math.Min(this.CurrentStepIndex, count - 1));
	}

	/// <summary>
	/// Gets the count of steps available for the specified <see cref="VariantSize"/>.
	/// </summary>
	/// <param name="variantSize">The <see cref="VariantSize"/> to check.</param>
	internal int GetVariantStepCount(VariantSize variantSize)
	{
		// The result is always at least 1, since the added steps are clamped at zero. Large steps
		// run from MinLargeColumnCount up to the item count capped by MaxColumnCount. Medium steps
		// run from MinMediumColumnCount up to the smaller of that cap and MinLargeColumnCount.
		// With 10 items and the defaults (max 15, large 5, medium 3), Large has 1 + (10 - 5) = 6
		// steps and Medium has 1 + (5 - 3) = 3 steps.
		var additionalSteps = variantSize switch
		{
			VariantSize.Medium => Math.Max(0, Math.Min(Math.Min(this.Items.Count, this.MaxColumnCount), this.MinLargeColumnCount) - this.MinMediumColumnCount),
			VariantSize.Large => Math.Max(0, Math.Min(this.Items.Count, this.MaxColumnCount) - this.MinLargeColumnCount),
			// VariantSize.Small/Unsupported
			_ => 0,
		};
		return 1 + additionalSteps; // Add one for minimum/maximum column count
	}

	/// <summary>
	/// Gets a value indicating whether the element is busy scrolling its items.
	/// </summary>
	public bool IsScrolling
	{
		get => this.GetValue(IsScrollingProperty);
		private set => this.SetValue(IsScrollingProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the popup button's drop-down is open.
	/// </summary>
	internal bool IsPopupOpen
	{
		// The getter reports the more button's state whenever that button exists. The setter,
		// however, acts on whichever button is visible, preferring the collapsed button.
		get
		{
			var moreButton = this.moreButton;
			if (moreButton is not null)
				return moreButton.IsOpen;

			var collapsedButton = this.collapsedButton;
			if (collapsedButton?.IsOpen == true)
				return true;

			return false;
		}
		set
		{
			var collapsedButton = this.collapsedButton;
			if (collapsedButton?.IsVisible == true)
			{
				if (value)
					collapsedButton.Open();
				else
					collapsedButton.Close();

				return;
			}

			var moreButton = this.moreButton;
			if (moreButton?.IsVisible == true)
			{
				if (value)
					moreButton.Open();
				else
					moreButton.Close();
			}
		}
	}

	/// <summary>
	/// Gets the panel which items are arranged with.
	/// </summary>
	internal RibbonGalleryPanel? ItemsHostPanel => this.ItemsPanelRoot as RibbonGalleryPanel;

	/// <summary>
	/// Gets the more button for the gallery.
	/// </summary>
	internal RibbonGalleryMoreButton? MoreButton
	{
		get => this.moreButton;
		private set
		{
			if (ReferenceEquals(this.moreButton, value))
				return;

			if (this.moreButton is not null)
			{
				BarsHelper.ClearCommonParentElementPropertyBindings(this.moreButton);
				this.moreButton.Opening -= this.OnMoreButtonOpening;
			}

			this.moreButton = value;

			if (this.moreButton is not null)
			{
				BarsHelper.BindToCommonPropertiesFromParentElement(this.moreButton, this);
				this.moreButton.Opening += this.OnMoreButtonOpening;
			}
		}
	}

	private bool CanScrollDown()
	{
		var itemsHostPanel = this.ItemsHostPanel;
		if (itemsHostPanel is not null)
			return itemsHostPanel.FirstRowIndex < itemsHostPanel.MaxFirstRowIndex;

		return false;
	}

	private bool CanScrollUp()
	{
		var itemsHostPanel = this.ItemsHostPanel;
		if (itemsHostPanel is not null)
			return itemsHostPanel.FirstRowIndex > 0;

		return false;
	}

	private void AttachMenuItemsToCollapsedButton()
	{
		// The shared MenuItemsSource is given only to the button that is opening and removed from
		// the other, so the same items are never presented by both popups at once.
		if (this.moreButton is not null)
			this.moreButton.ItemsSource = null;

		if (this.collapsedButton is not null)
			this.collapsedButton.ItemsSource = this.MenuItemsSource;
	}

	private void AttachMenuItemsToMoreButton()
	{
		if (this.collapsedButton is not null)
			this.collapsedButton.ItemsSource = null;

		if (this.moreButton is not null)
			this.moreButton.ItemsSource = this.MenuItemsSource;
	}

	private void InvalidateMeasureInternal()
	{
		// This flag defers the auto-scroll until the next arrange pass, when the new column count
		// has been applied.
		this.invalidateMeasureQueued = true;
		this.ItemsHostPanel.InvalidateMeasureForVisualAncestorPath<RibbonGroup>(true);
	}

	protected override Size ArrangeOverride(Size arrangeBounds)
	{
		var result = base.ArrangeOverride(arrangeBounds);
		// The scroll is requested through the timer so that it runs after layout settles. The flag
		// is then cleared, so each invalidation triggers at most one scroll.
		if (this.invalidateMeasureQueued)
		{
			this.RequestAutoScroll(true);
			this.invalidateMeasureQueued = false;
		}
		return result;
	}

	/// <summary>
	/// Gets or sets a value indicating whether the gallery logically scrolls to the selected item using the item's <see cref="BarGalleryItem.IsSelected"/> property. Default is <c>false</c>.
	/// </summary>
	public bool CanAutoScrollToSelectedItem
	{
		get => this.GetValue(CanAutoScrollToSelectedItemProperty);
		set => this.SetValue(CanAutoScrollToSelectedItemProperty, value);
	}

	/// <summary>
	/// Gets or sets the tool tip content to use for the collapsed button.
	/// </summary>
	public object? CollapsedButtonToolTip
	{
		get => this.GetValue(CollapsedButtonToolTipProperty);
		set => this.SetValue(CollapsedButtonToolTipProperty, value);
	}

	/// <summary>
	/// Gets or sets the key tip text for the element.
	/// </summary>
	public string KeyTipText
	{
		get => this.GetValue(KeyTipTextProperty);
		set => this.SetValue(KeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="RibbonLayoutMode"/> for the element.
	/// </summary>
	public RibbonLayoutMode LayoutMode
	{
		get => this.GetValue(LayoutModeProperty);
		set => this.SetValue(LayoutModeProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum column count for the gallery.
	/// </summary>
	public int MaxColumnCount
	{
		get => this.GetValue(MaxColumnCountProperty);
		set => this.SetValue(MaxColumnCountProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum height for the panel containing items.
	/// </summary>
	public double MaxItemsPresenterHeight
	{
		get => this.GetValue(MaxItemsPresenterHeightProperty);
		set => this.SetValue(MaxItemsPresenterHeightProperty, value);
	}

	/// <summary>
	/// Gets or sets the minimum required column count for large <see cref="VariantSize"/> elements when using <see cref="MaxColumnCount"/>.
	/// </summary>
	public int MinLargeColumnCount
	{
		get => this.GetValue(MinLargeColumnCountProperty);
		set => this.SetValue(MinLargeColumnCountProperty, value);
	}

	/// <summary>
	/// Gets or sets the minimum required column count for medium <see cref="VariantSize"/> elements when using <see cref="MaxColumnCount"/>.
	/// </summary>
	public int MinMediumColumnCount
	{
		get => this.GetValue(MinMediumColumnCountProperty);
		set => this.SetValue(MinMediumColumnCountProperty, value);
	}

	/// <summary>
	/// Called when the value of the <see cref="BarGalleryBase.ItemSpacing"/> property is changed on this element.
	/// </summary>
	/// <param name="e">
	/// Event data that contains information about which property changed, and its old and new values.
	/// </param>
	protected override void OnItemSpacingPropertyValueChanged(AvaloniaPropertyChangedEventArgs e)
	{
		this.InvalidateMeasureInternal();
	}

	/// <summary>
	/// Called when the value of the <see cref="BarGalleryBase.MinItemHeight"/> property is changed on this element.
	/// </summary>
	/// <param name="e">
	/// Event data that contains information about which property changed, and its old and new values.
	/// </param>
	protected override void OnMinItemHeightPropertyValueChanged(AvaloniaPropertyChangedEventArgs e)
	{
		this.InvalidateMeasureInternal();
	}

	/// <summary>
	/// Called when the value of the <see cref="BarGalleryBase.MinItemWidth"/> property is changed on this element.
	/// </summary>
	/// <param name="e">
	/// Event data that contains information about which property changed, and its old and new values.
	/// </param>
	protected override void OnMinItemWidthPropertyValueChanged(AvaloniaPropertyChangedEventArgs e)
	{
		this.InvalidateMeasureInternal();
	}

	internal void UpdateScrollCommands()
	{
		this.scrollDownCommand?.RaiseCanExecuteChanged();
		this.scrollUpCommand?.RaiseCanExecuteChanged();
	}

	public void ScrollDown()
	{
		try
		{
			this.IsScrolling = true;

			this.ItemsHostPanel?.Scroll(1);

			this.UpdateLayout();
		}
		finally
		{
			this.IsScrolling = false;
		}
	}

	/// <summary>
	/// The command is created on first access. UpdateScrollCommands refreshes its CanExecute state
	/// after scrolling.
	/// </summary>
	public ICommand ScrollDownCommand => this.scrollDownCommand ??= new DelegateCommand<object?>(arg => this.ScrollDown(), arg => this.CanScrollDown());

	public void ScrollUp()
	{
		try
		{
			this.IsScrolling = true;

			this.ItemsHostPanel?.Scroll(-1);

			this.UpdateLayout();
		}
		finally
		{
			this.IsScrolling = false;
		}
	}

	public ICommand ScrollUpCommand => this.scrollUpCommand ??= new DelegateCommand<object?>(arg => this.ScrollUp(), arg => this.CanScrollUp());

	/// <summary>
	/// Gets or sets the value that indicates how the element should behave as a Ribbon item.
	/// </summary>
	public ItemCollapseBehavior ToolBarItemCollapseBehavior
	{
		get => this.GetValue(ToolBarItemCollapseBehaviorProperty);
		set => this.SetValue(ToolBarItemCollapseBehaviorProperty, value);
	}

	/// <summary>
	/// Gets or sets the value that indicates how the element should behave in Ribbon collapse operations.
	/// </summary>
	public ItemVariantBehavior ToolBarItemVariantBehavior
	{
		get => this.GetValue(ToolBarItemVariantBehaviorProperty);
		set => this.SetValue(ToolBarItemVariantBehaviorProperty, value);
	}

	/// <summary>
	/// Gets or sets the size to use when rendering.
	/// </summary>
	public QuaneniaSoftware.UI.Avalonia.Controls.Bars.VariantSize VariantSize
	{
		get => this.GetValue(VariantSizeProperty);
		set => this.SetValue(VariantSizeProperty, value);
	}

	private void OnCollapsedButtonOpening(object? sender, CancelRoutedEventArgs e)
	{
		this.AttachMenuItemsToCollapsedButton();
	}

	private void Items_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		var ribbonTabItem = this.FindAncestorOfType<RibbonTabItem>();
		ribbonTabItem?.InvalidateVariantsIfLoaded();
	}

	private void OnControlLoaded(object? sender, RoutedEventArgs e)
	{
		this.RequestAutoScroll(false);
	}

	private void OnControlSelectionChanged(object? sender, SelectionChangedEventArgs e)
	{
		// Selection events raised by nested sources are ignored, so only this gallery's own
		// selection triggers a scroll.
		if (e.Source == this)
			this.RequestAutoScroll(true);
	}

	private void OnLabelPropertyValueChanged(AvaloniaPropertyChangedEventArgs e)
	{
		BarControlService.OnLabelPropertyValueChanged(this, e);
		// The key tip text may be derived from the label, so it is re-coerced whenever the label
		// changes.
		this.CoerceValue(KeyTipTextProperty);
	}

	private void OnMoreButtonOpening(object? sender, CancelRoutedEventArgs e)
	{
		// Layout is updated before the popup gets its items, so it opens against the current
		// arrangement.
		this.UpdateLayout();
		this.AttachMenuItemsToMoreButton();
	}

	private void OnRequestBringIntoView(object? sender, RequestBringIntoViewEventArgs e)
	{
		if (e.Source is BarGalleryItem barGalleryItem)
		{
			// Only items inside this gallery are handled. The event is marked handled only when a
			// scroll actually occurred, so ancestors can still respond otherwise.
			if (this.IsVisualAncestorOf(barGalleryItem))
				e.Handled = this.EnsureVisible(barGalleryItem);
		}
	}

	/// <summary>
	/// Called when the <see cref="VariantSize"/> property is changed on this element.
	/// </summary>
	/// <param name="e">
	/// Event data that contains information about which property changed, and its old and new values.
	/// </param>
	private void OnVariantSizePropertyChanged(AvaloniaPropertyChangedEventArgs e)
	{
		var (oldSize, newSize) = e.GetOldAndNewValue<VariantSize>();

		// When shrinking to a smaller or equal size, this starts at that size's widest step (the
		// last index). When growing, it starts at the narrowest step, so the column count changes
		// gradually across size transitions. Math.Max keeps the index at 0 or above.
		if (newSize <= oldSize)
			this.CurrentStepIndex = Math.Max(0, this.GetVariantStepCount(newSize) - 1);
		else
			this.CurrentStepIndex = 0;

		this.UpdateVariant();
	}

	private void UpdatePseudoClasses()
	{
		var layoutMode = this.LayoutMode;
		this.PseudoClasses.SetWorkaround(":layout-mode-classic", layoutMode == RibbonLayoutMode.Classic);
		this.PseudoClasses.SetWorkaround(":layout-mode-simplified", layoutMode == RibbonLayoutMode.Simplified);
	}

	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonGalleryAutomationPeer(this);

	[SuppressMessage("Maintainability", "CA1502: Too complex", Justification = "Length is acceptable.")]
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		// Get throws if a template part is missing, so the template must provide all three parts.
		this.CollapsedButton = e.NameScope.Get<RibbonGalleryCollapsedButton>("PART_CollapsedButton");
		this.ExpandedElement = e.NameScope.Get<Control>("PART_ExpandedElement");
		this.MoreButton = e.NameScope.Get<RibbonGalleryMoreButton>("PART_MoreButton");

		this.UpdateVariant();
	}

	/// <summary>
	/// Updates the collapsed button/more button state to the expected state.
	/// </summary>
	[SuppressMessage("Maintainability", "CA1502: Avoid excessive complexity", Justification = "Length is acceptable.")]
	[SuppressMessage("Reliability", "CA2000: Dispose objects before losing scope", Justification = "Length is acceptable.")]
	private void UpdateVariant()
	{
		// Update visibility
		var isCollapsedButtonVisible = this.VariantSize == QuaneniaSoftware.UI.Avalonia.Controls.Bars.VariantSize.Small;

		if (this.CollapsedButton is not null)
		{
			this.CollapsedButton.IsVisible = isCollapsedButtonVisible;

			// Update button size (don't use the current item size since that does not allow for reacting to mode changes)
			this.CollapsedButton.VariantSize = BarControlService.GetIsInRibbonQuickAccessToolBar(this) ? QuaneniaSoftware.UI.Avalonia.Controls.Bars.VariantSize.Small :
				((this.LayoutMode == RibbonLayoutMode.Simplified) ? QuaneniaSoftware.UI.Avalonia.Controls.Bars.VariantSize.Medium : QuaneniaSoftware.UI.Avalonia.Controls.Bars.VariantSize.Large);
		}

		// The expanded element and the collapsed button are always shown mutually exclusively.
		if (this.ExpandedElement is not null)
			this.ExpandedElement.IsVisible = !isCollapsedButtonVisible;
	}
}
