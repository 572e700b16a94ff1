using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Provides data for the events of one or more <see cref="DockingWindow"/> objects, which handlers can cancel.
/// </summary>
public class DockingWindowEventArgs : CancelRoutedEventArgs {

	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindowEventArgs"/> class.
	/// </summary>
	public DockingWindowEventArgs() : this(Array.Empty<DockingWindow>()) {
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindowEventArgs"/> class.
	/// </summary>
	/// <param name="windows">The windows of the event.</param>
	public DockingWindowEventArgs(IEnumerable<DockingWindow> windows) {
		this.Windows = (windows ?? Array.Empty<DockingWindow>()).ToArray();
	}

	/// <summary>
	/// Gets the windows of the event.
	/// </summary>
	/// <value>The windows of the event.</value>
	public IReadOnlyList<DockingWindow> Windows { get; }

}
