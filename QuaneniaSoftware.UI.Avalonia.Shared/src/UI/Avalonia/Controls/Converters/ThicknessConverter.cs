using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Converts a <see cref="Thickness"/> by keeping the sides in <see cref="Filter"/> and taking the other sides from <see cref="BaseThickness"/>.
/// </summary>
/// <remarks>
/// For example, with a <see cref="Sides.Top"/> filter and a zero base, (1,2,3,4) becomes (0,2,0,0).
/// </remarks>
public class ThicknessConverter : IValueConverter {

	/// <summary>
	/// Gets or sets the thickness that gives the sides not in <see cref="Filter"/>.
	/// </summary>
	public Thickness BaseThickness { get; set; }

	/// <summary>
	/// Gets or sets the sides kept from the converted thickness.
	/// </summary>
	public Sides Filter { get; set; } = Sides.All;

	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
		if (value is not Thickness thickness)
			return value;

		var filter = this.Filter;
		var baseThickness = this.BaseThickness;
		return new Thickness(
			filter.HasFlag(Sides.Left) ? thickness.Left : baseThickness.Left,
			filter.HasFlag(Sides.Top) ? thickness.Top : baseThickness.Top,
			filter.HasFlag(Sides.Right) ? thickness.Right : baseThickness.Right,
			filter.HasFlag(Sides.Bottom) ? thickness.Bottom : baseThickness.Bottom);
	}

	/// <inheritdoc/>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();

}
