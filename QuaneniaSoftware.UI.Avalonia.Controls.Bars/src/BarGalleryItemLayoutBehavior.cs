namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies how a gallery item is laid out among its neighbors.
/// </summary>
public enum BarGalleryItemLayoutBehavior {
	/// <summary>
	/// The item is laid out as a tile.
	/// </summary>
	Default,
	/// <summary>
	/// The item is laid out as a menu item.
	/// </summary>
	MenuItem,
	/// <summary>
	/// The item starts a group of joined items.
	/// </summary>
	GroupStart,
	/// <summary>
	/// The item is inside a group of joined items.
	/// </summary>
	GroupInner,
	/// <summary>
	/// The item ends a group of joined items.
	/// </summary>
	GroupEnd
}
