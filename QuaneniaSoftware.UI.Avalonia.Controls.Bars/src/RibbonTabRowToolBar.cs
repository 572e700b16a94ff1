namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using Automation.Peers;
using Media;
using Primitives;
using Templates;

/// <summary>
/// Represents the <see cref="ToolBar"/> that is displayed to the right of the tabs in a <see cref="Ribbon"/>.
/// </summary>
/// <threadsafety static="true" instance="false" />
public class RibbonTabRowToolBar : ItemsControl {
	
	/// <summary>
	/// Clears the container for an item.
	/// </summary>
	/// <param name="container">The container to clear.</param>
	protected override void ClearContainerForItemOverride(Control container) {
		// Removes the bindings added in PrepareContainerForItemOverride before the base clear, so
		// a recycled or discarded container stops following this toolbar's shared properties.
		BarsHelper.ClearCommonParentElementPropertyBindings(container);
		base.ClearContainerForItemOverride(container);
	}
	
	/// <summary>
	/// Creates or identifies the element that is used to display the given item.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <param name="index">The index of the item.</param>
	/// <param name="recycleKey">The recycle key.</param>
	/// <returns>The element that is used to display the given item.</returns>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
		// If no selector is set, or the selector returns null for the item, the default container
		// is used.
		return BarControlService.GetItemContainerTemplateSelector(this)?.CreateItemsControlContainer(this, item)
			?? base.CreateContainerForItemOverride(item, index, recycleKey);
	}
	
	/// <summary>
	/// Gets a value indicating whether the specified item is (or is eligible to be) its own container.
	/// </summary>
	/// <param name="item">The item to test.</param>
	/// <param name="index">The index of the item.</param>
	/// <param name="recycleKey">The recycle key.</param>
	/// <returns>
	/// <see langword="true" /> if the item is its own container; otherwise <see langword="false" />.
	/// </returns>
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
		// Under Avalonia's contract, false means no wrapper is needed, so a Visual item is placed
		// directly as its own container. Every other item gets a generated container, all sharing
		// DefaultRecycleKey.
		if (item is Visual) {
			recycleKey = default;
			return false;
		}
		recycleKey = DefaultRecycleKey;
		return true;
	}
	
	/// <summary>
	/// Returns a class that represents the automation peer for the <see cref="RibbonTabRowToolBar"/>.
	/// </summary>
	/// <returns>A <see cref="RibbonTabRowToolBarAutomationPeer"/> that represents the automation peer for this instance.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new RibbonTabRowToolBarAutomationPeer(this);
	}
	
	/// <summary>
	/// Prepares the specified element to display the specified item.
	/// </summary>
	/// <param name="container">The element that is used to display the given item.</param>
	/// <param name="item">The item to display.</param>
	/// <param name="index">The index of the item.</param>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		// The container is bound to this toolbar's common properties before the base preparation
		// applies the item.
		BarsHelper.BindToCommonPropertiesFromParentElement(container, this);
		base.PrepareContainerForItemOverride(container, item, index);
	}
}
