namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies which variant sizes an item in a toolbar context may use.
/// </summary>
public enum ItemVariantBehavior {
	/// <summary>
	/// Only the large size is used.
	/// </summary>
	AlwaysLarge,
	/// <summary>
	/// Only the medium size is used.
	/// </summary>
	AlwaysMedium,
	/// <summary>
	/// Only the small size is used.
	/// </summary>
	AlwaysSmall,
	/// <summary>
	/// Any size but the large size may be used.
	/// </summary>
	NeverLarge,
	/// <summary>
	/// Any size but the medium size may be used.
	/// </summary>
	NeverMedium,
	/// <summary>
	/// Any size but the small size may be used.
	/// </summary>
	NeverSmall
}
