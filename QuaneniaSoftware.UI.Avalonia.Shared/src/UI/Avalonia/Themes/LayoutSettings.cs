namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Provides the layout metrics of the current theme, driven by its <see cref="Themes.UserInterfaceDensity"/>.
/// </summary>
public sealed class LayoutSettings {

	private LayoutSettings() {
	}

	/// <summary>
	/// Gets the single instance of this class.
	/// </summary>
	public static LayoutSettings Instance { get; } = new LayoutSettings();

	/// <summary>
	/// Gets the scale unit, the base spacing in pixels: 4 when compact, 6 when normal and 8 when spacious.
	/// </summary>
	public double ScaleUnit => this.UserInterfaceDensity switch {
		UserInterfaceDensity.Compact => 4,
		UserInterfaceDensity.Spacious => 8,
		_ => 6,
	};

	/// <summary>
	/// Gets the density of the current <see cref="ModernTheme"/>, or <see cref="UserInterfaceDensity.Normal"/> when there is none.
	/// </summary>
	public UserInterfaceDensity UserInterfaceDensity
		=> ModernTheme.TryGetCurrent(out var theme) && theme.Definition is { } definition
			? definition.UserInterfaceDensity
			: UserInterfaceDensity.Normal;

	/// <summary>
	/// Returns a length in pixels for the specified number of scale units.
	/// </summary>
	/// <param name="units">The number of scale units.</param>
	/// <returns>The length, <paramref name="units"/> times <see cref="ScaleUnit"/>.</returns>
	public double ScaleDouble(double units) => units * this.ScaleUnit;

}
