namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Specifies the kind of a docking menu.
/// </summary>
public enum DockingMenuKind {

	/// <summary>
	/// The context menu of the title bar of a window control.
	/// </summary>
	WindowControlContextMenu,

}
