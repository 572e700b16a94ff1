namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies when an item in a toolbar context collapses into its parent's overflow area.
/// </summary>
public enum ItemCollapseBehavior {
	/// <summary>
	/// The item collapses when its parent runs out of room.
	/// </summary>
	Default,
	/// <summary>
	/// The item is always collapsed.
	/// </summary>
	Always,
	/// <summary>
	/// The item never collapses.
	/// </summary>
	Never
}
