namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Provides extension methods for <see cref="int"/> values.
/// </summary>
public static class Int32Extensions {

	/// <summary>
	/// Returns whether the value is greater than zero.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <returns><see langword="true"/> if the value is positive; otherwise, <see langword="false"/>.</returns>
	public static bool IsPositive(this int value) => value > 0;

}
