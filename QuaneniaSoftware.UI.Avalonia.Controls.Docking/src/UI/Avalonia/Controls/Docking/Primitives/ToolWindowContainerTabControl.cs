using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives
{
    /// <summary>
    /// A tab header host used within a tool window container.
    /// </summary>
    public class ToolWindowContainerTabControl : AdvancedTabControl
    {
        // Public

        /// <summary>
        /// Clears the specified container of its contents.
        /// </summary>
        /// <param name="element">The element to clear.</param>
        protected override void ClearContainerForItemOverride(Control element)
        {
            // Containers are recycled, so every value bound in PrepareContainerForItemOverride
            // must be cleared here; otherwise a reused tab would keep the previous window's title,
            // icon, tint, flashing or tooltip.
            var tabItem = element as AdvancedTabItem;
            if (tabItem != null)
            {
                // This list must stay in step with the bindings made when preparing a container; a
                // property bound there but not cleared here leaks into the next item shown by this
                // container.
                tabItem.ClearValue(HeaderedContentControl.HeaderProperty);
                tabItem.ClearValue(AdvancedTabItem.CanCloseProperty);
                tabItem.ClearValue(AdvancedTabItem.ContextContentTemplateProperty);
                tabItem.ClearValue(AdvancedTabItem.FlashColorProperty);
                tabItem.ClearValue(AdvancedTabItem.FlashModeProperty);
                tabItem.ClearValue(AdvancedTabItem.IconProperty);
                tabItem.ClearValue(AdvancedTabItem.IconTemplateProperty);
                tabItem.ClearValue(AdvancedTabItem.TintColorProperty);
                tabItem.ClearValue(ToolTip.TipProperty);
            }
            base.ClearContainerForItemOverride(element);
        }

        /// <summary>
        /// Creates a new container for a tab item.
        /// </summary>
        /// <param name="item">The item that is being represented.</param>
        /// <param name="index">The zero-based index of the container.</param>
        /// <param name="recycleKey">An optional recycle key that indicates the container type.</param>
        /// <returns>The newly created container.</returns>
        protected override Control CreateContainerForItemOverride(object item, int index, object? recycleKey)
        {
            // Every tab gets the same container type, so the recycle key is not consulted.
            return new DockingWindowContainerTabItem();
        }

        /// <summary>
        /// Prepares the specified element to display the specified item.
        /// </summary>
        /// <param name="element">Element used to display the specified item.</param>
        /// <param name="item">The item to display.</param>
        /// <param name="index">The index of the item to display.</param>
        protected override void PrepareContainerForItemOverride(Control element, object? item, int index)
        {
            // The base call runs first so the bindings below are applied after the default
            // preparation and are not overwritten by it.
            base.PrepareContainerForItemOverride(element, item, index);

            var tabItem = element as AdvancedTabItem;
            var dockingWindow = item as DockingWindow;
            // Items that are not docking windows keep only the base preparation, and their tabs
            // get no title, icon or close binding.
            if ((tabItem != null) && (dockingWindow != null))
            {
                // All bindings are one-way: the tab only reflects the window's state and never
                // writes back to it.
                tabItem.BindToProperty(HeaderedContentControl.HeaderProperty, dockingWindow, DockingWindow.TitleProperty, BindingMode.OneWay);
                // The resolved close flag is used so the tab shows the effective closability
                // rather than the raw setting.
                tabItem.BindToProperty(AdvancedTabItem.CanCloseProperty, dockingWindow, DockingWindow.CanCloseResolvedProperty, BindingMode.OneWay);
                tabItem.BindToProperty(AdvancedTabItem.ContextContentTemplateProperty, dockingWindow, ToolWindow.ToolWindowContainerTabContextContentTemplateProperty, BindingMode.OneWay);
                tabItem.BindToProperty(AdvancedTabItem.FlashColorProperty, dockingWindow, DockingWindow.TabFlashColorProperty, BindingMode.OneWay);
                tabItem.BindToProperty(AdvancedTabItem.FlashModeProperty, dockingWindow, DockingWindow.TabFlashModeProperty, BindingMode.OneWay);
                tabItem.BindToProperty(AdvancedTabItem.IconProperty, dockingWindow, DockingWindow.IconProperty, BindingMode.OneWay);
                tabItem.BindToProperty(AdvancedTabItem.IconTemplateProperty, dockingWindow, DockingWindow.IconTemplateProperty, BindingMode.OneWay);
                tabItem.BindToProperty(AdvancedTabItem.TintColorProperty, dockingWindow, DockingWindow.TabTintColorProperty, BindingMode.OneWay);
                tabItem.BindToProperty(ToolTip.TipProperty, dockingWindow, DockingWindow.TabToolTipProperty, BindingMode.OneWay);
            }
        }
    }
}
