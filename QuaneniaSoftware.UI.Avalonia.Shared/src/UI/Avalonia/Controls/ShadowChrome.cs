using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a decorator that draws an elevation-based drop shadow around its child.
/// </summary>
/// <remarks>
/// The shadow is drawn outside the child's bounds, so a <see cref="global::Avalonia.Layout.Layoutable.Margin"/> of <see cref="GetShadowThickness"/>
/// leaves room for it, for example inside a popup.
/// </remarks>
public class ShadowChrome : Decorator {

	/// <summary>
	/// The angle, in degrees counterclockwise from the positive x-axis, in which the light casts the shadow.
	/// </summary>
	internal const double ShadowAngle = 270.0;

	/// <summary>
	/// Identifies the <see cref="Elevation"/> property.
	/// </summary>
	public static readonly StyledProperty<int> ElevationProperty = AvaloniaProperty.Register<ShadowChrome, int>(nameof(Elevation), 4);

	/// <summary>
	/// Identifies the <see cref="IsShadowEnabled"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsShadowEnabledProperty = AvaloniaProperty.Register<ShadowChrome, bool>(nameof(IsShadowEnabled), true);

	/// <summary>
	/// Identifies the <see cref="ShadowColor"/> property.
	/// </summary>
	public static readonly StyledProperty<Color> ShadowColorProperty = AvaloniaProperty.Register<ShadowChrome, Color>(nameof(ShadowColor), Colors.Black);

	/// <summary>
	/// Identifies the <see cref="ShadowOpacity"/> property.
	/// </summary>
	public static readonly StyledProperty<double> ShadowOpacityProperty = AvaloniaProperty.Register<ShadowChrome, double>(nameof(ShadowOpacity), 0.3);

	static ShadowChrome() {
		AffectsRender<ShadowChrome>(ElevationProperty, IsShadowEnabledProperty, ShadowColorProperty, ShadowOpacityProperty);
	}

	/// <summary>
	/// Gets or sets the elevation, which sets the shadow's depth and blur.
	/// </summary>
	/// <value>The elevation; <c>0</c> draws no shadow. The default is <c>4</c>.</value>
	public int Elevation {
		get => this.GetValue(ElevationProperty);
		set => this.SetValue(ElevationProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the shadow is drawn.
	/// </summary>
	/// <value><c>true</c> to draw the shadow; otherwise <c>false</c>. The default is <c>true</c>.</value>
	public bool IsShadowEnabled {
		get => this.GetValue(IsShadowEnabledProperty);
		set => this.SetValue(IsShadowEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets the color of the shadow.
	/// </summary>
	public Color ShadowColor {
		get => this.GetValue(ShadowColorProperty);
		set => this.SetValue(ShadowColorProperty, value);
	}

	/// <summary>
	/// Gets or sets the opacity of the shadow.
	/// </summary>
	/// <value>The opacity, from <c>0</c> to <c>1</c>. The default is <c>0.3</c>.</value>
	public double ShadowOpacity {
		get => this.GetValue(ShadowOpacityProperty);
		set => this.SetValue(ShadowOpacityProperty, value);
	}

	/// <summary>
	/// Gets the thickness that a shadow of the specified angle and elevation covers outside the element's bounds.
	/// </summary>
	/// <param name="angle">The angle, in degrees counterclockwise from the positive x-axis, in which the shadow is cast.</param>
	/// <param name="elevation">The elevation.</param>
	/// <returns>The <see cref="Thickness"/> the shadow covers on each side.</returns>
	public static Thickness GetShadowThickness(double angle, int elevation) {
		var (offset, blur) = GetShadowMetrics(angle, elevation);
		return new Thickness(
			Math.Max(0, blur - offset.X),
			Math.Max(0, blur - offset.Y),
			Math.Max(0, blur + offset.X),
			Math.Max(0, blur + offset.Y));
	}

	private static (Vector Offset, double Blur) GetShadowMetrics(double angle, int elevation) {
		// The shadow is cast half the elevation away from the element and blurred over the whole elevation;
		// screen y grows downward, so an angle of 270 casts the shadow below.
		var radians = angle * Math.PI / 180.0;
		var depth = Math.Max(0, elevation) / 2.0;
		return (new Vector(Math.Round(depth * Math.Cos(radians), 2), Math.Round(-depth * Math.Sin(radians), 2)), Math.Max(0, elevation));
	}

	/// <inheritdoc/>
	public override void Render(DrawingContext context) {
		if (this.IsShadowEnabled && (this.Elevation > 0) && (this.Child is { } child)) {
			var (offset, blur) = GetShadowMetrics(ShadowAngle, this.Elevation);
			var color = this.ShadowColor;
			var shadow = new BoxShadow() {
				OffsetX = offset.X,
				OffsetY = offset.Y,
				Blur = blur,
				Color = Color.FromArgb((byte)Math.Round(color.A * Math.Clamp(this.ShadowOpacity, 0, 1)), color.R, color.G, color.B),
			};
			var cornerRadius = (child as Border)?.CornerRadius ?? default;
			context.DrawRectangle(null, null, new RoundedRect(child.Bounds, cornerRadius), new BoxShadows(shadow));
		}
		base.Render(context);
	}

}
