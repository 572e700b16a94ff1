namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies the parts of a ribbon's layout that a RibbonSerializer reads and writes.
/// </summary>
[System.Flags]
public enum RibbonSerializerOptions {
	/// <summary>
	/// Nothing.
	/// </summary>
	None = 0,
	/// <summary>
	/// The layout mode.
	/// </summary>
	LayoutMode = 1,
	/// <summary>
	/// Whether the ribbon is minimized.
	/// </summary>
	MinimizedState = 2,
	/// <summary>
	/// Whether the quick access toolbar shows labels.
	/// </summary>
	QuickAccessToolBarAllowLabels = 4,
	/// <summary>
	/// The items of the quick access toolbar.
	/// </summary>
	QuickAccessToolBarItems = 8,
	/// <summary>
	/// The location of the quick access toolbar.
	/// </summary>
	QuickAccessToolBarLocation = 16,
	/// <summary>
	/// The mode of the quick access toolbar.
	/// </summary>
	QuickAccessToolBarMode = 32,
	/// <summary>
	/// Every part.
	/// </summary>
	All = LayoutMode | MinimizedState | QuickAccessToolBarAllowLabels | QuickAccessToolBarItems | QuickAccessToolBarLocation | QuickAccessToolBarMode
}
