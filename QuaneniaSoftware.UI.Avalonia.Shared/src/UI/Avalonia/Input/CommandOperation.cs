namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Specifies the operation invoked on a command.
/// </summary>
public enum CommandOperation {

	/// <summary>Executes the command.</summary>
	Execute,

	/// <summary>Previews the command's effect (<see cref="IPreviewableCommand.Preview"/>).</summary>
	Preview,

	/// <summary>Cancels a preview (<see cref="IPreviewableCommand.CancelPreview"/>).</summary>
	CancelPreview,

}
