using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents a container that keeps breadcrumbs of the windows that left it.
/// </summary>
internal interface DockHostItem {

	/// <summary>
	/// Gets the <see cref="UI.Avalonia.Controls.Docking.DockHost"/> of the container.
	/// </summary>
	DockHost? DockHost { get; }

	/// <summary>
	/// Gets the state that the windows of the container have.
	/// </summary>
	DockingWindowState State { get; }

	/// <summary>
	/// Removes a breadcrumb from the container.
	/// </summary>
	/// <param name="breadcrumb">The breadcrumb to remove.</param>
	void RemoveBreadcrumbNode(BreadcrumbItem breadcrumb);

}
