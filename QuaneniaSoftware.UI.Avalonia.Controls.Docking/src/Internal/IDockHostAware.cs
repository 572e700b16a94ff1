using Avalonia;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents a window host whose floating window is a native window.
/// </summary>
internal interface IDockHostAware {

	/// <summary>
	/// Moves the window to the specified screen position.
	/// </summary>
	/// <param name="position">The position, in screen pixels.</param>
	void MoveWindowTo(PixelPoint position);

}
