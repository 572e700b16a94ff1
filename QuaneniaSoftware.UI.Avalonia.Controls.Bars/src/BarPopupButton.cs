using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Hosts a <see cref="ContextMenu"/> instance and displays it as a dropdown.
/// </summary>
[PseudoClasses(":variant-small", ":variant-medium", ":variant-large")]
[PseudoClasses(":image-only", ":label-only", ":image-and-label")]
[PseudoClasses(":layout-orientation-vertical")]
public class BarPopupButton : BarPopupButtonBase, IVariantSizeItem, ISupportsCoerceKeyTipText, ISupportsCoerceLabel {
	/// <summary>
	/// Identifies the <see cref="CanCloneToRibbonQuickAccessToolBar"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> CanCloneToRibbonQuickAccessToolBarProperty =
		BarControlService.CanCloneToRibbonQuickAccessToolBarProperty.AddOwner<BarPopupButton>(new StyledPropertyMetadata<bool>(true));

	/// <summary>
	/// Identifies the <see cref="IconResolved"/> styled property.
	/// </summary>
	public static readonly StyledProperty<object?> IconResolvedProperty =
		BarControlService.IconResolvedProperty.AddOwner<BarPopupButton>();

	/// <summary>
	/// Identifies the <see cref="InputGesture"/> styled property.
	/// </summary>
	public static readonly StyledProperty<KeyGesture?> InputGestureProperty =
		BarControlService.InputGestureProperty.AddOwner<BarPopupButton>();

	/// <summary>
	/// Identifies the <see cref="IsInputGestureTextVisible"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsInputGestureTextVisibleProperty =
		BarControlService.IsInputGestureTextVisibleProperty.AddOwner<BarPopupButton>();

	/// <summary>
	/// Identifies the <see cref="Key"/> styled property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyProperty =
		BarControlService.KeyProperty.AddOwner<BarPopupButton>();

	/// <summary>
	/// Identifies the <see cref="LargeIcon"/> styled property.
	/// </summary>
	public static readonly StyledProperty<object?> LargeIconProperty =
		BarControlService.LargeIconProperty.AddOwner<BarPopupButton>();

	/// <summary>
	/// Identifies the <see cref="MediumIcon"/> styled property.
	/// </summary>
	public static readonly StyledProperty<object?> MediumIconProperty =
		BarControlService.MediumIconProperty.AddOwner<BarPopupButton>();

	/// <summary>
	/// Identifies the <see cref="ScreenTipFooter"/> styled property.
	/// </summary>
	public static readonly StyledProperty<object?> ScreenTipFooterProperty =
		ScreenTipService.ScreenTipFooterProperty.AddOwner<BarPopupButton>();

	/// <summary>
	/// Identifies the <see cref="ScreenTipHeader"/> styled property.
	/// </summary>
	public static readonly StyledProperty<object?> ScreenTipHeaderProperty =
		ScreenTipService.ScreenTipHeaderProperty.AddOwner<BarPopupButton>();

	/// <summary>
	/// Identifies the <see cref="SmallIcon"/> styled property.
	/// </summary>
	public static readonly StyledProperty<object?> SmallIconProperty =
		BarControlService.SmallIconProperty.AddOwner<BarPopupButton>();

	/// <summary>
	/// Identifies the <see cref="Title"/> styled property.
	/// </summary>
	public static readonly StyledProperty<string?> TitleProperty =
		BarControlService.TitleProperty.AddOwner<BarPopupButton>();

	/// <summary>
	/// Identifies the <see cref="ToolBarItemCollapseBehavior"/> styled property.
	/// </summary>
	public static readonly StyledProperty<ItemCollapseBehavior> ToolBarItemCollapseBehaviorProperty =
		BarControlService.ToolBarItemCollapseBehaviorProperty.AddOwner<BarPopupButton>();

	/// <summary>
	/// Identifies the <see cref="ToolBarItemVariantBehavior"/> styled property.
	/// </summary>
	public static readonly StyledProperty<ItemVariantBehavior> ToolBarItemVariantBehaviorProperty =
		BarControlService.ToolBarItemVariantBehaviorProperty.AddOwner<BarPopupButton>();

	/// <summary>
	/// Identifies the <see cref="VariantSize"/> styled property.
	/// </summary>
	public static readonly StyledProperty<VariantSize> VariantSizeProperty =
		BarControlService.VariantSizeProperty.AddOwner<BarPopupButton>();

