namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Specifies why a <see cref="DockingWindow"/> was closed.
/// </summary>
public enum CloseReason {

	/// <summary>
	/// The window was closed by the user or by a call to <see cref="DockingWindow.Close()"/>.
	/// </summary>
	User,

	/// <summary>
	/// The window was closed because the layout was reset or its MDI host went away.
	/// </summary>
	Reset,

	/// <summary>
	/// The window was closed because it was removed from its dock site.
	/// </summary>
	Destroyed,

}
