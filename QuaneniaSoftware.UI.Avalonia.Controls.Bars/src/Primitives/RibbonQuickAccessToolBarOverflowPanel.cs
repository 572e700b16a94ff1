using Avalonia;
using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a <see cref="Ribbon"/> quick access toolbar panel dedicated to an overflow popup panel that maintains the child
/// items' orientation, and can set an explicit item spacing that's different from the default item spacing.
/// </summary>
[ToolboxItem(false)]
public class RibbonQuickAccessToolBarOverflowPanel : OverflowingItemsControlOverflowPanel
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonQuickAccessToolBarOverflowPanel"/> class.
	/// </summary>
	public RibbonQuickAccessToolBarOverflowPanel()
	{
		// This spacing replaces the default item spacing, but only for the overflow popup.
		this.ItemSpacing = 2f;
	}
}
