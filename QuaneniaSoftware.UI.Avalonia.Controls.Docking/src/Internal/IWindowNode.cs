using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents an MDI host, which places the documents of a <see cref="Workspace"/>.
/// </summary>
internal interface IWindowNode : DockNode {

	/// <summary>
	/// Gets or sets the <see cref="UI.Avalonia.Controls.Docking.DockHost"/> of the MDI host.
	/// </summary>
	DockHost? DockHost { get; set; }

	/// <summary>
	/// Gets the document that is in front, if any.
	/// </summary>
	DockingWindow? PrimaryWindow { get; }

	/// <summary>
	/// Adds the specified windows to the MDI host.
	/// </summary>
	/// <param name="windows">The windows.</param>
	void AddRange(IEnumerable<DockingWindow> windows);

	/// <summary>
	/// Brings the specified window to the front of the MDI host.
	/// </summary>
	/// <param name="window">The window.</param>
	void BringToFront(DockingWindow window);

	/// <summary>
	/// Creates an empty MDI host of the same kind, for a floating dock host.
	/// </summary>
	/// <returns>The new MDI host.</returns>
	IWindowNode CloneForFloatingDockHost();

	/// <summary>
	/// Notifies the MDI host that its dock host was changed by a docking operation.
	/// </summary>
	void NotifyDockHostInvalidated();

	/// <summary>
	/// Removes a window from the MDI host.
	/// </summary>
	/// <param name="window">The window.</param>
	/// <param name="leaveBreadcrumb">A value indicating whether a breadcrumb keeps the place of the window.</param>
	void Remove(DockingWindow window, bool leaveBreadcrumb);

	/// <summary>
	/// Opens a window at the default location of the MDI host.
	/// </summary>
	/// <param name="window">The window.</param>
	/// <returns><see langword="true"/> if the window was placed; otherwise, <see langword="false"/>.</returns>
	bool RestoreToDefaultLocation(DockingWindow window);

}
