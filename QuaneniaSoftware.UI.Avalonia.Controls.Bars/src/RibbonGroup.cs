using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a labeled group of controls on a <see cref="RibbonTabItem"/>, which collapses to a button when its tab runs
/// out of room in the classic layout, and heads its controls in the simplified layout.
/// </summary>
[PseudoClasses(":collapsed")]
[TemplatePart("PART_ContentHost", typeof(Decorator))]
[TemplatePart("PART_PopupContentHost", typeof(Decorator))]
public class RibbonGroup : ItemsControl, ISubContainerVariantSizeItem {
	private Decorator? contentHost;
	private Dictionary<IVariantSizeItem, VariantSize>? ownItemSizes;
	private Decorator? popupContentHost;

	/// <summary>
	/// Identifies the <see cref="IsOverflowButtonVisible"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsOverflowButtonVisibleProperty = AvaloniaProperty.Register<RibbonGroup, bool>(nameof(IsOverflowButtonVisible));

	/// <summary>
	/// Identifies the <see cref="IsPopupOpen"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsPopupOpenProperty = AvaloniaProperty.Register<RibbonGroup, bool>(nameof(IsPopupOpen));

	/// <summary>
	/// Identifies the <see cref="Key"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyProperty = BarControlService.KeyProperty.AddOwner<RibbonGroup>();

	/// <summary>
	/// Identifies the <see cref="Label"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty.AddOwner<RibbonGroup>();

	/// <summary>
	/// Identifies the <see cref="LayoutMode"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<RibbonLayoutMode> LayoutModeProperty = Ribbon.LayoutModeProperty.AddOwner<RibbonGroup>();

	/// <summary>
	/// Identifies the <see cref="OverflowsToSelf"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> OverflowsToSelfProperty = AvaloniaProperty.Register<RibbonGroup, bool>(nameof(OverflowsToSelf));

	/// <summary>
	/// Identifies the <see cref="SeparatorBrush"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> SeparatorBrushProperty = AvaloniaProperty.Register<RibbonGroup, IBrush?>(nameof(SeparatorBrush));

	/// <summary>
	/// Identifies the <see cref="VariantSize"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<VariantSize> VariantSizeProperty = BarControlService.VariantSizeProperty
		.AddOwner<RibbonGroup>(new StyledPropertyMetadata<VariantSize>(VariantSize.Large));

