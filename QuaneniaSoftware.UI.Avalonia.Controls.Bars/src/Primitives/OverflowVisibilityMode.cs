namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Specifies how an item is shown depending on whether its items control overflows.
/// </summary>
public enum OverflowVisibilityMode {
	/// <summary>
	/// The item keeps its own visibility.
	/// </summary>
	Default,
	/// <summary>
	/// The item is visible only while the items control overflows.
	/// </summary>
	VisibleWhenOverflowed,
	/// <summary>
	/// The item is hidden while the items control overflows.
	/// </summary>
	CollapsedWhenOverflowed,
	/// <summary>
	/// The item is never visible.
	/// </summary>
	NeverVisible
}