	/// <summary>
	/// Initializes static members of the <see cref="BarPopupButton"/> class.
	/// </summary>
	static BarPopupButton() {
		BarControlService.CanResolveIconsProperty.OverrideMetadata<BarPopupButton>(new StyledPropertyMetadata<bool>(true));
		BarControlService.IsVerticalLayoutOrientationSupportedProperty.OverrideDefaultValue<BarPopupButton>(true);
		// Visibility is coerced so a button whose variant size is None stays hidden even when
		// IsVisible is set to true; the coercion only ever narrows, never turns a hidden button
		// visible.
		Visual.IsVisibleProperty.OverrideMetadata<BarPopupButton>(new StyledPropertyMetadata<bool>(true, coerce: CoerceIsVisible));
		// Each of these properties feeds the pseudo-class calculation, so a change to any of them
		// must rerun it or the styles would show a stale size, orientation or image/label
		// combination.
		AvaloniaObjectExtensions.AddClassHandler<BarPopupButton>(BarPopupButtonBase.HasLabelProperty.Changed, (x, e) => x.OnPartMetricsChanged());
		AvaloniaObjectExtensions.AddClassHandler<BarPopupButton>(IconResolvedProperty.Changed, (x, e) => x.OnPartMetricsChanged());
		AvaloniaObjectExtensions.AddClassHandler<BarPopupButton>(VariantSizeProperty.Changed, (x, e) => x.OnPartMetricsChanged());
		AvaloniaObjectExtensions.AddClassHandler<BarPopupButton>(BarControlService.ItemLayoutOrientationProperty.Changed, (x, e) => x.OnPartMetricsChanged());
		// In this handler, switching the ribbon layout mode can change which icon size applies, so
		// the resolved icon is recomputed rather than waiting for another icon property to change.
		AvaloniaObjectExtensions.AddClassHandler<BarPopupButton>(Ribbon.LayoutModeProperty.Changed, (x, e) => {
			BarControlService.RequestCoerceIconResolvedPropertyValue(x, false);
		});

		// Register screen tip properties
		ScreenTipService.ConfigureScreenTipProperties<BarPopupButton>();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarPopupButton"/> class.
	/// </summary>
	public BarPopupButton() {
		// Coercing Key once at construction lets any coercion registered on the shared property
		// apply to the default value, which would otherwise go uncoerced until Key is first set.
		CoerceValue(KeyProperty);
		// Pseudo-classes are set up front because the class handlers only fire on later changes,
		// and a button whose properties keep their defaults would otherwise get no variant or
		// image/label class.
		this.OnPartMetricsChanged();
	}

	/// <summary>
	/// A button is visible only when the requested value is true and VariantSize is not None, so
	/// collapsing to None hides it.
	/// </summary>
	private static bool CoerceIsVisible(AvaloniaObject obj, bool value) {
		return ((value) && (((BarPopupButton)obj).VariantSize != VariantSize.None));
	}

	/// <summary>
	/// Gets the variant step count supported by the specified variant size.
	/// </summary>
	/// <param name="variantSize">The <see cref="VariantSize"/> to check.</param>
	/// <returns>The variant step count supported by the <paramref name="variantSize"/>.</returns>
	int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) {
		// Only one step per size is offered, so a container cannot shrink this button gradually
		// within a size, only move between sizes.
		return 1;
	}

