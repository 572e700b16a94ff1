using System.Globalization;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Converts a value to a <see cref="bool"/> by comparing it with <see cref="CompareTo"/>.
/// </summary>
public class ComparisonConverter : IValueConverter {

	/// <summary>
	/// Gets or sets the value compared with.
	/// </summary>
	public object? CompareTo { get; set; }

	/// <summary>
	/// Gets or sets the comparison made.
	/// </summary>
	public ComparisonConverterOperator Operator { get; set; }

	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
		var compareTo = this.CompareTo;
		// A compared value given as text (e.g. from markup) takes the type of the value.
		if (compareTo is string text && value is not null and not string) {
			try {
				compareTo = value.GetType().IsEnum ? Enum.Parse(value.GetType(), text, true) : System.Convert.ChangeType(text, value.GetType(), CultureInfo.InvariantCulture);
			}
			catch (Exception ex) when (ex is FormatException or InvalidCastException or ArgumentException or OverflowException) {
			}
		}

		switch (this.Operator) {
			case ComparisonConverterOperator.EqualTo:
				return Equals(value, compareTo);
			case ComparisonConverterOperator.NotEqualTo:
				return !Equals(value, compareTo);
		}

		if (value is not IComparable comparable || compareTo is null || value.GetType() != compareTo.GetType())
			return false;

		var result = comparable.CompareTo(compareTo);
		return this.Operator switch {
			ComparisonConverterOperator.LessThan => result < 0,
			ComparisonConverterOperator.LessThanOrEqualTo => result <= 0,
			ComparisonConverterOperator.GreaterThan => result > 0,
			ComparisonConverterOperator.GreaterThanOrEqualTo => result >= 0,
			_ => false,
		};
	}

	/// <inheritdoc/>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();

}
