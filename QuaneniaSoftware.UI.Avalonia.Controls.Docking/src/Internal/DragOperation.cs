using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents the drag of a splitter, which <see cref="UI.Avalonia.Controls.Docking.Primitives.SplitterBase"/> drives.
/// </summary>
internal interface DragOperation {

	/// <summary>
	/// Starts the drag at the specified pointer position.
	/// </summary>
	/// <param name="actualPosition">The position, relative to <see cref="GetHostControl"/>.</param>
	void BeginDrag(Point actualPosition);

	/// <summary>
	/// Ends the drag at the specified pointer position.
	/// </summary>
	/// <param name="actualPosition">The position, relative to <see cref="GetHostControl"/>.</param>
	void EndDrag(Point actualPosition);

	/// <summary>
	/// Returns the control that pointer positions are relative to.
	/// </summary>
	/// <returns>The control.</returns>
	Control GetHostControl();

	/// <summary>
	/// Updates the drag for the specified pointer position.
	/// </summary>
	/// <param name="actualPosition">The position, relative to <see cref="GetHostControl"/>.</param>
	void UpdateDragPosition(Point actualPosition);

}
