namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the vertical position of an adornment, such as a badge, relative to the element it adorns.
/// </summary>
public enum AdornmentVerticalAlignment {
	/// <summary>Centred on the top edge.</summary>
	Top = 0,
	/// <summary>Inside the top edge.</summary>
	TopInside,
	/// <summary>Outside the top edge.</summary>
	TopOutside,
	/// <summary>Centred on the element.</summary>
	Center,
	/// <summary>Ending at the centre of the element.</summary>
	CenterTop,
	/// <summary>Starting at the centre of the element.</summary>
	CenterBottom,
	/// <summary>Centred on the bottom edge.</summary>
	Bottom,
	/// <summary>Inside the bottom edge.</summary>
	BottomInside,
	/// <summary>Outside the bottom edge.</summary>
	BottomOutside,
	/// <summary>Another name of <see cref="TopOutside"/>.</summary>
	TopOuter = TopOutside,
}
