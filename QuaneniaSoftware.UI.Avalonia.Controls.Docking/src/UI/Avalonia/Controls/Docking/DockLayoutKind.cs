namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Specifies the role and the content of a <see cref="DockHost"/>.
/// </summary>
public enum DockLayoutKind {

	/// <summary>
	/// The primary dock host of a dock site.
	/// </summary>
	Root,

	/// <summary>
	/// A dock host embedded in other content.
	/// </summary>
	Embedded,

	/// <summary>
	/// A dock host hosted by another element.
	/// </summary>
	Hosted,

	/// <summary>
	/// A standalone dock host.
	/// </summary>
	Standalone,

	/// <summary>
	/// A floating dock host that holds tool windows.
	/// </summary>
	Floating,

	/// <summary>
	/// A floating dock host that holds documents.
	/// </summary>
	FloatingMdi,

	/// <summary>
	/// A dock host that holds a single window.
	/// </summary>
	Single,

	/// <summary>
	/// A dock host that holds one group of tabbed windows.
	/// </summary>
	Tabbed,

	/// <summary>
	/// A dock host that holds several groups of tool windows.
	/// </summary>
	ToolWindows,

	/// <summary>
	/// A dock host that holds several groups of documents.
	/// </summary>
	Documents,

	/// <summary>
	/// A floating dock host that holds a workspace.
	/// </summary>
	Workspace,

	/// <summary>
	/// A floating dock host that holds a workspace with an MDI host.
	/// </summary>
	MdiWorkspace,

}
