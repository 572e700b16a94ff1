using Avalonia;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls;

namespace QuaneniaSoftware.Internal;

internal abstract partial class FloatingWindowHost {

	/// <summary>
	/// Occurs when the pointer moves over the dock site during a drag: the floating window follows it, snapping to the
	/// other floating windows, and the drag controller updates the dock guides.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">An instance of <see cref="PointerEventArgs"/> containing event data.</param>
	private void DockSite_MouseMove(object? sender, PointerEventArgs e) {
		var dockSite = DockSite;
		var floatingWindow = GetFloatingWindowControl();
		if ((dockSite is null) || (floatingWindow is null))
			return;

		var point = e.GetPosition(dockSite);
		var bounds = floatingWindow.LayoutBounds;
		bounds = floatingWindow.GetAdjustedBounds(new Rect(new Point(point.X + this.floatingWindowPointerOrigin.X, point.Y + this.floatingWindowPointerOrigin.Y), bounds.Size), ResizeOperation.Move);
		floatingWindow.Left = bounds.Left;
		floatingWindow.Top = bounds.Top;

		GetDragSource()?.UpdateDragPosition(point);
	}

}
