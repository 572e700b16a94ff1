namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Specifies the kind of a tab in an <see cref="AdvancedTabControl"/>, which decides where it is laid out.
/// </summary>
public enum TabLayoutKind {

	/// <summary>
	/// A normal tab.
	/// </summary>
	Normal,

	/// <summary>
	/// A pinned tab, laid out before the normal tabs.
	/// </summary>
	Pinned,

	/// <summary>
	/// A preview tab, laid out after the normal tabs.
	/// </summary>
	Preview,

}
