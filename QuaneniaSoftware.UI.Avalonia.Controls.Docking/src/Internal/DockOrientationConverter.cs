using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using System;
using System.Globalization;

namespace QuaneniaSoftware.Internal {
	/// <summary>
	/// Converts a Dock value to an Orientation.
	/// </summary>
	internal sealed class DockOrientationConverter : IValueConverter {

		/// <summary>
		/// Gets or sets whether to flip the result.
		/// </summary>
		public bool IsFlipped { get; set; }

		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
			if (value is Dock dock) {
				// Top and Bottom yield Vertical, and Left and Right yield Horizontal. IsFlipped
				// swaps both results, so Dock.Left with IsFlipped set gives Vertical.
				return (dock == Dock.Top) || (dock == Dock.Bottom)
					? (IsFlipped ? Orientation.Horizontal : Orientation.Vertical)	// Top/Bottom
					: (IsFlipped ? Orientation.Vertical : Orientation.Horizontal);	// Left/Right
			}

			// Any non-Dock input, including null, is reported as a binding error instead of being
			// thrown; converting back always reports an error too.
			return new BindingNotification(new ArgumentException("Value must be of type Dock.", nameof(value)), BindingErrorType.Error);
		}

		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => new BindingNotification(new NotImplementedException(), BindingErrorType.Error);
	}
}
