namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Specifies the comparison that a <see cref="ComparisonConverter"/> makes.
/// </summary>
public enum ComparisonConverterOperator {

	/// <summary>The value equals the compared value.</summary>
	EqualTo,

	/// <summary>The value does not equal the compared value.</summary>
	NotEqualTo,

}
