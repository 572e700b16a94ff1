using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Converts an icon (a <see cref="WindowIcon"/>, a <see cref="Bitmap"/>, another <see cref="IImage"/>, a control, or content built with an
/// <see cref="IDataTemplate"/> given as the converter parameter) to a <see cref="WindowIcon"/> for <see cref="Window.IconProperty"/>.
/// </summary>
public class WindowIconConverter : IValueConverter {

	/// <summary>
	/// The size, in pixels, at which drawn icons are rendered.
	/// </summary>
	private const int IconSize = 32;

	/// <inheritdoc/>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
		switch (value) {
			case null:
				return null;
			case WindowIcon windowIcon:
				return windowIcon;
			case Bitmap bitmap:
				return new WindowIcon(bitmap);
			case IImage image:
				return Render(new Image { Source = image, Stretch = Stretch.Uniform });
			case Control control when control.Parent is null && global::Avalonia.VisualTree.VisualExtensions.GetVisualParent(control) is null:
				return Render(control);
		}

		if (parameter is IDataTemplate template && template.Match(value) && template.Build(value) is { } built) {
			built.DataContext = value;
			return Render(built);
		}
		return null;
	}

	/// <inheritdoc/>
	public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();

	private static WindowIcon? Render(Control control) {
		try {
			var size = new Size(IconSize, IconSize);
			control.Measure(size);
			control.Arrange(new Rect(size));
			var bitmap = new RenderTargetBitmap(new PixelSize(IconSize, IconSize));
			bitmap.Render(control);
			return new WindowIcon(bitmap);
		}
		catch (Exception ex) when (ex is InvalidOperationException or NotSupportedException) {
			// No rendering platform (e.g. at design time): the window keeps its default icon.
			return null;
		}
	}

}
