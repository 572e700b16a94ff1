namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Specifies how a value is rounded to a whole number.
/// </summary>
public enum RoundMode {

	/// <summary>
	/// Rounds to the nearest whole number, with midpoints away from zero.
	/// </summary>
	Normal,

	/// <summary>
	/// Rounds up to the next whole number.
	/// </summary>
	Ceiling,

}
