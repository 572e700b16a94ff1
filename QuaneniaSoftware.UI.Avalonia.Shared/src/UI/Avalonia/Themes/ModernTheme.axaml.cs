using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// The shared theme of the control libraries: the one <see cref="Styles"/> object an application adds (after its base theme, such as Fluent)
/// to get the shared control themes and theme resources.
/// </summary>
public class ModernTheme : Styles {

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	/// <param name="serviceProvider">The XAML service provider, if any.</param>
	public ModernTheme(IServiceProvider? serviceProvider = null) {
		AvaloniaXamlLoader.Load(serviceProvider, this);
	}

	/// <summary>
	/// Gets or sets the settings of the theme, such as its user interface density.
	/// </summary>
	public ModernThemeDefinition? Definition { get; set; }

	/// <summary>
	/// Finds the <see cref="ModernTheme"/> among the styles of the current application.
	/// </summary>
	/// <param name="theme">The theme found, or <see langword="null"/>.</param>
	/// <returns><see langword="true"/> if the application uses a <see cref="ModernTheme"/>; otherwise, <see langword="false"/>.</returns>
	public static bool TryGetCurrent([NotNullWhen(true)] out ModernTheme? theme) {
		theme = Application.Current is { } application ? Find(application.Styles) : null;
		return theme is not null;
	}

	private static ModernTheme? Find(IEnumerable<IStyle> styles) {
		foreach (var style in styles) {
			if (style is ModernTheme theme)
				return theme;
			if (style is Styles nested && Find(nested) is { } found)
				return found;
		}
		return null;
	}

}
