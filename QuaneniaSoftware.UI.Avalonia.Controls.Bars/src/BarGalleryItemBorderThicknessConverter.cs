using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a value converter that converts a <see cref="BarGalleryItemLayoutBehavior"/> to an appropriate border thickness value for a <see cref="BarGalleryItem"/>.
/// </summary>
public class BarGalleryItemBorderThicknessConverter : IValueConverter {

	/// <summary>
	/// Converts a <see cref="BarGalleryItemLayoutBehavior"/> to the thickness value to use for a <see cref="BarGalleryItem"/>.
	/// </summary>
	/// <param name="value">The value to convert.</param>
	/// <param name="targetType">The type of the target property, as a type reference (<see cref="System.Type"/> for .NET).</param>
	/// <param name="parameter">An optional parameter to be used in the converter logic.</param>
	/// <param name="culture">The culture to use in the converter.</param>
	/// <returns>A <see cref="Thickness"/> value.</returns>
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
		// A uniform 1-unit border is used by default and for any value that is not a layout
		// behavior.
		int thickness = 1;
		if (value is not BarGalleryItemLayoutBehavior layoutBehavior)
			return new Thickness(thickness);

		// Grouped items drop shared edges so neighbors do not double the border: a start item has
		// no bottom edge, inner items have neither top nor bottom, and an end item has no top
		// edge. For example, GroupInner gives 1,0,1,0.
		return layoutBehavior switch {
			BarGalleryItemLayoutBehavior.GroupStart => new Thickness(thickness, thickness, thickness, 0),
			BarGalleryItemLayoutBehavior.GroupInner => new Thickness(thickness, 0, thickness, 0),
			BarGalleryItemLayoutBehavior.GroupEnd => new Thickness(thickness, 0, thickness, thickness),
			_ => new Thickness(thickness),
		};
	}

	/// <summary>
	/// Converting back is not supported; an error notification is returned.
	/// </summary>
	/// <param name="value">The value to convert.</param>
	/// <param name="targetType">The type of the target property, as a type reference (<see cref="System.Type"/> for .NET).</param>
	/// <param name="parameter">An optional parameter to be used in the converter logic.</param>
	/// <param name="culture">The culture to use in the converter.</param>
	/// <returns>A <see cref="BindingNotification"/> describing the error.</returns>
	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => new BindingNotification(new NotImplementedException(), BindingErrorType.Error);
}
