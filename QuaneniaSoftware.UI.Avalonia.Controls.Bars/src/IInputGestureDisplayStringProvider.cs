namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents an object that gives the text shown for the input gesture of a control, for example in its screen tip.
/// </summary>
public interface IInputGestureDisplayStringProvider {
	/// <summary>
	/// Returns the text shown for the input gesture of the specified source.
	/// </summary>
	/// <param name="source">The control or command whose gesture is shown.</param>
	/// <returns>The text, or <c>null</c> when there is no gesture.</returns>
	string GetDisplayString(object source);
}
