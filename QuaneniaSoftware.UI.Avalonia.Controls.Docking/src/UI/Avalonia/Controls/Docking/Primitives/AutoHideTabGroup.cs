using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents a control that hosts a group of auto hide tab items.
/// </summary>
public class AutoHideTabGroup : ItemsControl {
	/// <summary>
	/// Identifies the <see cref="Placement"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<Dock> PlacementProperty = AvaloniaProperty.Register<AutoHideTabGroup, Dock>("Placement", Dock.Top);

	/// <summary>
	/// Gets or sets the tab placement.
	/// </summary>
	/// <value>The tab placement.</value>
	public Dock Placement {
		get { return this.GetValue(PlacementProperty); }
		set { this.SetValue(PlacementProperty, value); }
	}

	/// <summary>
	/// Refreshes the visuals of all tab items in the group on the UI thread.
	/// </summary>
	internal void RefreshTabs() {
		// Containers are captured now, before dispatching, so the posted work uses this fixed
		// array even if Items changes first. Null items and items with no realized container are
		// dropped by OfType.
		var tabItems = Items.Select(x => x == null ? null : ContainerFromItem(x)).OfType<AutoHideTabItem>().ToArray();
		// An empty group posts nothing to the dispatcher.
		if (tabItems.Length != 0) {
			// The update is posted and not awaited, so the tabs refresh after this method returns.
			Dispatcher.UIThread.InvokeAsync(() => {
				foreach (var tabItem in tabItems)
					tabItem.UpdateVisualState();
			});
		}
	}

	/// <summary>
	/// Clears the specified container as being its own item in the item control.
	/// </summary>
	/// <param name="container">The element used to display the specified item.</param>
	protected override void ClearContainerForItemOverride(Control container) {
		(container as AutoHideTabItem)?.ClearValue(AutoHideTabItem.FlashColorProperty);
		(container as AutoHideTabItem)?.ClearValue(AutoHideTabItem.FlashModeProperty);
		(container as AutoHideTabItem)?.ClearValue(AutoHideTabItem.TintColorProperty);
		(container as AutoHideTabItem)?.ClearValue(AutoHideTabItem.IsAutoHidePopupOpenProperty);
		(container as AutoHideTabItem)?.ClearValue(AutoHideTabItem.PlacementProperty);
		// The DataContext is detached before base cleanup so a reused container does not keep
		// pointing at its previous item.
		container.DataContext = null;
		base.ClearContainerForItemOverride(container);
	}

	/// <summary>
	/// When implemented in a derived class, returns class-specific <see cref="T:Avalonia.Automation.Peers.AutomationPeer"/>
	/// subclass to return in the call to <see cref="M:Avalonia.Controls.Control.OnCreateAutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// A class-specific <see cref="T:Avalonia.Automation.Peers.AutomationPeer"/> subclass.
	/// </returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new AutoHideTabGroupAutomationPeer(this);
	}

	/// <summary>
	/// Prepares the specified element to display the specified item.
	/// </summary>
	/// <param name="container">The element that is used to display the given item.</param>
	/// <param name="item">The item to be displayed.</param>
	/// <param name="index">The index of the container.</param>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		base.PrepareContainerForItemOverride(container, item, index);
		
		// The DataContext is set before UpdateVisualState so the first visual update sees the new
		// item.
		container.DataContext = item;
		if (container is AutoHideTabItem autoHideTabItem) {
			autoHideTabItem.UpdateVisualState();
			// The tab's edge always follows the group's Placement, one way, for every item type.
			autoHideTabItem.BindToProperty(AutoHideTabItem.PlacementProperty, this, PlacementProperty, BindingMode.OneWay);
			// Flash and tint settings come only from DockingWindow items, and the popup-open state
			// only from ToolWindow items. Other items leave these properties at their defaults.
			if (item is DockingWindow) {
				autoHideTabItem.BindToProperty(AutoHideTabItem.FlashColorProperty, (DockingWindow)item, DockingWindow.TabFlashColorProperty, BindingMode.OneWay);
			}
			if (item is DockingWindow) {
				autoHideTabItem.BindToProperty(AutoHideTabItem.FlashModeProperty, (DockingWindow)item, DockingWindow.TabFlashModeProperty, BindingMode.OneWay);
			}
			if (item is DockingWindow) {
				autoHideTabItem.BindToProperty(AutoHideTabItem.TintColorProperty, (DockingWindow)item, DockingWindow.TabTintColorProperty, BindingMode.OneWay);
			}
			if (item is ToolWindow) {
				autoHideTabItem.BindToProperty(AutoHideTabItem.IsAutoHidePopupOpenProperty, (ToolWindow)item, ToolWindow.IsAutoHidePopupOpenProperty, BindingMode.OneWay);
			}
		}
	}

	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
		=> new AutoHideTabItem();

	/// <summary>
	/// An item that is already an AutoHideTabItem is used as its own container.
	/// </summary>
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
		=> NeedsContainer<AutoHideTabItem>(item, out recycleKey);
}
