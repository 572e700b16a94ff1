namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Specifies how densely the user interface is laid out.
/// </summary>
public enum UserInterfaceDensity {

	/// <summary>The normal density.</summary>
	Normal,

	/// <summary>A compact density, with smaller spacing.</summary>
	Compact,

	/// <summary>A spacious density, with larger spacing.</summary>
	Spacious,

}
