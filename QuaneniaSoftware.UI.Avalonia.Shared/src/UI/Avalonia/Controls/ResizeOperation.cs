namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the operation that a pointer drag performs on a window's bounds.
/// </summary>
public enum ResizeOperation {

	/// <summary>No operation.</summary>
	None,

	/// <summary>The window is moved.</summary>
	Move,

	/// <summary>The left edge is dragged.</summary>
	Left,

	/// <summary>The top edge is dragged.</summary>
	Top,

	/// <summary>The right edge is dragged.</summary>
	Right,

	/// <summary>The bottom edge is dragged.</summary>
	Bottom,

	/// <summary>The top-left corner is dragged.</summary>
	TopLeft,

	/// <summary>The top-right corner is dragged.</summary>
	TopRight,

	/// <summary>The bottom-left corner is dragged.</summary>
	BottomLeft,

	/// <summary>The bottom-right corner is dragged.</summary>
	BottomRight,

}
