using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using Avalonia.Controls.Templates;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls {
/// <summary>
/// Represents a <see cref="MenuFactory"/> that handles constructing bars menu instances.
/// </summary>
public class BarsMenuFactory : MenuFactory {

	/// <summary>
	/// Creates and returns a new <see cref="MenuFlyout"/> instance.
	/// </summary>
	/// <returns>A new <see cref="MenuFlyout"/> instance.</returns>
	protected override MenuFlyout CreateMenuFlyoutCore() => new BarMenuFlyout();

	/// <summary>
	/// Creates and returns a new <see cref="MenuItem"/> instance using the specified options.
	/// </summary>
	/// <param name="options">
	/// The <see cref="MenuFactoryCreateMenuItemOptions"/> instance that contains the options for configuring the menu item to create.
	/// </param>
	/// <returns>
	/// A <see cref="MenuItem"/> instance.
	/// </returns>
	/// <remarks>
	/// If <paramref name="options"/>.<see cref="MenuFactoryCreateMenuItemOptions.ToggleType"/> is <see cref="MenuItemToggleType.Indeterminate"/>,
	/// none of the <see cref="MenuFactoryCreateMenuItemOptions.IsChecked"/> values will be applied when the returned
	/// <see cref="MenuItem"/> is updated.
	/// </remarks>
	public override MenuItem CreateMenuItem(MenuFactoryCreateMenuItemOptions? options)
	{
		// Set defaults
		options ??= new MenuFactoryCreateMenuItemOptions();
		// The name is used both as the control name and, when it has visible text, as the bar item
		// key.
		string? name = options.Name;
		
		var menuItem = new BarMenuItem() {
			Name = name,
			Command = options.Command,
			CommandParameter = options.CommandParameter,
			Label = this.ResolveHeaderText(options.Text, options.AllowAccessKey),
			InputGesture = options.InputGesture,
			SmallIcon = (options.IconTemplate is IDataTemplate template) ? this.CreateIconControl(options.Icon, template) : options.Icon,
		};
		// A blank or whitespace-only name leaves Key at its default rather than setting an empty
		// key.
		if (!string.IsNullOrWhiteSpace(name)) menuItem.Key = name;
		// The toggle type is applied only when IsChecked has a value, so an item with a null check
		// state never becomes a toggle.
		if (options.IsChecked is bool isChecked) {
			menuItem.IsChecked = isChecked;
			menuItem.ToggleType = options.ToggleType;
		}

		return menuItem;
	}

	/// <summary>
	/// Creates and returns a new <see cref="Separator"/> instance using the specified options.
	/// </summary>
	/// <returns>A <see cref="Separator"/> instance.</returns>
	public override Separator CreateMenuSeparator() => new BarSeparator();

}

}
