using Avalonia;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents a dock target that shows its windows as a group of tabs, onto which windows can be attached.
/// </summary>
internal interface TabGroupTarget : DockTarget, IOrientedElement {

	/// <summary>
	/// Gets the size of the tab panel.
	/// </summary>
	Size TabPanelSize { get; }

	/// <summary>
	/// Gets the side where the tabs are shown.
	/// </summary>
	Dock TabStripPlacement { get; }

	/// <summary>
	/// Returns whether the point lies over the title bar of the group.
	/// </summary>
	/// <param name="point">The point, relative to the group.</param>
	/// <returns><see langword="true"/> if it does; otherwise, <see langword="false"/>.</returns>
	bool IsOverTitleBar(Point point);

	/// <summary>
	/// Returns whether the point lies over the tab strip of the group.
	/// </summary>
	/// <param name="point">The point, relative to the group.</param>
	/// <returns><see langword="true"/> if it does; otherwise, <see langword="false"/>.</returns>
	bool IsOverTabStrip(Point point);

}
