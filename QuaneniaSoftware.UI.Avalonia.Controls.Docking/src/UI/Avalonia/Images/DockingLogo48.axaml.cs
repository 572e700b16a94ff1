using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Images;

/// <summary>
/// Represents an image.
/// </summary>
public class DockingLogo48 : DrawingImage {
	
	/// <summary>
	/// Initializes a new instance of the <see cref="DockingLogo48"/> class.
	/// </summary>
	public DockingLogo48(IServiceProvider? serviceProvider = null) {
		// Fills this image from the paired axaml drawing; serviceProvider may be null.
		AvaloniaXamlLoader.Load(serviceProvider, this);
	}
}
