using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the splitter between two children of a <see cref="SplitContainer"/>, which resizes them when dragged.
/// </summary>
public class SplitContainerSplitter : SplitterBase {

	/// <summary>
	/// Creates the drag of the splitter: a preview follows the pointer and the children resize when it is released.
	/// </summary>
	/// <returns>The drag, or <see langword="null"/> when the splitter isn't in a split container panel.</returns>
	internal override DragOperation CreateSplitDragProcessor()
		=> (this.Parent is SplitContainerPanel panel) ? new PanelSplitterDrag(panel, this, false, false) : null!;

}
