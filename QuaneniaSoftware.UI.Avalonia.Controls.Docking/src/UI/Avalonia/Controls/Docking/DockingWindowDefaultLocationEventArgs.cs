using Avalonia;
using Avalonia.Controls;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Provides data for the <see cref="DockSite.WindowDefaultLocationRequested"/> event, whose handlers choose where a window
/// that has no previous location opens.
/// </summary>
public class DockingWindowDefaultLocationEventArgs : EventArgs {

	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindowDefaultLocationEventArgs"/> class.
	/// </summary>
	/// <param name="window">The window that opens.</param>
	/// <param name="state">The state that the window opens in.</param>
	public DockingWindowDefaultLocationEventArgs(DockingWindow window, DockingWindowState state) {
		this.Window = window;
		this.State = state;
	}

	/// <summary>
	/// Gets or sets the location of the window when it floats.
	/// </summary>
	public Point? FloatingLocation { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether the window floats.
	/// </summary>
	public bool ShouldFloat { get; set; }

	/// <summary>
	/// Gets or sets the side of the <see cref="Target"/> where the window docks; otherwise, <see langword="null"/> to attach the window to it.
	/// </summary>
	public Dock? Side { get; set; }

	/// <summary>
	/// Gets or sets the state that the window opens in.
	/// </summary>
	public DockingWindowState State { get; set; }

	/// <summary>
	/// Gets or sets the target next to which the window opens, if any.
	/// </summary>
	public DockTarget? Target { get; set; }

	/// <summary>
	/// Gets or sets the window that opens.
	/// </summary>
	public DockingWindow Window { get; set; }

}
