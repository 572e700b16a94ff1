using Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents a window host whose floating window lives in the canvas of a dock site.
/// </summary>
internal interface DockGuideSource : IWindowHost {

	/// <summary>
	/// Gets the floating window control.
	/// </summary>
	/// <returns>The floating window control, if any.</returns>
	FloatingWindowControl? GetFloatingWindow();

	/// <summary>
	/// Moves the floating window to the specified location in the dock site.
	/// </summary>
	/// <param name="value">The location.</param>
	void SetFloatingPosition(Point value);

}
