using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Provides data for the <see cref="DockSite.WindowsAutoHiding"/> event, whose handlers can change the side or cancel.
/// </summary>
public class DockingWindowsAutoHidingEventArgs : DockingWindowEventArgs {

	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindowsAutoHidingEventArgs"/> class.
	/// </summary>
	/// <param name="windows">The windows that are auto-hiding.</param>
	public DockingWindowsAutoHidingEventArgs(IEnumerable<DockingWindow> windows) : base(windows) {
	}

	/// <summary>
	/// Gets or sets the side of the dock host where the windows are auto-hidden.
	/// </summary>
	/// <value>The side of the dock host.</value>
	public Dock Side { get; set; }

}
