namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Specifies what an <see cref="AdvancedTabControl"/> does when its tabs don't fit.
/// </summary>
public enum TabOverflowBehavior {

	/// <summary>
	/// The tabs shrink down to their minimum extent.
	/// </summary>
	Shrink,

	/// <summary>
	/// The tabs scroll, with scroll buttons.
	/// </summary>
	Scroll,

	/// <summary>
	/// The tabs scroll, with scroll buttons and a menu that lists them.
	/// </summary>
	ScrollWithMenu,

	/// <summary>
	/// The tabs that don't fit are reached from a menu that lists them.
	/// </summary>
	Menu,

	/// <summary>
	/// The tabs shrink, and a menu lists them.
	/// </summary>
	ShrinkWithMenu,

}
