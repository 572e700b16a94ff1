namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Specifies the state of a <see cref="DockingWindow"/> in the layout.
/// </summary>
public enum DockingWindowState {

	/// <summary>
	/// The window is docked in a tool window container.
	/// </summary>
	Docked,

	/// <summary>
	/// The window is auto-hidden at a side of its dock host.
	/// </summary>
	AutoHide,

	/// <summary>
	/// The window is a document in an MDI host.
	/// </summary>
	Document,

}
