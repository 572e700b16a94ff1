using System.ComponentModel;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a group of controls in a <see cref="RibbonGroup"/>, arranged in a row or in columns of up to three rows.
/// </summary>
/// <remarks>
/// Controls that have an external header, such as a <see cref="BarTextBox"/>, show their label in the canvas
/// named <c>PART_ExternalHeaderHost</c> of the template, laid over the items.
/// </remarks>
[TemplatePart(Name = "PART_ExternalHeaderHost", Type = typeof(Canvas))]
[ToolboxItem(false)]
public class RibbonControlGroup : ItemsControl {
	/// <summary>
	/// Identifies the <see cref="HorizontalContentAlignment"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<HorizontalAlignment> HorizontalContentAlignmentProperty =
		ContentControl.HorizontalContentAlignmentProperty.AddOwner<RibbonControlGroup>(new StyledPropertyMetadata<HorizontalAlignment>(HorizontalAlignment.Left));

	/// <summary>
	/// Identifies the <see cref="LayoutMode"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<RibbonLayoutMode> LayoutModeProperty = Ribbon.LayoutModeProperty.AddOwner<RibbonControlGroup>();

	/// <summary>
	/// Identifies the <see cref="Orientation"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<RibbonControlGroup, Orientation>(nameof(Orientation), Orientation.Horizontal);

	/// <summary>
	/// Identifies the <see cref="SeparatorMode"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<RibbonControlGroupSeparatorMode> SeparatorModeProperty = AvaloniaProperty.Register<RibbonControlGroup, RibbonControlGroupSeparatorMode>(nameof(SeparatorMode), RibbonControlGroupSeparatorMode.Never);

	private Canvas? externalHeaderHost;

	/// <summary>
	/// Initializes static members of the <see cref="RibbonControlGroup"/> class.
	/// </summary>
	static RibbonControlGroup() {
		HorizontalContentAlignmentProperty.Changed.AddClassHandler<RibbonControlGroup>((x, _) => x.InvalidateItemsHostPanelLayout());
		OrientationProperty.Changed.AddClassHandler<RibbonControlGroup>((x, _) => x.InvalidateItemsHostPanelLayout());
		// The controls change their sizes while the layout mode changes, and the enclosing groups must measure again
		LayoutModeProperty.Changed.AddClassHandler<RibbonControlGroup>((x, _) => {
			x.IsChangingLayoutMode = true;
			x.InvalidateItemsHostPanelLayout();
			x.IsChangingLayoutMode = false;
		});
	}

	/// <summary>
	/// Gets or sets the horizontal alignment of the controls within their column, when arranged in rows.
	/// </summary>
	public HorizontalAlignment HorizontalContentAlignment {
		get => GetValue(HorizontalContentAlignmentProperty);
		set => SetValue(HorizontalContentAlignmentProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether the layout mode is changing.
	/// </summary>
	internal bool IsChangingLayoutMode { get; private set; }

	/// <summary>
	/// Gets the panel that is hosting the items.
	/// </summary>
	internal RibbonControlGroupPanel? ItemsHostPanel => this.ItemsPanelRoot as RibbonControlGroupPanel;

	/// <summary>
	/// Gets the layout mode of the group.
	/// </summary>
	public RibbonLayoutMode LayoutMode {
		get => GetValue(LayoutModeProperty);
		private set => SetValue(LayoutModeProperty, value);
	}

	/// <summary>
	/// Gets or sets the orientation: <see cref="Orientation.Horizontal"/> arranges the controls in a row,
	/// <see cref="Orientation.Vertical"/> in columns of up to three rows.
	/// </summary>
	public Orientation Orientation {
		get => GetValue(OrientationProperty);
		set => SetValue(OrientationProperty, value);
	}

	/// <summary>
	/// Gets or sets when a separator is drawn between this group and its neighbors.
	/// </summary>
	public RibbonControlGroupSeparatorMode SeparatorMode {
		get => GetValue(SeparatorModeProperty);
		set => SetValue(SeparatorModeProperty, value);
	}

	/// <summary>
	/// Invalidates the measure of the external headers of all the controls.
	/// </summary>
	internal void InvalidateAllExternalHeaderMeasure() {
		foreach (var container in this.GetRealizedContainers())
			ExternalHeaderPresenter.GetExternalHeaderPresenter(container)?.InvalidateMeasure();
	}

	/// <summary>
	/// Invalidates the layout of the panel that is hosting the items.
	/// </summary>
	internal void InvalidateItemsHostPanelLayout() {
		var panel = this.ItemsHostPanel;
		if (panel == null)
			return;

		panel.InvalidateMeasureForVisualAncestorPath<RibbonControlGroup>(true);
		panel.InvalidateArrange();
	}

	/// <inheritdoc />
	protected override void ClearContainerForItemOverride(Control container) {
		ExternalHeaderPresenter.GetExternalHeaderPresenter(container)?.Detach();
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
		this.externalHeaderHost = e.NameScope.Find<Canvas>("PART_ExternalHeaderHost");
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonControlGroupAutomationPeer(this);

	/// <inheritdoc />
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		BarsHelper.ValidateContainerForDefaultContext(container);
		BarsHelper.BindToCommonPropertiesFromParentElement(container, this, Ribbon.LayoutModeProperty);
		base.PrepareContainerForItemOverride(container, item, index);

		// Controls with an external header show their label beside them, in the header host
		if ((this.externalHeaderHost != null) && (ExternalHeaderPresenter.GetExternalHeaderPresenter(container) == null) && ExternalHeaderPresenter.ShouldAttachPresenter(container))
			new ExternalHeaderPresenter().Attach(this.externalHeaderHost, container);
	}

	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	public override string ToString() => this.GetType().FullName + "[" + this.Items.Count + " items]";
}
