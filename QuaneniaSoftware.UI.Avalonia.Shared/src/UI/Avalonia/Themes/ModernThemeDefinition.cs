namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Defines the settings of a <see cref="ModernTheme"/>.
/// </summary>
public class ModernThemeDefinition {

	/// <summary>
	/// Gets or sets the density of the user interface.
	/// </summary>
	public UserInterfaceDensity UserInterfaceDensity { get; set; }

}
