using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Represents a command whose effect can be previewed live (e.g. while the pointer is over a gallery item) before it is executed.
/// </summary>
public interface IPreviewableCommand : ICommand {

	/// <summary>
	/// Cancels the preview started for the specified parameter, restoring the state before it.
	/// </summary>
	/// <param name="parameter">The command parameter.</param>
	void CancelPreview(object? parameter);

	/// <summary>
	/// Previews the effect of the command for the specified parameter.
	/// </summary>
	/// <param name="parameter">The command parameter.</param>
	void Preview(object? parameter);

}
