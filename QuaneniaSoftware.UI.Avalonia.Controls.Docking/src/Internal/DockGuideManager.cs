using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Docks the content of a deferred drag at the dock guide that the drag selected.
/// </summary>
internal sealed class DockGuideManager {

	private readonly DockSite dockSite;

	/// <summary>
	/// Initializes a new instance of the <see cref="DockGuideManager"/> class.
	/// </summary>
	/// <param name="dockSite">The dock site.</param>
	public DockGuideManager(DockSite dockSite) {
		this.dockSite = dockSite ?? throw new ArgumentNullException(nameof(dockSite));
	}

	/// <summary>
	/// Docks the content of the specified dock host at the dock guide that its drag selected.
	/// </summary>
	/// <param name="dockHost">The dock host that was dragged.</param>
	/// <returns><see langword="true"/> if the content was docked; otherwise, <see langword="false"/> when no guide was selected.</returns>
	public bool TryDock(DockHost? dockHost) {
		var controller = this.dockSite.CurrentDragController;
		if ((dockHost is null) || (controller is null) || (controller.SourceDockHost != dockHost))
			return false;
		if (!controller.IsActive || (controller.DropInfo?.GetTarget() is null))
			return false;

		controller.TryDrop(true);
		return true;
	}

}
