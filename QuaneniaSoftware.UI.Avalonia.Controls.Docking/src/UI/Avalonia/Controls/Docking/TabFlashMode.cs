namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Specifies how the tab of a <see cref="DockingWindow"/> flashes to draw attention.
/// </summary>
public enum TabFlashMode {

	/// <summary>
	/// The tab doesn't flash.
	/// </summary>
	None,

	/// <summary>
	/// The tab flashes slowly.
	/// </summary>
	Slow,

	/// <summary>
	/// The tab flashes fast.
	/// </summary>
	Fast,

}
