namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Specifies the tolerance used when comparing floating-point values.
/// </summary>
public enum FloatingPointPrecision {

	/// <summary>
	/// A tolerance suited to layout values (about 1.5e-5, relative to the magnitude of the values).
	/// </summary>
	Default,

	/// <summary>
	/// A coarser tolerance (about 1e-3, relative to the magnitude of the values), for values that went through more arithmetic.
	/// </summary>
	NextHigher,

}
