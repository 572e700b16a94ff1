using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Provides the drag sessions that move native floating windows.
/// </summary>
internal static class SnapHelper {

	/// <summary>
	/// Starts a drag session that moves the specified window with the pointer.
	/// </summary>
	/// <param name="window">The window.</param>
	/// <param name="e">The pointer press that starts the drag.</param>
	/// <param name="pointerDownScreenPosition">The screen position of the press, if known.</param>
	/// <returns>The drag session.</returns>
	public static IDragSession Create(Window window, PointerPressedEventArgs e, PixelPoint? pointerDownScreenPosition)
		=> new WindowDragOperation(window, e, pointerDownScreenPosition);

	/// <summary>
	/// Returns whether snapping is turned off for a drag, which it is while the Alt key is held.
	/// </summary>
	/// <param name="e">The pointer press that starts the drag.</param>
	/// <returns><see langword="true"/> if snapping is off; otherwise, <see langword="false"/>.</returns>
	public static bool IsSnapDisabled(PointerPressedEventArgs e)
		=> (e is not null) && e.KeyModifiers.HasFlag(KeyModifiers.Alt);

}
