namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies how a control can be resized by dragging.
/// </summary>
public enum ControlResizeMode {

	/// <summary>The control cannot be resized.</summary>
	None,

	/// <summary>Only the height can be changed.</summary>
	Vertical,

	/// <summary>Both the width and the height can be changed.</summary>
	Both,

}
