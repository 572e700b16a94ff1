using Avalonia;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents a pointer drag that moves a window.
/// </summary>
internal interface IDragSession : IDisposable {

	/// <summary>
	/// Gets a value indicating whether the drag was canceled.
	/// </summary>
	bool Canceled { get; }

	/// <summary>
	/// Gets the screen position of the pointer.
	/// </summary>
	PixelPoint? CurrentPointerScreenPosition { get; }

	/// <summary>
	/// Gets or sets the screen position of the window.
	/// </summary>
	PixelPoint? CurrentWindowScreenPosition { get; set; }

	/// <summary>
	/// Gets a value indicating whether a Ctrl key is down.
	/// </summary>
	bool IsCtrlKeyDown { get; }

	/// <summary>
	/// Gets a value indicating whether a Shift key is down.
	/// </summary>
	bool IsShiftKeyDown { get; }

	/// <summary>
	/// Adds a callback that is invoked when the drag ends.
	/// </summary>
	/// <param name="callback">The callback.</param>
	/// <returns>This session.</returns>
	IDragSession OnDragComplete(Action<IDragSession> callback);

	/// <summary>
	/// Adds a callback that is invoked when the window moves.
	/// </summary>
	/// <param name="callback">The callback.</param>
	/// <returns>This session.</returns>
	IDragSession OnDragMove(Action<IDragSession> callback);

}
