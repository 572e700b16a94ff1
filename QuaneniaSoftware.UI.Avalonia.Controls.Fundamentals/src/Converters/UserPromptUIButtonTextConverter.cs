/*
 * Maps a MessageBoxResult, a Button carrying a result, or text that parses as a result to its
 * button caption through ToUIButtonText. Converting back only reports a binding error.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Converts a <see cref="MessageBoxResult"/> into a string that can be displayed in the UI.
/// </summary>
public class UserPromptUIButtonTextConverter : IValueConverter {
	/// <inheritdoc />
	/// 
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
		MessageBoxResult result;
		if (value is MessageBoxResult messageBoxResult) {
            result = messageBoxResult;
        } else if (value is Button button) {
			result = UserPromptControl.GetButtonResult(button);
		} else {
			var textValue = value?.ToString();
			// Text that fails to parse, including null, is returned unchanged rather than mapped
			// to a default result.
			if (!Enum.TryParse(textValue, out result)) {
				return textValue;
            }
		}
        return result.ToUIButtonText();
	}

	/// <inheritdoc />
	/// 
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
		return new BindingNotification(new NotImplementedException(), BindingErrorType.Error);
	}

} 
