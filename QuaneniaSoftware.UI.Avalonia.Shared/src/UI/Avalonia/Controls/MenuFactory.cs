using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Creates the menus, menu items and separators that controls show, so that a product can supply its own kinds.
/// </summary>
public class MenuFactory {

	/// <summary>
	/// Gets or sets the factory that controls use.
	/// </summary>
	/// <value>The current <see cref="MenuFactory"/>.</value>
	public static MenuFactory Current { get; set; } = new MenuFactory();

	/// <summary>
	/// Builds an icon control from an icon object and a template.
	/// </summary>
	/// <param name="icon">The icon object.</param>
	/// <param name="template">The template that builds the control.</param>
	/// <returns>The built control, or <c>null</c> if the template built none.</returns>
	protected object? CreateIconControl(object? icon, IDataTemplate template) {
		var control = template.Build(icon);
		if (control is not null)
			control.DataContext = icon;
		return control;
	}

	/// <summary>
	/// Creates a menu flyout holding the items of the specified options.
	/// </summary>
	/// <param name="options">The options, or <c>null</c> for an empty menu.</param>
	/// <returns>The new <see cref="MenuFlyout"/>.</returns>
	public MenuFlyout CreateMenuFlyout(MenuFactoryCreateMenuFlyoutOptions? options) {
		var menuFlyout = this.CreateMenuFlyoutCore();
		if (options?.MenuItems is { } menuItems)
			foreach (var menuItem in menuItems)
				menuFlyout.Items.Add(menuItem);
		return menuFlyout;
	}

	/// <summary>
	/// Creates an empty menu flyout.
	/// </summary>
	/// <returns>The new <see cref="MenuFlyout"/>.</returns>
	protected virtual MenuFlyout CreateMenuFlyoutCore() => new MenuFlyout();

	/// <summary>
	/// Creates a menu item from the specified options.
	/// </summary>
	/// <param name="options">The options, or <c>null</c> for the defaults.</param>
	/// <returns>The new <see cref="MenuItem"/>.</returns>
	public virtual MenuItem CreateMenuItem(MenuFactoryCreateMenuItemOptions? options) {
		options ??= new MenuFactoryCreateMenuItemOptions();
		var menuItem = new MenuItem() {
			Name = options.Name,
			Header = this.ResolveHeaderText(options.Text, options.AllowAccessKey),
			Icon = (options.IconTemplate is { } template) ? this.CreateIconControl(options.Icon, template) : options.Icon,
			Command = options.Command,
			CommandParameter = options.CommandParameter,
			InputGesture = options.InputGesture,
		};
		if (options.IsChecked is bool isChecked) {
			menuItem.ToggleType = options.ToggleType;
			menuItem.IsChecked = isChecked;
		}
		return menuItem;
	}

	/// <summary>
	/// Creates a menu separator.
	/// </summary>
	/// <returns>The new <see cref="Separator"/>.</returns>
	public virtual Separator CreateMenuSeparator() => new Separator();

	/// <summary>
	/// Returns the header text to show for a menu item.
	/// </summary>
	/// <param name="text">The text.</param>
	/// <param name="allowAccessKey">Whether an underscore in the text marks an access key.</param>
	/// <returns>The text, with each underscore doubled when access keys are not allowed so that it shows as it is.</returns>
	protected string? ResolveHeaderText(string? text, bool allowAccessKey)
		=> (allowAccessKey || (text is null)) ? text : text.Replace("_", "__");

}
