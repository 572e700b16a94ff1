namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies where the quick access toolbar of a ribbon is placed.
/// </summary>
public enum RibbonQuickAccessToolBarLocation {
	/// <summary>
	/// Above the ribbon.
	/// </summary>
	Above,
	/// <summary>
	/// Above the tab row, in the window's title bar when one can host it.
	/// </summary>
	AboveTabRow,
	/// <summary>
	/// Below the ribbon.
	/// </summary>
	Below
}
