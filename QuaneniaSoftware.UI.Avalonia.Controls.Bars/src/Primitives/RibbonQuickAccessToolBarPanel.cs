using Avalonia;
using Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a <see cref="Ribbon"/> quick access toolbar panel, which can arrange buttons in multiple lines.
/// </summary>
public class RibbonQuickAccessToolBarPanel : OverflowingItemsControlPanel
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonQuickAccessToolBarPanel"/> class.
	/// </summary>
	public RibbonQuickAccessToolBarPanel()
	{
	}
}
