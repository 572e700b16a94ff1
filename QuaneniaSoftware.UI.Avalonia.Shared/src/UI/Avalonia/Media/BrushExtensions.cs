using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Provides extension methods for <see cref="IBrush"/> objects.
/// </summary>
public static class BrushExtensions {

	/// <summary>
	/// Returns a mutable copy of a solid color or gradient brush, so it can be recolored without changing the original.
	/// </summary>
	/// <param name="brush">The brush.</param>
	/// <param name="deep"><see langword="true"/> to copy the gradient stops too; <see langword="false"/> to share them.</param>
	/// <returns>The copy; any other kind of brush is returned as is.</returns>
	public static IBrush Clone(this IBrush brush, bool deep) {
		switch (brush) {
			case null:
				return null!;
			case ISolidColorBrush solid:
				return CopyCommon(solid, new SolidColorBrush(solid.Color));
			case ILinearGradientBrush linear:
				return CopyGradient(linear, new LinearGradientBrush { StartPoint = linear.StartPoint, EndPoint = linear.EndPoint }, deep);
			case IRadialGradientBrush radial:
				return CopyGradient(radial, new RadialGradientBrush {
					Center = radial.Center,
					GradientOrigin = radial.GradientOrigin,
					RadiusX = radial.RadiusX,
					RadiusY = radial.RadiusY,
				}, deep);
			case IConicGradientBrush conic:
				return CopyGradient(conic, new ConicGradientBrush { Center = conic.Center, Angle = conic.Angle }, deep);
			default:
				return brush;
		}
	}

	private static T CopyCommon<T>(IBrush source, T target) where T : Brush {
		target.Opacity = source.Opacity;
		target.TransformOrigin = source.TransformOrigin;
		if (source.Transform is { } transform)
			target.Transform = new ImmutableTransform(transform.Value);
		return target;
	}

	private static T CopyGradient<T>(IGradientBrush source, T target, bool deep) where T : GradientBrush {
		CopyCommon(source, target);
		target.SpreadMethod = source.SpreadMethod;
		foreach (var stop in source.GradientStops) {
			if (!deep && stop is GradientStop shared)
				target.GradientStops.Add(shared);
			else
				target.GradientStops.Add(new GradientStop(stop.Color, stop.Offset));
		}
		return target;
	}

}