	/// <summary>
	/// Initializes static members of the <see cref="RibbonGroup"/> class.
	/// </summary>
	static RibbonGroup() {
		// A collapsed group in the simplified layout has moved all of its controls to the overflow menu
		IsVisibleProperty.OverrideMetadata<RibbonGroup>(new StyledPropertyMetadata<bool>(true,
			coerce: (o, value) => value && !((o is RibbonGroup group) && (group.LayoutMode == RibbonLayoutMode.Simplified) && (group.VariantSize == VariantSize.Collapsed))));
		AffectsRender<RibbonGroup>(SeparatorBrushProperty);

		IsPopupOpenProperty.Changed.AddClassHandler<RibbonGroup>((x, _) => x.UpdatePopupContent());
		LayoutModeProperty.Changed.AddClassHandler<RibbonGroup>((x, _) => x.OnVariantStateChanged());
		VariantSizeProperty.Changed.AddClassHandler<RibbonGroup>((x, _) => x.OnVariantStateChanged());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonGroup"/> class.
	/// </summary>
	public RibbonGroup() {
		this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Gets the panel that is hosting the items.
	/// </summary>
	internal RibbonGroupPanel? ItemsHostPanel => this.ItemsPanelRoot as RibbonGroupPanel;

	/// <summary>
	/// Gets a value indicating whether the overflow button, which shows the collapsed controls of the group, is visible.
	/// </summary>
	public bool IsOverflowButtonVisible {
		get => GetValue(IsOverflowButtonVisibleProperty);
		private set => SetValue(IsOverflowButtonVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the popup of the collapsed group is open.
	/// </summary>
	public bool IsPopupOpen {
		get => GetValue(IsPopupOpenProperty);
		set => SetValue(IsPopupOpenProperty, value);
	}

	/// <summary>
	/// Gets or sets the unique key that identifies the group, for instance in the variants of its tab.
	/// </summary>
	public string? Key {
		get => GetValue(KeyProperty);
		set => SetValue(KeyProperty, value);
	}

	/// <summary>
	/// Gets or sets the label of the group.
	/// </summary>
	public string? Label {
		get => GetValue(LabelProperty);
		set => SetValue(LabelProperty, value);
	}

	/// <summary>
	/// Gets the layout mode of the group.
	/// </summary>
	public RibbonLayoutMode LayoutMode {
		get => GetValue(LayoutModeProperty);
		private set => SetValue(LayoutModeProperty, value);
	}

	/// <summary>
	/// Gets the orientation in which the group's panel stacks its content: vertical columns of controls in the classic
	/// layout, a single row in the simplified layout.
	/// </summary>
	internal Orientation LayoutOrientation => (this.LayoutMode == RibbonLayoutMode.Simplified) ? Orientation.Horizontal : Orientation.Vertical;

	/// <summary>
	/// Gets or sets a value indicating whether, in the simplified layout, the collapsed controls of the group move to the
	/// group's own overflow button rather than to the overflow button of its tab.
	/// </summary>
	public bool OverflowsToSelf {
		get => GetValue(OverflowsToSelfProperty);
		set => SetValue(OverflowsToSelfProperty, value);
	}

	/// <summary>
	/// Gets or sets the brush of the separators drawn between control groups.
	/// </summary>
	public IBrush? SeparatorBrush {
		get => GetValue(SeparatorBrushProperty);
		set => SetValue(SeparatorBrushProperty, value);
	}

	/// <summary>
	/// Gets or sets the current size of the group.
	/// </summary>
	public VariantSize VariantSize {
		get => GetValue(VariantSizeProperty);
		set => SetValue(VariantSizeProperty, value);
	}

	/// <inheritdoc />
	bool ISubContainerVariantSizeItem.HasOverflowedItems {
		get => this.IsOverflowButtonVisible;
		set => this.IsOverflowButtonVisible = value;
	}

	/// <summary>
	/// In the simplified layout the controls of the group are sized one by one in the tab, after the group.
	/// </summary>
	bool ISubContainerVariantSizeItem.IsSubContainer => (this.LayoutMode == RibbonLayoutMode.Simplified);

	/// <inheritdoc />
	int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) => 1;

	/// <summary>
	/// A group is shown in full or collapsed; in the classic layout it can also show its controls at the medium or small size.
	/// </summary>
	bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize)
		=> (variantSize == VariantSize.Large) || (variantSize == VariantSize.Collapsed)
			|| ((this.LayoutMode != RibbonLayoutMode.Simplified) && (variantSize is VariantSize.Medium or VariantSize.Small));

	/// <summary>
	/// Measures the group. As a sub-container, the group reports only what it adds around its controls, since they are
	/// measured as items of their own.
	/// </summary>
	Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize) {
		if (container == null)
			throw new ArgumentNullException(nameof(container));

		this.Measure(container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize)));
		if (this.LayoutMode != RibbonLayoutMode.Simplified)
			return this.DesiredSize;

