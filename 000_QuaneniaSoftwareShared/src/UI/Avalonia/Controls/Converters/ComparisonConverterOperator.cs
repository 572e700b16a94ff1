namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Specifies the comparison that a <see cref="ComparisonConverter"/> makes.
/// </summary>
public enum ComparisonConverterOperator {

	/// <summary>The value equals the compared value.</summary>
	EqualTo,

	/// <summary>The value does not equal the compared value.</summary>
	NotEqualTo,

	/// <summary>The value is less than the compared value.</summary>
	LessThan,

	/// <summary>The value is less than or equal to the compared value.</summary>
	LessThanOrEqualTo,

	/// <summary>The value is greater than the compared value.</summary>
	GreaterThan,

	/// <summary>The value is greater than or equal to the compared value.</summary>
	GreaterThanOrEqualTo,

}
