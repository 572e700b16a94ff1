namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies the size of an item whose layout changes as its container runs out of room; the values are ordered, so a larger value is a larger size.
/// </summary>
public enum VariantSize {
	/// <summary>
	/// No size: the item is not shown.
	/// </summary>
	None,
	/// <summary>
	/// The item is hidden.
	/// </summary>
	Hidden,
	/// <summary>
	/// The size is not supported by the item.
	/// </summary>
	Unsupported,
	/// <summary>
	/// The item is collapsed, for example into an overflow menu or a drop-down button.
	/// </summary>
	Collapsed,
	/// <summary>
	/// The small size, typically an icon without a label.
	/// </summary>
	Small,
	/// <summary>
	/// The medium size, typically a small icon with a label.
	/// </summary>
	Medium,
	/// <summary>
	/// The large size, typically a large icon above a label.
	/// </summary>
	Large,
	/// <summary>
	/// The size is taken from the parent group.
	/// </summary>
	Inherit
}
