using System;
using System.Globalization;
using System.IO;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Converters
{
	/// <summary>
	/// Converts an <see cref="Uri"/> to a convenient user-facing display string.
	/// </summary>
	public class RecentDocumentDisplayLocationConverter : global::Avalonia.Data.Converters.IValueConverter
	{
		/// <summary>
		/// Converts a value.
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value. If the method returns <c>null</c>, the valid <c>null</c> value is used.</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Uri uri)
			{
				try
				{
					// Relative Uris cannot report a scheme or local path, so they fall through to
					// the full string.
					if (uri.IsAbsoluteUri)
					{
						var scheme = uri.Scheme;
						if (scheme == null)
							scheme = string.Empty;

						if (scheme.Equals("file", StringComparison.OrdinalIgnoreCase))
						{
							var path = uri.LocalPath;
							// The parameter selects the format: true shows the full file path,
							// anything else shows the containing folder. A parameter that cannot
							// be converted throws, and the catch then shows the whole Uri.
							if (!true.Equals(System.Convert.ToBoolean(parameter)))
							{
								var folderPath = Path.GetDirectoryName(path);
								// A path with no folder part, such as a root, is shown in full
								// instead.
								return (string.IsNullOrEmpty(folderPath) ? path : folderPath);
							}

							return path;
						}
					}
				}
				catch { }

				// If not a file, show the entire Uri string
				return uri.ToString();
			}

			// A null or non-Uri value shows as empty text.
			return string.Empty;
		}

		/// <summary>
		/// Converts a value.
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value. If the method returns <c>null</c>, the valid <c>null</c> value is used.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			=> new global::Avalonia.Data.BindingNotification(new NotImplementedException(), global::Avalonia.Data.BindingErrorType.Error);
	}
}
