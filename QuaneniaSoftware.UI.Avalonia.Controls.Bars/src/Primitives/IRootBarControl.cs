using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents the root control of a bar, such as a <see cref="Ribbon"/> or a <see cref="StandaloneToolBar"/>, which
/// raises the menu events of the controls it holds and opens their context menus.
/// </summary>
public interface IRootBarControl {
	/// <summary>
	/// Notifies the root that the submenu of a menu item is opening.
	/// </summary>
	/// <param name="menuItem">The menu item.</param>
	/// <returns><c>true</c> if the submenu may open; otherwise, <c>false</c>.</returns>
	bool NotifyMenuOpening(BarMenuItem menuItem);

	/// <summary>
	/// Notifies the root that the menu of a popup button is opening.
	/// </summary>
	/// <param name="popupButton">The popup button.</param>
	/// <returns><c>true</c> if the menu may open; otherwise, <c>false</c>.</returns>
	bool NotifyMenuOpening(BarPopupButtonBase popupButton);

	/// <summary>
	/// Opens the context menu for the specified element.
	/// </summary>
	/// <param name="sourceObj">The element for which the context menu was requested.</param>
	/// <returns><c>true</c> if a context menu was opened; otherwise, <c>false</c>.</returns>
	bool OpenContextMenuForElement(Control sourceObj);
}
