namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Specifies the kind of a <see cref="DockingWindow"/> that a dock site knows by its unique ID.
/// </summary>
public enum DockingWindowItemKind {

	/// <summary>
	/// A <see cref="ToolWindow"/>.
	/// </summary>
	Tool,

	/// <summary>
	/// A <see cref="DocumentWindow"/>.
	/// </summary>
	Document,

}
