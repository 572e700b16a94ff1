/*
 * Static helpers that recolor brushes: TintBrush runs each solid or gradient-stop color of a
 * cloned brush through TintColor. TintColor applies UIColor.Tint and can blend the result back
 * toward the original by the tint's alpha. GetEndColorBrush reduces a linear gradient to a solid
 * brush of its last stop.
 */
using QuaneniaSoftware.UI.Avalonia.Media;
using Avalonia.Media;
namespace QuaneniaSoftware.Internal;
internal abstract class BrushTinter
{
	public static IBrush GetEndColorBrush(IBrush brush)
	{
		// Other brushes, empty gradients and a null last stop come back as the same instance.
		if (brush is ILinearGradientBrush linearGradientBrush && linearGradientBrush.GradientStops.Count > 0)
		{
			IGradientStop lastStop = linearGradientBrush.GradientStops[linearGradientBrush.GradientStops.Count - 1];
			if (lastStop != null)
			{
				return new SolidColorBrush(lastStop.Color, 1.0);
			}
		}
		return brush;
	}

	public static IBrush TintBrush(IBrush brush, global::Avalonia.Media.Color tint, bool blendByAlpha)
	{
		if (brush == null)
		{
			return null;
		}
		// The returned Clone is edited, not the passed brush.
		IBrush val = QuaneniaSoftware.UI.Avalonia.Media.BrushExtensions.Clone(brush, true);
		// With a transparent tint, or a brush that is neither solid nor gradient, the clone comes
		// back unchanged.
		if (tint != global::Avalonia.Media.Colors.Transparent)
		{
			if (val is SolidColorBrush solidColorBrush)
			{
				solidColorBrush.Color = TintColor(solidColorBrush.Color, tint, blendByAlpha);
			}
			else if (val is GradientBrush gradientBrush)
			{
				foreach (global::Avalonia.Media.GradientStop gradientStop in gradientBrush.GradientStops)
				{
					gradientStop.Color = TintColor(gradientStop.Color, tint, blendByAlpha);
				}
			}
		}
		return val;
	}

	public static global::Avalonia.Media.Color TintColor(global::Avalonia.Media.Color color, global::Avalonia.Media.Color tint, bool blendByAlpha)
	{
		UIColor tinted = ColorExtensions.ToUIColor(color).Tint((UIColor)tint);
		if (blendByAlpha)
		{
			// Example: tint alpha 128 gives amount ≈ 0.502; with color alpha 255 and mixed alpha 0
			// the result alpha is 255 − 255 × 0.502 ≈ 127 after the byte cast truncates.
			double amount = tint.A / 255.0;
			UIColor mixed = UIColor.FromMix((UIColor)color, tinted, amount, (ColorInterpolationMode)1);
			mixed.RgbAlpha = (byte)(color.A - (color.A - mixed.RgbAlpha) * amount);
			tinted = (UIColor)mixed.ToRgb();
		}
		return (global::Avalonia.Media.Color)tinted;
	}
}
