namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents an object that generates key tip text for bar controls that have none.
/// </summary>
public interface IKeyTipTextGenerator {
	/// <summary>
	/// Returns key tip text for the specified label.
	/// </summary>
	/// <param name="label">The label.</param>
	/// <returns>The key tip text, or <c>null</c>.</returns>
	string FromLabel(string label);
}
