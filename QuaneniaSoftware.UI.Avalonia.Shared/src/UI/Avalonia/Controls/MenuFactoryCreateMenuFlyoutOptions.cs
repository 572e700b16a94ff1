using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Holds the options for creating a menu flyout with <see cref="MenuFactory.CreateMenuFlyout"/>.
/// </summary>
public class MenuFactoryCreateMenuFlyoutOptions {

	/// <summary>
	/// Gets or sets the items to add to the menu.
	/// </summary>
	/// <value>The menu items and separators, or <c>null</c> for none.</value>
	public IEnumerable<Control>? MenuItems { get; set; }

}
