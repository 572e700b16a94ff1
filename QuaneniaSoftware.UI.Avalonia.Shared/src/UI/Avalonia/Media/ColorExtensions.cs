using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Provides extension methods for <see cref="Color"/> values.
/// </summary>
public static class ColorExtensions {

	/// <summary>
	/// Returns the <see cref="UIColor"/> of an RGB color.
	/// </summary>
	/// <param name="color">The RGB color.</param>
	/// <returns>The color.</returns>
	public static UIColor ToUIColor(this Color color) => UIColor.FromRgb(color);

}
