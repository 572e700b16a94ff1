namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Provides extension methods for <see cref="double"/> values.
/// </summary>
public static class DoubleExtensions {

	/// <summary>
	/// Returns the value clamped to zero or more.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <returns>The clamped value; <c>NaN</c> becomes zero.</returns>
	public static double ClampToNonnegative(this double value) => (double.IsNaN(value) || value < 0) ? 0 : value;

	/// <summary>
	/// Returns the value clamped to the range 0 to 1.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <returns>The clamped value; <c>NaN</c> becomes zero.</returns>
	public static double ClampToPercentage(this double value) => value.ClampToRange(0, 1);

	/// <summary>
	/// Returns the value clamped to the specified range.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <param name="minValue">The minimum value.</param>
	/// <param name="maxValue">The maximum value. When less than <paramref name="minValue"/>, <paramref name="minValue"/> wins.</param>
	/// <returns>The clamped value; <c>NaN</c> becomes <paramref name="minValue"/>.</returns>
	public static double ClampToRange(this double value, double minValue, double maxValue) {
		if (double.IsNaN(value))
			return minValue;
		return Math.Max(minValue, Math.Min(maxValue, value));
	}

	/// <summary>
	/// Returns whether two values are equal within the default tolerance.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <param name="other">The value to compare with.</param>
	/// <returns><see langword="true"/> if the values are close; otherwise, <see langword="false"/>.</returns>
	public static bool IsCloseTo(this double value, double other) => value.IsCloseTo(other, FloatingPointPrecision.Default);

	/// <summary>
	/// Returns whether two values are equal within the tolerance of the specified precision.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <param name="other">The value to compare with.</param>
	/// <param name="precision">The precision that gives the tolerance.</param>
	/// <returns><see langword="true"/> if the values are close; otherwise, <see langword="false"/>.</returns>
	public static bool IsCloseTo(this double value, double other, FloatingPointPrecision precision) {
		// Equal values (infinities included) are close; the tolerance scales with the magnitude.
		if (value == other)
			return true;

		var epsilon = precision == FloatingPointPrecision.NextHigher ? 1e-3 : 1.5e-5;
		var tolerance = (Math.Abs(value) + Math.Abs(other) + 10.0) * epsilon;
		var delta = value - other;
		return (-tolerance < delta) && (tolerance > delta);
	}

	/// <summary>
	/// Returns whether the value is zero or more (and not <c>NaN</c>).
	/// </summary>
	/// <param name="value">The value.</param>
	/// <returns><see langword="true"/> if the value is nonnegative; otherwise, <see langword="false"/>.</returns>
	public static bool IsNonnegative(this double value) => value >= 0;

	/// <summary>
	/// Returns the value rounded to a whole number.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <param name="mode">The rounding mode.</param>
	/// <returns>The rounded value.</returns>
	public static double Round(this double value, RoundMode mode = RoundMode.Normal) => mode switch {
		RoundMode.Ceiling => Math.Ceiling(value),
		_ => Math.Round(value, MidpointRounding.AwayFromZero),
	};

}
