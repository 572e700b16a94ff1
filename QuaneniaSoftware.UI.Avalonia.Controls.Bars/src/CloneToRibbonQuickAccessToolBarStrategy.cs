namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies what is cloned when an element is added to the quick access toolbar.
/// </summary>
public enum CloneToRibbonQuickAccessToolBarStrategy {
	/// <summary>
	/// Nothing is cloned.
	/// </summary>
	None,
	/// <summary>
	/// The element itself is cloned.
	/// </summary>
	Self,
	/// <summary>
	/// The items control that holds the element is cloned.
	/// </summary>
	Parent
}
