using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;

namespace QuaneniaSoftware.UI.Avalonia.Media;

/// <summary>
/// Provides the shared images by key, such as <c>QuaneniaSharedImageSourceWarning</c>.
/// </summary>
/// <remarks>
/// An image is looked up in the resources of the current application first (so an application can replace it),
/// then among the shared images, in both cases for the current theme variant.
/// </remarks>
public class ImageProvider : AvaloniaObject {

	/// <summary>
	/// Identifies the <c>CanAdapt</c> attached property: whether an image may be adapted to the theme (e.g. recolored);
	/// <see langword="true"/> by default, and set to <see langword="false"/> on images such as logos that must keep their colors.
	/// </summary>
	public static readonly AttachedProperty<bool> CanAdaptProperty
		= AvaloniaProperty.RegisterAttached<ImageProvider, AvaloniaObject, bool>("CanAdapt", defaultValue: true);

	private static readonly Uri ImagesUri = new("avares://QuaneniaSoftware.UI.Avalonia.Shared/src/UI/Avalonia/Media/Images.axaml");

	private ResourceDictionary? images;

	/// <summary>
	/// Gets the default image provider.
	/// </summary>
	public static ImageProvider Default { get; } = new ImageProvider();

	/// <summary>
	/// Gets the dictionary of the shared images, loaded on first use.
	/// </summary>
	private ResourceDictionary Images => this.images ??= (ResourceDictionary)AvaloniaXamlLoader.Load(ImagesUri);

	/// <summary>Gets the value of the <c>CanAdapt</c> attached property.</summary>
	/// <param name="obj">The object, usually an image.</param>
	/// <returns>The value.</returns>
	public static bool GetCanAdapt(AvaloniaObject obj) => obj.GetValue(CanAdaptProperty);

	/// <summary>Sets the value of the <c>CanAdapt</c> attached property.</summary>
	/// <param name="obj">The object, usually an image.</param>
	/// <param name="value">The value.</param>
	public static void SetCanAdapt(AvaloniaObject obj, bool value) => obj.SetValue(CanAdaptProperty, value);

	/// <summary>
	/// Returns the image with the specified key.
	/// </summary>
	/// <param name="key">The image key.</param>
	/// <returns>The image (an <see cref="IImage"/>), or <see langword="null"/> when no image has the key.</returns>
	public IImage? GetImageSource(string key) {
		if (string.IsNullOrEmpty(key))
			return null;

		var application = Application.Current;
		var themeVariant = application?.ActualThemeVariant ?? ThemeVariant.Light;
		if (application is not null && application.TryGetResource(key, themeVariant, out var value) && value is IImage appImage)
			return appImage;

		return this.Images.TryGetResource(key, themeVariant, out value) ? value as IImage : null;
	}

}
