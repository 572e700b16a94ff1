using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides focus and coordinate helper methods for <see cref="TopLevel"/> objects.
/// </summary>
public static class TopLevelExtensions {

	/// <summary>
	/// Gets the element that has the keyboard focus within the top level.
	/// </summary>
	/// <param name="topLevel">The top level.</param>
	/// <returns>The focused <see cref="IInputElement"/>, or <c>null</c> if there is none.</returns>
	public static IInputElement? GetFocusedElement(this TopLevel topLevel)
		=> topLevel.FocusManager?.GetFocusedElement();

	/// <summary>
	/// Gets, on the UI thread, the element that has the keyboard focus within the top level.
	/// </summary>
	/// <param name="topLevel">The top level, or <c>null</c>.</param>
	/// <returns>The focused <see cref="IInputElement"/>, or <c>null</c> if there is none.</returns>
	public static async Task<IInputElement?> GetFocusedElementAsync(this TopLevel? topLevel) {
		if (topLevel is null)
			return null;
		return await Dispatcher.UIThread.InvokeAsync(() => topLevel.GetFocusedElement());
	}

	/// <summary>
	/// Converts a size in device-independent units to screen pixels.
	/// </summary>
	/// <param name="topLevel">The top level whose scaling is used.</param>
	/// <param name="size">The size in device-independent units.</param>
	/// <returns>The size in screen pixels.</returns>
	public static PixelSize SizeToScreen(this TopLevel topLevel, Size size)
		=> PixelSize.FromSize(size, topLevel.RenderScaling);

	/// <summary>
	/// Converts a vector in device-independent units to screen pixels.
	/// </summary>
	/// <param name="topLevel">The top level whose scaling is used.</param>
	/// <param name="vector">The vector in device-independent units.</param>
	/// <returns>The vector in screen pixels.</returns>
	public static PixelVector VectorToScreen(this TopLevel topLevel, Vector vector)
		=> new PixelVector((int)Math.Round(vector.X * topLevel.RenderScaling), (int)Math.Round(vector.Y * topLevel.RenderScaling));

}
