using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents an object that generates labels for bar controls that have none.
/// </summary>
public interface ILabelGenerator {
	/// <summary>
	/// Returns a label for the specified command.
	/// </summary>
	/// <param name="command">The command.</param>
	/// <returns>The label, or <c>null</c>.</returns>
	string FromCommand(ICommand command);

	/// <summary>
	/// Returns a label for the specified key.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <returns>The label, or <c>null</c>.</returns>
	string FromKey(string key);
}
