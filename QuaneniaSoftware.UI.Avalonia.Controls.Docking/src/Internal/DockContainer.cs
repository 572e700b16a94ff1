using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents the element that directly holds a docking window.
/// </summary>
internal interface DockContainer {

	/// <summary>
	/// Gets the <see cref="UI.Avalonia.Controls.Docking.DockHost"/> of the container.
	/// </summary>
	DockHost? DockHost { get; }

	/// <summary>
	/// Gets or sets a value indicating whether the container holds the keyboard focus.
	/// </summary>
	bool IsActive { get; set; }

	/// <summary>
	/// Removes a window from the container without leaving a breadcrumb.
	/// </summary>
	/// <param name="window">The window to remove.</param>
	/// <returns><see langword="true"/> if the window was removed; otherwise, <see langword="false"/>.</returns>
	bool RemoveWindow(DockingWindow window);

}
