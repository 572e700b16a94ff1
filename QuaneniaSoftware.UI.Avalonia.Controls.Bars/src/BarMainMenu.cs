using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.Properties.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>Represents the main menu.</summary>
/// <include file='Configs/BarMainMenu.xml' path='//Class[@name="BarMainMenu"]/Docs/*' />
public class BarMainMenu : Menu {
	/// <summary>Identifies the <c>ItemContainerTemplateSelector</c> dependency property.</summary>
	public static readonly StyledProperty<IItemContainerTemplateSelector?> ItemContainerTemplateSelectorProperty = BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<BarMainMenu>();

	/// <summary>
	/// Initializes static members of the <see cref="BarMainMenu"/> class.
	/// </summary>
	static BarMainMenu() {
		// A main menu is a menu host by default and does not offer a context menu of its own.
		BarControlService.AllowContextMenuProperty.OverrideDefaultValue<BarMainMenu>(false);
		BarControlService.IsMenuItemHostProperty.OverrideDefaultValue<BarMainMenu>(true);

		// Make root keytip collection the default
		KeyTipService.IsRootKeyTipScopeProperty.OverrideDefaultValue<BarMainMenu>(true);
	}

	///	<include file='Configs/BarMainMenu.xml' path='//Constructor[@name="BarMainMenu()"]/Docs/*' />
	public BarMainMenu() : base() {
		AssemblyInfo.Instance.ValidateLicense(this);
	}

	/// <summary>
	/// Undoes the effects of the PrepareContainerForItemOverride method.
	/// </summary>
	/// <param name="element">The container element.</param>
	protected override void ClearContainerForItemOverride(Control element) {
		// Bar item controls were bound to parent properties when prepared, so those bindings are
		// cleared here in place of the base clearing.
		if (element is IItemControl) {
			BarsHelper.ClearCommonParentElementPropertyBindings(element);
		} else
			base.ClearContainerForItemOverride(element);
	}

	/// <summary>
	/// Creates or identifies an element that is used to display the corresponding item.
	/// </summary>
	/// <param name="item">The item to consider.</param>
	/// <param name="index">The index of the item to consider.</param>
	/// <param name="recycleKey">The recycle key.</param>
	/// <returns>The create container control.</returns>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
		IItemContainerTemplateSelector? selector = BarControlService.GetItemContainerTemplateSelector(this);
		// A selector-made container is tried first, then a wrapper around the item, and the base
		// container is used only when neither gives a control.
		Control? container = (selector != null) ? BarsHelper.CreateItemsControlContainer(selector, this, item) : null;
		return BarMenuControlWrapper.WrapContainer(container)
			?? BarMenuControlWrapper.WrapItem(item)
			?? base.CreateContainerForItemOverride(item, index, recycleKey);
	}

	///	<include file='Configs/BarMainMenu.xml' path='//Property[@name="ItemContainerTemplateSelector"]/Docs/*' />
	public IItemContainerTemplateSelector? ItemContainerTemplateSelector {
		get => GetValue(ItemContainerTemplateSelectorProperty);
		set => SetValue(ItemContainerTemplateSelectorProperty, value);
	}

	/// <summary>
	/// Determines whether the specified item needs a container to be generated.
	/// </summary>
	/// <param name="item">The item to consider.</param>
	/// <param name="index">The index of the item to consider.</param>
	/// <param name="recycleKey">The recycle key.</param>
	/// <returns>
	/// <see langword="true"/> if the item needs a container; otherwise, <see langword="false"/>.
	/// </returns>
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
		// Items flagged as menu controls appear directly without a container, and a null recycle
		// key is given whenever no container is needed.
		if (base.NeedsContainerOverride(item, index, out recycleKey)) {
			// Menu controls act as their own containers
			if (item is not AvaloniaObject itemObject || !BarControlService.GetIsMenuControl(itemObject)) {
				recycleKey = ItemsControl.DefaultRecycleKey;
				return true;
			}
		}

		recycleKey = null;
		return false;
	}

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
		base.OnAttachedToVisualTree(e);

		// The focus manager and key-tip scope are refreshed on both attach and detach, since
		// whether this menu is an active root depends on its place in the tree.
		BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);

		// Update KeyTip data
		KeyTipService.UpdateIsActiveRootKeyTipScope(this);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new BarMainMenuAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
		base.OnDetachedFromVisualTree(e);

		BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);

		// Update KeyTip data
		KeyTipService.UpdateIsActiveRootKeyTipScope(this);
	}

	/// <summary>
	/// Prepares the specified element to display the specified item.
	/// </summary>
	/// <param name="element">The element to prepare.</param>
	/// <param name="item">The item to display.</param>
	/// <param name="index">The index of the item to display.</param>
	protected override void PrepareContainerForItemOverride(Control element, object? item, int index) {
		// The container is checked for use in a menu before any parent bindings are attached, and
		// bindings are made before the base preparation.
		BarsHelper.ValidateContainerForMenuContext(element);

		BarsHelper.BindToCommonPropertiesFromParentElement(element, this);

		// Prepare the item
		base.PrepareContainerForItemOverride(element, item, index);
	}
}
