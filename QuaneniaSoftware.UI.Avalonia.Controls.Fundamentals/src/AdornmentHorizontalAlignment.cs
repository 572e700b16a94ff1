namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the horizontal position of an adornment, such as a badge, relative to the element it adorns.
/// </summary>
public enum AdornmentHorizontalAlignment {
	/// <summary>Centred on the left edge.</summary>
	Left = 0,
	/// <summary>Inside the left edge.</summary>
	LeftInside,
	/// <summary>Outside the left edge.</summary>
	LeftOutside,
	/// <summary>Centred on the element.</summary>
	Center,
	/// <summary>Ending at the centre of the element.</summary>
	CenterLeft,
	/// <summary>Starting at the centre of the element.</summary>
	CenterRight,
	/// <summary>Centred on the right edge.</summary>
	Right,
	/// <summary>Inside the right edge.</summary>
	RightInside,
	/// <summary>Outside the right edge.</summary>
	RightOutside,
	/// <summary>Another name of <see cref="RightOutside"/>.</summary>
	RightOuter = RightOutside,
}
