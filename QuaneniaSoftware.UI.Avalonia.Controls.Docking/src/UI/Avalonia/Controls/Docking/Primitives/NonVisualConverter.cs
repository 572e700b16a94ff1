using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using System;
using System.Globalization;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives {
	/// <summary>
	/// Converts a visual to null, passing other values through.
	/// </summary>
	public sealed class NonVisualConverter : IValueConverter {

		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
			// Any Visual-derived value, such as a control, yields null, so the target never
			// receives visual content through this binding.
			if (value is Visual) {
				return null;
			}

			// All other values, including null and plain data objects, pass through unchanged;
			// converting back always reports a binding error.
			return value;
		}

		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
			=> new BindingNotification(new NotImplementedException(), BindingErrorType.Error);
	}
}