		var extent = container.GetSizeExtent(this.DesiredSize);
		foreach (var item in this.GetContainedVariantSizeItems()) {
			var element = (item as Layoutable) ?? (item as ControlWrapperVariantSizeItem)?.WrappedElement;
			if (element != null)
				extent -= container.GetSizeExtent(element.DesiredSize);
		}
		return container.CreateSize(Math.Max(0, extent), container.GetSizeAscent(this.DesiredSize));
	}

	/// <inheritdoc />
	int IVariantSizeItem.VariantStepIndex { get => 0; set { } }

	/// <summary>
	/// Returns the sizable items that the group holds, in order, looking into its control groups.
	/// </summary>
	/// <returns>The sizable items.</returns>
	internal IEnumerable<IVariantSizeItem> GetContainedVariantSizeItems() => GetContainedVariantSizeItems(this);

	private static IEnumerable<IVariantSizeItem> GetContainedVariantSizeItems(ItemsControl itemsControl) {
		for (var index = 0; index < itemsControl.ItemCount; index++) {
			var container = itemsControl.ContainerFromIndex(index);
			if (container is IVariantSizeItem item)
				yield return item;
			else if (container is RibbonControlGroup or RibbonMultiRowControlGroup) {
				foreach (var nestedItem in GetContainedVariantSizeItems((ItemsControl)container))
					yield return nestedItem;
			}
			else if ((container != null) && ControlWrapperVariantSizeItem.IsSupported(container))
				yield return new ControlWrapperVariantSizeItem(container);
		}
	}

	private void OnVariantStateChanged() {
		this.UpdateItemSizes();
		this.UpdatePseudoClasses();
		this.CoerceValue(IsVisibleProperty);
		// A measure cached before the change would hide the new size from the tab's next sizing pass
		this.InvalidateMeasure();
		this.ItemsHostPanel?.InvalidateMeasure();
	}

	/// <summary>
	/// Moves the content of the group into the popup of its collapsed button while the popup is open, and back once it
	/// closes, since a control can have only one visual parent at a time.
	/// </summary>
	private void UpdatePopupContent() {
		var (source, target) = this.IsPopupOpen ? (this.contentHost, this.popupContentHost) : (this.popupContentHost, this.contentHost);
		if ((source?.Child is Control content) && (target != null)) {
			source.Child = null;
			target.Child = content;
		}
	}

	/// <summary>
	/// In the classic layout, a group at the medium or small size shows its larger controls at that size, and gives them
	/// back their own sizes once it is shown in full or collapsed again.
	/// </summary>
	private void UpdateItemSizes() {
		var isShrunk = (this.LayoutMode != RibbonLayoutMode.Simplified) && (this.VariantSize is VariantSize.Medium or VariantSize.Small);
		if (isShrunk)
			this.ownItemSizes ??= this.GetContainedVariantSizeItems().OfType<Control>().Cast<IVariantSizeItem>().ToDictionary(x => x, x => x.VariantSize);
		foreach (var (item, size) in this.ownItemSizes ?? [])
			item.VariantSize = (isShrunk && (size > this.VariantSize)) ? this.VariantSize : size;
		if (!isShrunk)
			this.ownItemSizes = null;
	}

	private void UpdatePseudoClasses() {
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":collapsed", (this.VariantSize == VariantSize.Collapsed) && (this.LayoutMode != RibbonLayoutMode.Simplified));
	}

	/// <inheritdoc />
	protected override void ClearContainerForItemOverride(Control container) {
		BarsHelper.ClearCommonParentElementPropertyBindings(container, Ribbon.LayoutModeProperty);
		base.ClearContainerForItemOverride(container);
	}

	/// <inheritdoc />
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
		=> BarControlService.GetItemContainerTemplateSelector(this)?.CreateItemsControlContainer(this, item!)
			?? base.CreateContainerForItemOverride(item, index, recycleKey);

	/// <inheritdoc />
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
		// Visuals are their own containers and are never recycled
		if (item is not Visual) {
			recycleKey = DefaultRecycleKey;
			return true;
		}

		recycleKey = null;
		return false;
	}

	/// <inheritdoc />
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);
		this.contentHost = e.NameScope.Find<Decorator>("PART_ContentHost");
		this.popupContentHost = e.NameScope.Find<Decorator>("PART_PopupContentHost");
		this.UpdatePopupContent();
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonGroupAutomationPeer(this);

	/// <inheritdoc />
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		BarsHelper.ValidateContainerForDefaultContext(container);
		BarsHelper.BindToCommonPropertiesFromParentElement(container, this, Ribbon.LayoutModeProperty);
		base.PrepareContainerForItemOverride(container, item, index);
	}

	/// <summary>
	/// Renders the group, with the separators that its panel placed between control groups.
	/// </summary>
	/// <param name="context">The drawing context.</param>
	public override void Render(DrawingContext context) {
		base.Render(context);

		if (this.ItemsHostPanel is IRenderingControl renderingControl) {
			// The separators are in the panel's coordinates
			var transform = this.ItemsHostPanel.TransformToVisual(this);
			if (transform.HasValue) {
				using (context.PushTransform(transform.Value))
					renderingControl.Render(context);
			}
			else
				renderingControl.Render(context);
		}
	}

	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	public override string ToString() => this.GetType().FullName + "[Label='" + this.Label + "']";
}
