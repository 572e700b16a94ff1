using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a bar items control whose items that do not fit move to an overflow panel.
/// </summary>
public interface IOverflowingBarItemsControl : IOverflowingItemsControl, IOrientedElement {
	/// <summary>
	/// Gets a value indicating whether items have overflowed.
	/// </summary>
	bool IsOverflowed { get; }

	/// <summary>
	/// Gets the spacing between items.
	/// </summary>
	double ItemSpacing { get; }
}
