using Avalonia;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Provides extension methods for input events.
/// </summary>
public static class InputExtensions {

	/// <summary>
	/// Returns whether the pointer position of an event lies within the bounds of a visual.
	/// </summary>
	/// <param name="e">The pointer event arguments.</param>
	/// <param name="visual">The visual.</param>
	/// <returns><see langword="true"/> if the pointer is over the visual; otherwise, <see langword="false"/>.</returns>
	public static bool IsPointerOver(this PointerEventArgs e, Visual visual) {
		if (e is null || visual is null || !visual.IsEffectivelyVisible)
			return false;

		return new Rect(visual.Bounds.Size).Contains(e.GetPosition(visual));
	}

}
