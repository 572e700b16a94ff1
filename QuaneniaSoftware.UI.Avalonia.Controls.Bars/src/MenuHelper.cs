using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Provides helper methods for working with context menus.
/// </summary>
internal abstract class MenuHelper {

	/// <summary>
	/// Creates a <see cref="BarMenuFlyout"/>.
	/// </summary>
	/// <param name="rootBarControl">The root <see cref="Primitives.IRootBarControl"/> to assign to the menu.</param>
	/// <param name="placementMode">The menu <see cref="PlacementMode"/>.</param>
	/// <returns>The created <see cref="BarMenuFlyout"/>.</returns>
	public static BarMenuFlyout CreateBarMenuFlyout(Primitives.IRootBarControl rootBarControl, PlacementMode? placementMode = null) {
		BarMenuFlyout menu = new BarMenuFlyout();
		if (placementMode != null)
			menu.Placement = (PlacementMode)placementMode;
		// The flyout is linked to its root bar control here so that items shown in it can find
		// that root.
		BarControlService.SetRootBarControl(menu, rootBarControl);
		return menu;
	}

	/// <summary>
	/// Creates a <see cref="BarMenuHeading"/>.
	/// </summary>
	/// <param name="headingText">The heading text.</param>
	/// <returns>The created <see cref="BarMenuHeading"/>.</returns>
	public static BarMenuHeading CreateBarMenuHeading(string headingText) {
		BarMenuHeading result = new BarMenuHeading(headingText);
		// Generated entries opt out of context menus, and FindContextMenuTarget then stops at them
		// and returns null.
		BarControlService.SetAllowContextMenu(result, false);
		return result;
	}

	/// <summary>
	/// Creates a <see cref="BarMenuItem"/>.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <param name="label">The label.</param>
	/// <param name="command">The <see cref="ICommand"/> to assign.</param>
	/// <param name="commandParameter">The command parameter to assign.</param>
	/// <param name="isChecked">A value indicating whether the menu item is checked.</param>
	/// <returns>The created <see cref="BarMenuItem"/>.</returns>
	public static BarMenuItem CreateBarMenuItem(string key, string label, ICommand command = null, object commandParameter = null, bool? isChecked = null) {
		BarMenuItem result = new BarMenuItem(label);
		if (!string.IsNullOrEmpty(key))
			result.Key = key;
		if (commandParameter != null)
			result.CommandParameter = commandParameter;
		if (command != null)
			result.Command = command;
		if (isChecked is not null)
			result.IsChecked = isChecked.Value;
		BarControlService.SetAllowContextMenu(result, false);
		return result;
	}

	/// <summary>
	/// Creates a <see cref="BarMenuSeparator"/>.
	/// </summary>
	/// <returns>The created <see cref="BarMenuSeparator"/>.</returns>
	public static BarMenuSeparator CreateBarMenuSeparator() {
		BarMenuSeparator result = new BarMenuSeparator();
		BarControlService.SetAllowContextMenu(result, false);
		return result;
	}

	/// <summary>
	/// Finds the context menu target.
	/// </summary>
	/// <param name="obj">The object to directly search first.</param>
	/// <returns>The context menu target.</returns>
	public static Control FindContextMenuTarget(global::Avalonia.Visual obj) {
		// The walk runs up the visual tree from obj and returns the first element that can own a
		// context menu, or null.
		while (obj is not null) {

			// Stop when context menus are not allowed
			if (!BarControlService.GetAllowContextMenu(obj))
				return null;

			// External header
			if (obj is Primitives.ExternalHeaderPresenter externalHeaderPresenter)
				return externalHeaderPresenter.SourceElement;

			// An entire RibbonGroup can be the target
			if (obj is RibbonGroup ribbonGroup)
				return ribbonGroup;

			// Elements outside of a control template
			if (obj.TemplatedParent is null) {
				// Headers get special support
				if (obj.GetVisualParent() is ContentPresenter contentPresenter) {
					obj = contentPresenter.Parent as global::Avalonia.Visual;
					continue;
				}
				else {
					// Gallery Item
					if (obj.FindAncestorOfType<BarGalleryItem>(false) is BarGalleryItem galleryItem)
						return galleryItem;

					// Non-control visuals return null rather than continuing the walk.
					return obj as Control;
				}
			}

			// Look up the visual tree for more context
			obj = obj?.GetVisualParent();
		}

		// No element found
		return null;
	}
}