	/// <summary>
	/// Gets if the specified variant size is supported.
	/// </summary>
	/// <param name="container">The <see cref="IVariantSizeItemContainer"/> requesting the operation.</param>
	/// <param name="variantSize">The <see cref="VariantSize"/> to check.</param>
	/// <returns><see langword="true"/> if the variant size is supported; otherwise, <see langword="false"/>.</returns>
	bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) {
		var variantContainer = container as AvaloniaObject;
		// In the Simplified ribbon layout, the toolbar collapse and variant behaviors decide which
		// sizes are allowed; any other layout, or a container that is not an AvaloniaObject, falls
		// through to the plain rule below.
		if (variantContainer is not null && Ribbon.GetLayoutMode(variantContainer) == RibbonLayoutMode.Simplified)
			return BarControlService.IsToolBarVariantSizeSupportedByBehavior(
				this.ToolBarItemCollapseBehavior,
				this.ToolBarItemVariantBehavior,
				variantSize
			);

		// Outside Simplified mode every real size is accepted and only None is refused.
		return variantSize > VariantSize.None;
	}

	/// <summary>
	/// Measures the size using the specified <see cref="IVariantSizeItemContainer"/> and available size.
	/// </summary>
	/// <param name="container">The <see cref="IVariantSizeItemContainer"/> requesting the operation.</param>
	/// <param name="availableSize">The available size that parent can give to the child. May be infinity (when the parent will size to content)
	/// or a particular size (when the parent is sizing based on the available size).</param>
	/// <returns>The size desired.</returns>
	Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize) {
		// Null is rejected up front because the container supplies the size conversions below.
		if (container is null) throw new ArgumentNullException(nameof(container));

		// The length along the flow direction is left unbounded and only the cross-axis ascent of
		// the available size is passed, so the desired size reflects content width at the chosen
		// variant rather than the space left.
		this.Measure(container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize)));
		return this.DesiredSize;
	}

	/// <summary>
	/// Gets the variant step index.
	/// </summary>
	/// <value>The variant step index.</value>
	int IVariantSizeItem.VariantStepIndex {
		// The step index is fixed at 0 and the setter ignores its value, matching the single step
		// reported by GetVariantStepCount.
		get { return 0; }
		set { }
	}

	/// <summary>
	/// Returns a string representation of this object.
	/// </summary>
	/// <returns>
	/// A <see cref="String"/> containing a simple string representation of this
	/// object.
	/// </returns>
	public override string ToString() {
		return $"{GetType().FullName}[Label='{this.Label}']";
	}

	/// <summary>
	/// Returns class-specific <see cref="AutomationPeer"/> implementations for the automation infrastructure.
	/// </summary>
	/// <returns>
	/// The class-specific subclass of <see cref="AutomationPeer"/>.
	/// </returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new Automation.Peers.BarPopupButtonAutomationPeer(this);
	}

	/// <summary>
	/// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate. In simplest terms, this means the method is called just before a UI element displays in an application.
	/// </summary>
	/// <param name="e">Event data for the event.</param>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		// The base template is applied first so that any icon resolution requested below sees the
		// template parts in place.
		base.OnApplyTemplate(e);
		// A button with neither an icon nor a label would render empty, so the icon is resolved
		// again once the template exists.
		if ((this.IconResolved is null) && (!this.HasLabel))
			BarControlService.RequestCoerceIconResolvedPropertyValue(this, false);
	}

	private void OnPartMetricsChanged() {
		// Pseudoclasses
		var variantSize = this.VariantSize;
		// The three size classes are mutually exclusive; for None or any other value none of them
		// is set.
		this.PseudoClasses.SetWorkaround(":variant-small", variantSize == VariantSize.Small);
		this.PseudoClasses.SetWorkaround(":variant-medium", variantSize == VariantSize.Medium);
		this.PseudoClasses.SetWorkaround(":variant-large", variantSize == VariantSize.Large);

		this.PseudoClasses.SetWorkaround(":layout-orientation-vertical", BarControlService.GetItemLayoutOrientation(this) == Orientation.Vertical);

		var hasIconResolved = IconResolved is not null;
		// The label is shown when there is one, except a Small button that also has an icon, which
		// shows the icon only. For example, HasLabel true, an icon present and Small gives
		// :image-only; the same with Medium gives :image-and-label.
		var isLabelVisible = this.HasLabel && (!hasIconResolved || (variantSize != VariantSize.Small));
		// :image-only is also set when there is neither an icon nor a label, since it depends only
		// on the label being hidden.
		this.PseudoClasses.SetWorkaround(":image-only", !isLabelVisible);
		this.PseudoClasses.SetWorkaround(":label-only", !hasIconResolved && isLabelVisible);
		this.PseudoClasses.SetWorkaround(":image-and-label", hasIconResolved && isLabelVisible);
	}

	/// <summary>
	/// Gets or sets a value indicating whether this popup button can be cloned to the Ribbon QAT.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if this item supports it; otherwise, <see langword="false"/>.
	/// </value>
	public bool CanCloneToRibbonQuickAccessToolBar {
		get { return this.GetValue(CanCloneToRibbonQuickAccessToolBarProperty); }
		set { this.SetValue(CanCloneToRibbonQuickAccessToolBarProperty, value); }
	}

	/// <summary>
	/// Gets or sets the icon resolved based on the current size.
	/// </summary>
	/// <value>The icon resolved based on the current size.</value>
	public object? IconResolved {
		get { return this.GetValue(IconResolvedProperty); }
		// The setter is private so that only icon resolution assigns the icon to show, based on
		// the small, medium and large icons.
		private set { this.SetValue(IconResolvedProperty, value); }
	}

	/// <summary>
	/// Gets or sets the <see cref="KeyGesture"/> that is associated with the item.
	/// </summary>
	/// <value>The <see cref="KeyGesture"/> that is associated with the item.</value>
	public KeyGesture? InputGesture {
		get { return this.GetValue(InputGestureProperty); }
		set { this.SetValue(InputGestureProperty, value); }
	}

	/// <summary>
	/// Gets or sets a value indicating whether the gesture text is visible.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if gesture text is visible; otherwise, <see langword="false"/>.
	/// </value>
	public bool IsInputGestureTextVisible {
		get { return this.GetValue(IsInputGestureTextVisibleProperty); }
		set { this.SetValue(IsInputGestureTextVisibleProperty, value); }
	}

	/// <summary>
	/// Gets or sets an identifier for the item.
	/// </summary>
	/// <value>An identifier for the item.</value>
	public string? Key {
		get { return this.GetValue(KeyProperty); }
		set { this.SetValue(KeyProperty, value); }
	}

	/// <summary>
	/// Gets or sets the large icon.
	/// </summary>
	/// <value>The large icon.</value>
	public object? LargeIcon {
		get { return this.GetValue(LargeIconProperty); }
		set { this.SetValue(LargeIconProperty, value); }
	}

	/// <summary>
	/// Gets or sets the medium icon.
	/// </summary>
	/// <value>The medium icon.</value>
	public object? MediumIcon {
		get { return this.GetValue(MediumIconProperty); }
		set { this.SetValue(MediumIconProperty, value); }
	}

	/// <summary>
	/// Gets or sets the screen tip footer.
	/// </summary>
	/// <value>The screen tip footer.</value>
	public object? ScreenTipFooter {
		get { return this.GetValue(ScreenTipFooterProperty); }
		set { this.SetValue(ScreenTipFooterProperty, value); }
	}

	/// <summary>
	/// Gets or sets the screen tip header.
	/// </summary>
	/// <value>The screen tip header.</value>
	public object? ScreenTipHeader {
		get { return this.GetValue(ScreenTipHeaderProperty); }
		set { this.SetValue(ScreenTipHeaderProperty, value); }
	}

	/// <summary>
	/// Gets or sets the small icon.
	/// </summary>
	/// <value>The small icon.</value>
	public object? SmallIcon {
		get { return this.GetValue(SmallIconProperty); }
		set { this.SetValue(SmallIconProperty, value); }
	}

	/// <summary>
	/// Gets or sets the item title.
	/// </summary>
	/// <value>The item title.</value>
	public string? Title {
		get { return this.GetValue(TitleProperty); }
		set { this.SetValue(TitleProperty, value); }
	}

	/// <summary>
	/// Gets or sets the behavior that governs how items collapse when items cannot reside at their preferred sizes.
	/// </summary>
	/// <value>The behavior that governs how items collapse when items cannot reside at their preferred sizes.</value>
	public ItemCollapseBehavior ToolBarItemCollapseBehavior {
		get { return this.GetValue(ToolBarItemCollapseBehaviorProperty); }
		set { this.SetValue(ToolBarItemCollapseBehaviorProperty, value); }
	}

	/// <summary>
	/// Gets or sets the behavior that governs resize behavior.
	/// </summary>
	/// <value>
	/// The behavior that governs resize behavior.
	/// </value>
	public ItemVariantBehavior ToolBarItemVariantBehavior {
		get { return this.GetValue(ToolBarItemVariantBehaviorProperty); }
		set { this.SetValue(ToolBarItemVariantBehaviorProperty, value); }
	}

	/// <summary>
	/// Gets or sets the current variant size of the item.
	/// </summary>
	/// <value>The current variant size of the item.</value>
	public VariantSize VariantSize {
		get { return this.GetValue(VariantSizeProperty); }
		set { this.SetValue(VariantSizeProperty, value); }
	}
}
