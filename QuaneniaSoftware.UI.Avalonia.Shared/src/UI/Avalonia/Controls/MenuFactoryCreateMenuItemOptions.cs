using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Holds the options for creating a menu item with <see cref="MenuFactory.CreateMenuItem"/>.
/// </summary>
public class MenuFactoryCreateMenuItemOptions {

	/// <summary>
	/// Gets or sets whether an underscore in <see cref="Text"/> marks an access key.
	/// </summary>
	/// <value><c>true</c> if underscores mark access keys; otherwise they are shown as they are. The default is <c>true</c>.</value>
	public bool AllowAccessKey { get; set; } = true;

	/// <summary>
	/// Gets or sets the command that the item invokes.
	/// </summary>
	public ICommand? Command { get; set; }

	/// <summary>
	/// Gets or sets the parameter passed to <see cref="Command"/>.
	/// </summary>
	public object? CommandParameter { get; set; }

	/// <summary>
	/// Gets or sets the icon, or the data that <see cref="IconTemplate"/> builds the icon from.
	/// </summary>
	public object? Icon { get; set; }

	/// <summary>
	/// Gets or sets the template that builds the icon from <see cref="Icon"/>.
	/// </summary>
	public IDataTemplate? IconTemplate { get; set; }

	/// <summary>
	/// Gets or sets the key gesture shown by the item.
	/// </summary>
	public KeyGesture? InputGesture { get; set; }

	/// <summary>
	/// Gets or sets whether the item is checked, or <c>null</c> for an item that is not a toggle.
	/// </summary>
	public bool? IsChecked { get; set; }

	/// <summary>
	/// Gets or sets the name of the item.
	/// </summary>
	public string? Name { get; set; }

	/// <summary>
	/// Gets or sets the object that the item acts on.
	/// </summary>
	public object? Owner { get; set; }

	/// <summary>
	/// Gets or sets the text of the item.
	/// </summary>
	public string? Text { get; set; }

	/// <summary>
	/// Gets or sets the kind of toggle the item is when <see cref="IsChecked"/> has a value.
	/// </summary>
	/// <value>A <see cref="MenuItemToggleType"/> value. The default is <see cref="MenuItemToggleType.CheckBox"/>.</value>
	public MenuItemToggleType ToggleType { get; set; } = MenuItemToggleType.CheckBox;

}
