using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a named color shade.
/// </summary>
public class NamedColorShade {
	/// <summary>
	/// A plain mutable holder with no validation, so the name may be null and either value can
	/// change after construction.
	/// </summary>
	private Color color;
	private string name;

	/// <summary>
	/// Initializes a new instance of the <see cref="NamedColorShade"/> class.
	/// </summary>
	/// <param name="color">The color.</param>
	/// <param name="name">The name.</param>
	public NamedColorShade(Color color, string name) {
		this.Color = color;
		this.Name = name;
	}

	/// <summary>
	/// Gets or sets the color.
	/// </summary>
	/// <value>The color.</value>
	public Color Color {
		get { return this.color; }
		set { this.color = value; }
	}

	/// <summary>
	/// Gets or sets the name.
	/// </summary>
	/// <value>The name.</value>
	public string Name {
		get { return this.name; }
		set { this.name = value; }
	}
}
