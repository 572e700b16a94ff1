using Avalonia;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents a window that other floating windows snap to.
/// </summary>
internal interface ISnapTarget {

	/// <summary>
	/// Gets the bounds of the window.
	/// </summary>
	Rect Bounds { get; }

}
