using Avalonia.Controls;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides data for events that let handlers change or cancel a menu before it opens.
/// </summary>
public class MenuEventArgs : RoutedEventArgs {

	/// <summary>
	/// Gets or sets whether the menu is not to be opened.
	/// </summary>
	/// <value><c>true</c> to keep the menu closed; otherwise <c>false</c>.</value>
	public bool Cancel { get; set; }

	/// <summary>
	/// Gets or sets the menu that is about to open.
	/// </summary>
	/// <value>The <see cref="MenuFlyout"/> to open, or <c>null</c> for none.</value>
	public MenuFlyout? Menu { get; set; }

}
