#nullable enable

using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// A strongly-typed resource class for looking up localized strings.
/// </summary>
public class Resources {

	private static ResourceManager? resourceManager;
	private static CultureInfo? resourceCulture;

	internal Resources() {
	}

	/// <summary>
	/// Gets the cached <see cref="System.Resources.ResourceManager"/> used by this class.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public static ResourceManager ResourceManager => resourceManager ??= new ResourceManager("QuaneniaSoftware.Properties.Fundamentals.Resources", typeof(Resources).Assembly);

	/// <summary>
	/// Gets or sets the culture used for resource lookups.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public static CultureInfo? Culture {
		get => resourceCulture;
		set => resourceCulture = value;
	}

}
