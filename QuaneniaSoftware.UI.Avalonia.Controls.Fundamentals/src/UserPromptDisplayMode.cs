namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies how a user prompt is displayed.
/// </summary>
public enum UserPromptDisplayMode {
	/// <summary>A dialog window where the platform supports one, otherwise an overlay.</summary>
	DialogPreferred = 0,
	/// <summary>Always a dialog window.</summary>
	Dialog,
	/// <summary>Always an overlay within the owner.</summary>
	Overlay,
}
