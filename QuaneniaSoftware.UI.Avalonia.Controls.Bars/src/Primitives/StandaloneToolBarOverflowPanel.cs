using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Arranges overflowed standalone toolbar items horizontally, in a single row in a <see cref="StandaloneToolBarOverflowButton" />.
	/// </summary>
	[ToolboxItem(false)]
	public class StandaloneToolBarOverflowPanel : OverflowingItemsControlOverflowPanel
	{
	}
}
