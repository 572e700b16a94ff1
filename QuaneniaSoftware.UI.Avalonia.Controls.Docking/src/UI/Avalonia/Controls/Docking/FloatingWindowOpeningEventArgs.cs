using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Provides data for the <see cref="DockSite.FloatingWindowOpening"/> event, whose handlers can change the size of a floating window.
/// </summary>
public class FloatingWindowOpeningEventArgs : EventArgs {

	/// <summary>
	/// Initializes a new instance of the <see cref="FloatingWindowOpeningEventArgs"/> class.
	/// </summary>
	/// <param name="dockHost">The floating dock host.</param>
	public FloatingWindowOpeningEventArgs(DockHost dockHost) {
		this.DockHost = dockHost;
	}

	/// <summary>
	/// Gets the floating dock host that the window shows.
	/// </summary>
	public DockHost DockHost { get; }

	/// <summary>
	/// Gets or sets the size of the floating window.
	/// </summary>
	public Size Size { get; set; }

}
