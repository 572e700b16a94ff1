using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Represents a color with an HSL (hue, saturation, lightness) view and an RGB view.
/// </summary>
public struct UIColor {

	private double hue;
	private double saturation;
	private double lightness;

	/// <summary>
	/// Gets or sets the hue, in degrees from 0 up to 360.
	/// </summary>
	public double HslHue {
		readonly get => this.hue;
		set {
			var h = double.IsNaN(value) ? 0 : value % 360.0;
			this.hue = h < 0 ? h + 360.0 : h;
		}
	}

	/// <summary>
	/// Gets or sets the lightness, from 0 (black) to 1 (white).
	/// </summary>
	public double HslLightness {
		readonly get => this.lightness;
		set => this.lightness = Clamp01(value);
	}

	/// <summary>
	/// Gets or sets the saturation, from 0 (gray) to 1.
	/// </summary>
	public double HslSaturation {
		readonly get => this.saturation;
		set => this.saturation = Clamp01(value);
	}

	/// <summary>
	/// Gets whether the color is light, that is, its perceived brightness is at least half.
	/// </summary>
	public readonly bool IsLight {
		get {
			var rgb = this.ToRgb();
			return (0.299 * rgb.R + 0.587 * rgb.G + 0.114 * rgb.B) >= 127.5;
		}
	}

	/// <summary>
	/// Gets or sets the alpha channel, from 0 (transparent) to 255 (opaque).
	/// </summary>
	public byte RgbAlpha { readonly get; set; }

	/// <summary>
	/// Returns the mix of two colors.
	/// </summary>
	/// <param name="color1">The first color.</param>
	/// <param name="color2">The second color.</param>
	/// <param name="amount">The share of <paramref name="color2"/>, from 0 (all <paramref name="color1"/>) to 1 (all <paramref name="color2"/>).</param>
	/// <param name="mode">The color space in which to mix.</param>
	/// <returns>The mixed color.</returns>
	public static UIColor FromMix(UIColor color1, UIColor color2, double amount, ColorInterpolationMode mode) {
		amount = Clamp01(amount);
		var alpha = (byte)Math.Round(color1.RgbAlpha + (color2.RgbAlpha - color1.RgbAlpha) * amount);

		if (mode == ColorInterpolationMode.Hsl) {
			// A gray has no hue of its own, so it takes the other color's hue.
			var hue1 = color1.saturation == 0 ? color2.hue : color1.hue;
			var hue2 = color2.saturation == 0 ? hue1 : color2.hue;
			var delta = hue2 - hue1;
			if (delta > 180)
				delta -= 360;
			else if (delta < -180)
				delta += 360;

			return new UIColor {
				HslHue = hue1 + delta * amount,
				HslSaturation = color1.saturation + (color2.saturation - color1.saturation) * amount,
				HslLightness = color1.lightness + (color2.lightness - color1.lightness) * amount,
				RgbAlpha = alpha,
			};
		}

		var rgb1 = color1.ToRgb();
		var rgb2 = color2.ToRgb();
		return FromRgb(Color.FromArgb(alpha, Mix(rgb1.R, rgb2.R, amount), Mix(rgb1.G, rgb2.G, amount), Mix(rgb1.B, rgb2.B, amount)));
	}

	/// <summary>
	/// Returns the <see cref="UIColor"/> of an RGB color.
	/// </summary>
	/// <param name="color">The RGB color.</param>
	/// <returns>The color.</returns>
	public static UIColor FromRgb(Color color) {
		var r = color.R / 255.0;
		var g = color.G / 255.0;
		var b = color.B / 255.0;
		var max = Math.Max(r, Math.Max(g, b));
		var min = Math.Min(r, Math.Min(g, b));
		var l = (max + min) / 2;
		double h = 0, s = 0;
		var d = max - min;
		if (d > 0) {
			s = l > 0.5 ? d / (2 - max - min) : d / (max + min);
			if (max == r)
				h = (g - b) / d + (g < b ? 6 : 0);
			else if (max == g)
				h = (b - r) / d + 2;
			else
				h = (r - g) / d + 4;
			h *= 60;
		}

		return new UIColor { HslHue = h, HslSaturation = s, HslLightness = l, RgbAlpha = color.A };
	}

	/// <summary>
	/// Returns this color tinted with another: the hue and saturation of <paramref name="tint"/>, with the lightness and alpha of this color.
	/// </summary>
	/// <param name="tint">The tint color.</param>
	/// <returns>The tinted color.</returns>
	public readonly UIColor Tint(UIColor tint) => new UIColor {
		HslHue = tint.hue,
		HslSaturation = tint.saturation,
		HslLightness = this.lightness,
		RgbAlpha = this.RgbAlpha,
	};

	/// <summary>
	/// Returns the RGB color.
	/// </summary>
	/// <returns>The RGB color.</returns>
	public readonly Color ToRgb() {
		double r, g, b;
		if (this.saturation == 0) {
			r = g = b = this.lightness;
		}
		else {
			var q = this.lightness < 0.5 ? this.lightness * (1 + this.saturation) : this.lightness + this.saturation - this.lightness * this.saturation;
			var p = 2 * this.lightness - q;
			var h = this.hue / 360.0;
			r = HueToRgb(p, q, h + 1.0 / 3);
			g = HueToRgb(p, q, h);
			b = HueToRgb(p, q, h - 1.0 / 3);
		}

		return Color.FromArgb(this.RgbAlpha, ToByte(r), ToByte(g), ToByte(b));
	}

	/// <summary>Converts an RGB color to a <see cref="UIColor"/>.</summary>
	/// <param name="color">The RGB color.</param>
	public static explicit operator UIColor(Color color) => FromRgb(color);

	/// <summary>Converts a <see cref="UIColor"/> to an RGB color.</summary>
	/// <param name="color">The color.</param>
	public static explicit operator Color(UIColor color) => color.ToRgb();

	private static double Clamp01(double value) => double.IsNaN(value) ? 0 : Math.Max(0, Math.Min(1, value));

	private static double HueToRgb(double p, double q, double t) {
		if (t < 0)
			t += 1;
		if (t > 1)
			t -= 1;
		if (t < 1.0 / 6)
			return p + (q - p) * 6 * t;
		if (t < 0.5)
			return q;
		if (t < 2.0 / 3)
			return p + (q - p) * (2.0 / 3 - t) * 6;
		return p;
	}

	private static byte Mix(byte a, byte b, double amount) => (byte)Math.Round(a + (b - a) * amount);

	private static byte ToByte(double value) => (byte)Math.Round(Clamp01(value) * 255);

}
