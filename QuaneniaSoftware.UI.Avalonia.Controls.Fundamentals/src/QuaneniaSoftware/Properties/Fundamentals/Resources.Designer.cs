using System.Resources;

namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// Gives the resource manager of the default strings of the assembly, which Resources.resx holds.
/// </summary>
internal static class Resources {

	private static ResourceManager? resourceManager;

	/// <summary>
	/// Gets the cached <see cref="System.Resources.ResourceManager"/> of the default strings.
	/// </summary>
	public static ResourceManager ResourceManager => resourceManager ??= new ResourceManager("QuaneniaSoftware.Properties.Fundamentals.Resources", typeof(Resources).Assembly);

}
