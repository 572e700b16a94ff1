namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies where a header item of a ribbon backstage is placed.
/// </summary>
public enum RibbonBackstageHeaderAlignment {
	/// <summary>
	/// The item is placed with the items at the top.
	/// </summary>
	Top,
	/// <summary>
	/// The item is placed with the items at the bottom.
	/// </summary>
	Bottom
}
