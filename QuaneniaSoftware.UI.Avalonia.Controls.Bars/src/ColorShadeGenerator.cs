using System;
using System.Collections.Generic;
using Avalonia.Media;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {

	/// <summary>
	/// A utility class that has the ability to generate color shades based on a specific color.
	/// </summary>
	public static class ColorShadeGenerator {
		
		/// <summary>
		/// Generates a collection of <see cref="NamedColorShade"/> instances that can be shown in a color picker UI.
		/// </summary>
		/// <param name="sourceColor">The source color.</param>
		/// <param name="sourceColorName">The source color's name.</param>
		/// <returns>The generated color shades.</returns>
		public static IList<NamedColorShade> Generate(Color sourceColor, string sourceColorName) {
			#pragma warning disable CS0618 // Type or member is obsolete
			// Always exactly five shades, ordered as the percentages below.
			var result = new NamedColorShade[5];

			var sourceUIColor = UIColor.FromRgb(sourceColor);

			// Negative percentages darken and positive ones lighten.
			int[] percentages;
			if (sourceColor == Colors.White)
				percentages = new[] { -5, -15, -25, -35, -50 }; // For white source, darker shades smoothly deepen into gray
			else if (sourceColor == Colors.Black)
				percentages = new[] { 50, 35, 25, 15, 5 }; // For black source, lighter shades smoothly lighten toward white
			else if (sourceUIColor.IsLight)
				percentages = new[] { -10, -25, -50, -75, -90 };
			else
				percentages = new[] { 80, 60, 40, -25, -50 };

			for (var index = 0; index < 5; index++) {

				// Each shade starts from the source color, so the percentages do not compound.
				var resultColor = UIColor.FromRgb(sourceColor);
				var percentage = percentages[index];

				string shadeText;

				if (percentage < 0) {
					// Scales lightness down: -25 on lightness 0.6 gives 0.6 × 0.75 = 0.45.
					resultColor.HslLightness *= 1d + (percentage / 100d);
					// "P0" formats 0.25 as a whole percentage in the current culture, such as "25
					// %" or "25%".
					shadeText = SR.GetString(SRName.UINamedColorShadeDarkerFormatText, sourceColorName, Math.Abs(percentage / 100d).ToString("P0"));
				}
				else {
					// Moves lightness toward 1 by a share of the remaining gap: 40 on 0.2 gives
					// 0.2 + 0.8 × 0.4 = 0.52.
					resultColor.HslLightness += (1 - resultColor.HslLightness) * (percentage / 100d);
					shadeText = SR.GetString(SRName.UINamedColorShadeLighterFormatText, sourceColorName, (percentage / 100d).ToString("P0"));
				}

				result[index] = new NamedColorShade(resultColor.ToRgb(), shadeText);
			}

			return result;
			#pragma warning restore CS0618 // Type or member is obsolete
		}
	}
}
