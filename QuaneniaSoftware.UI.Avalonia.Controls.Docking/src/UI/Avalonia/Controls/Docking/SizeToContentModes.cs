namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Specifies where a <see cref="DockingWindow"/> takes the size of its content.
/// </summary>
[Flags]
public enum SizeToContentModes {

	/// <summary>
	/// Nowhere.
	/// </summary>
	None = 0x00,

	/// <summary>
	/// When it floats.
	/// </summary>
	Floating = 0x01,

	/// <summary>
	/// When it is a standard MDI window.
	/// </summary>
	StandardMdi = 0x02,

}
