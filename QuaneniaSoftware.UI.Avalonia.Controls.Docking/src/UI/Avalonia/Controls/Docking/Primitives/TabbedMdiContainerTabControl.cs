/*
 * Connects each tab container to the DockingWindow it shows and removes that connection when the
 * container is released. Prepare binds the tab's header, icon, flash, tint, tooltip, close state
 * and context template to the window's properties. Layout kind is the only two-way binding, so the
 * tab can change it on the window. Clear removes every one of those bindings, then writes the
 * tab's last layout kind back to the window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents an <see cref="AdvancedTabControl" /> that hosts the docking windows of a tabbed MDI container.
/// </summary>
public class TabbedMdiContainerTabControl : AdvancedTabControl {
  /// <inheritdoc />
  protected override void ClearContainerForItemOverride(Control element) {
    if (element is AdvancedTabItem container) {
      // Read first, because once LayoutKindProperty is cleared below, the container no longer
      // holds the layout the tab last had.
      var layoutKind = container.LayoutKind;

      container.ClearValue(AdvancedTabItem.HeaderProperty);
      container.ClearValue(AdvancedTabItem.IsReadOnlyProperty);
      container.ClearValue(AdvancedTabItem.LayoutKindProperty);
      container.ClearValue(AdvancedTabItem.IconProperty);
      container.ClearValue(AdvancedTabItem.IconTemplateProperty);
      container.ClearValue(AdvancedTabItem.FlashColorProperty);
      container.ClearValue(AdvancedTabItem.FlashModeProperty);
      container.ClearValue(AdvancedTabItem.TintColorProperty);
      container.ClearValue(ToolTip.TipProperty);
      container.ClearValue(AdvancedTabItem.CanCloseProperty);
      container.ClearValue(AdvancedTabItem.ContextContentTemplateProperty);

      // Gives the window the layout kind captured above, so the window keeps the last layout set
      // through the tab after the two-way binding is gone.
      if (container.DataContext is DockingWindow dockingWindow)
        dockingWindow.TabbedMdiLayoutKind = layoutKind;
    }

    // Runs after the bound values are cleared, so the base cleanup sees a container with no window
    // bindings left.
    base.ClearContainerForItemOverride(element);
  }

  /// <inheritdoc />
  protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
    => new DockingWindowContainerTabItem();

  /// <inheritdoc />
  protected override void PrepareContainerForItemOverride(Control element, object? item, int index) {
    // Base preparation runs first and these bindings are applied after it.
    base.PrepareContainerForItemOverride(element, item, index);

    if (element is AdvancedTabItem container) {
      // A non-DockingWindow item gets none of these bindings.
      var dockingWindow = item as DockingWindow;
      if (dockingWindow != null) {
        container.BindToProperty(AdvancedTabItem.HeaderProperty, dockingWindow, DockingWindow.TitleProperty, BindingMode.OneWay);
        // Only a DocumentWindow has IsReadOnly to bind; for other windows the container keeps its
        // own value.
        if (dockingWindow is DocumentWindow)
          container.BindToProperty(AdvancedTabItem.IsReadOnlyProperty, dockingWindow, DocumentWindow.IsReadOnlyProperty, BindingMode.OneWay);
        // TwoWay, so a layout change made on the tab is stored in the window's
        // TabbedMdiLayoutKind.
        container.BindToProperty(AdvancedTabItem.LayoutKindProperty, dockingWindow, DockingWindow.TabbedMdiLayoutKindProperty, BindingMode.TwoWay);
        container.BindToProperty(AdvancedTabItem.IconProperty, dockingWindow, DockingWindow.IconProperty, BindingMode.OneWay);
        container.BindToProperty(AdvancedTabItem.IconTemplateProperty, dockingWindow, DockingWindow.IconTemplateProperty, BindingMode.OneWay);
        container.BindToProperty(AdvancedTabItem.FlashColorProperty, dockingWindow, DockingWindow.TabFlashColorProperty, BindingMode.OneWay);
        container.BindToProperty(AdvancedTabItem.FlashModeProperty, dockingWindow, DockingWindow.TabFlashModeProperty, BindingMode.OneWay);
        container.BindToProperty(AdvancedTabItem.TintColorProperty, dockingWindow, DockingWindow.TabTintColorProperty, BindingMode.OneWay);
        container.BindToProperty(ToolTip.TipProperty, dockingWindow, DockingWindow.TabToolTipProperty, BindingMode.OneWay);
        container.BindToProperty(AdvancedTabItem.CanCloseProperty, dockingWindow, DockingWindow.CanCloseResolvedProperty, BindingMode.OneWay);
        container.BindToProperty(AdvancedTabItem.ContextContentTemplateProperty, dockingWindow, DockingWindow.TabbedMdiTabContextContentTemplateProperty, BindingMode.OneWay);
      }
    }
  }
}
