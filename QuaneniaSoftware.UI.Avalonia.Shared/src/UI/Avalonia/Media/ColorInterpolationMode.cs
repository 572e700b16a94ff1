namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Specifies the color space in which two colors are mixed.
/// </summary>
public enum ColorInterpolationMode {

	/// <summary>Mixes the red, green, blue and alpha channels.</summary>
	Rgb,

	/// <summary>Mixes hue (along the shorter arc), saturation, lightness and alpha.</summary>
	Hsl,

}
