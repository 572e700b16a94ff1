namespace QuaneniaSoftware.UI.Avalonia;

/// <summary>
/// Specifies a set of sides of a rectangle.
/// </summary>
[Flags]
public enum Sides {

	/// <summary>No side.</summary>
	None = 0,

	/// <summary>The left side.</summary>
	Left = 1,

	/// <summary>The top side.</summary>
	Top = 2,

	/// <summary>The right side.</summary>
	Right = 4,

	/// <summary>The bottom side.</summary>
	Bottom = 8,

	/// <summary>All four sides.</summary>
	All = Left | Top | Right | Bottom,

}
