namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Specifies the dock guides that are shown for a dock target.
/// </summary>
[Flags]
public enum DockGuideKinds {

	/// <summary>
	/// No guide.
	/// </summary>
	None = 0x00,

	/// <summary>
	/// The outer left guide.
	/// </summary>
	OuterLeft = 0x01,

	/// <summary>
	/// The outer top guide.
	/// </summary>
	OuterTop = 0x02,

	/// <summary>
	/// The outer right guide.
	/// </summary>
	OuterRight = 0x04,

	/// <summary>
	/// The outer bottom guide.
	/// </summary>
	OuterBottom = 0x08,

	/// <summary>
	/// The four outer guides.
	/// </summary>
	Outer = OuterLeft | OuterTop | OuterRight | OuterBottom,

	/// <summary>
	/// The four inner guides.
	/// </summary>
	Inner = 0x10,

	/// <summary>
	/// The centre guide, which attaches.
	/// </summary>
	Center = 0x20,

}
