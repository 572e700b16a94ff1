using Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents a node that takes a slot in a split container and keeps the size it had when docked.
/// </summary>
internal interface DockablePanel : DockNode {

	/// <summary>
	/// Gets the <see cref="UI.Avalonia.Controls.Docking.DockHost"/> that contains the panel.
	/// </summary>
	DockHost? DockHost { get; }

	/// <summary>
	/// Gets or sets the size of the panel when docked.
	/// </summary>
	Size DockedSize { get; set; }

	/// <summary>
	/// Gets the minimum size of the panel.
	/// </summary>
	Size MinSize { get; }

	/// <summary>
	/// Gets the maximum size of the panel.
	/// </summary>
	Size MaxSize { get; }

	/// <summary>
	/// Gets a value indicating whether the panel contains any open docking window.
	/// </summary>
	bool ContainsDockingWindows { get; }

	/// <summary>
	/// Gets a value indicating whether the panel is or contains the <see cref="Workspace"/>.
	/// </summary>
	bool ContainsWorkspace { get; }

}
