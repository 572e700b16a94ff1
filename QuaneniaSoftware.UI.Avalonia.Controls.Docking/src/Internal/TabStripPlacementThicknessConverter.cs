using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Rotates a <see cref="Thickness"/> given for a tab strip at the top to the placement of the tab strip.
/// </summary>
/// <remarks>
/// At the bottom the top and bottom sides swap; at the left the thickness is transposed, its top side going to the left;
/// at the right its top side goes to the right.
/// </remarks>
internal sealed class TabStripPlacementThicknessConverter : IValueConverter {

	/// <summary>
	/// Gets or sets the placement of the tab strip.
	/// </summary>
	public Dock TabStripPlacement { get; set; } = Dock.Top;

	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
		if (value is not Thickness thickness)
			return new BindingNotification(new ArgumentException("Value must be of type Thickness.", nameof(value)), BindingErrorType.Error);

		return this.TabStripPlacement switch {
			Dock.Bottom => new Thickness(thickness.Left, thickness.Bottom, thickness.Right, thickness.Top),
			Dock.Left => new Thickness(thickness.Top, thickness.Left, thickness.Bottom, thickness.Right),
			Dock.Right => new Thickness(thickness.Bottom, thickness.Left, thickness.Top, thickness.Right),
			_ => thickness,
		};
	}

	/// <inheritdoc/>
	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> new BindingNotification(new NotImplementedException(), BindingErrorType.Error);

}
