using System.Globalization;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Formats values with a composite format that is itself bound: the first value is the format, the others its arguments.
/// </summary>
/// <remarks>The themes use it where a control exposes its format as a property, such as <see cref="AvatarGroup.OverflowStringFormat"/>.</remarks>
internal sealed class StringFormatConverter : IMultiValueConverter {

	/// <inheritdoc/>
	public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) {
		if (values.Count == 0 || values[0] is not string format)
			return null;
		return string.Format(culture, format, values.Skip(1).ToArray());
	}

}
