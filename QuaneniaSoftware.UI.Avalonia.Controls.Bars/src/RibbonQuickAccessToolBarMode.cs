namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies whether the quick access toolbar of a ribbon is shown.
/// </summary>
public enum RibbonQuickAccessToolBarMode {
	/// <summary>
	/// There is no quick access toolbar.
	/// </summary>
	None,
	/// <summary>
	/// The quick access toolbar is visible.
	/// </summary>
	Visible,
	/// <summary>
	/// The quick access toolbar is hidden, and can be shown by the user.
	/// </summary>
	Hidden,
	/// <summary>
	/// The quick access toolbar is hidden, and cannot be shown by the user.
	/// </summary>
	Disabled
}
