using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a control whose owner asks it to draw extra content (such as separators) on the owner's behalf.
/// </summary>
public interface IRenderingControl {

	/// <summary>
	/// Draws the control's extra content.
	/// </summary>
	/// <param name="context">The drawing context, in the control's coordinate space.</param>
	void Render(DrawingContext context);

}
