using System.Resources;

namespace QuaneniaSoftware.Properties.Shared;

/// <summary>
/// Provides access to the shared string resources.
/// </summary>
public sealed class SR : SRBase {

	private static volatile SR? instance;

	private static ResourceManager? resourceManager;

	private SR() {
	}

	private static SR Instance => instance ??= new SR();

	/// <summary>
	/// Returns the string for the specified name, formatted with the specified arguments.
	/// </summary>
	/// <param name="name">The string resource name.</param>
	/// <param name="args">The format arguments.</param>
	/// <returns>The resolved string.</returns>
	public static string GetString(SRName name, params object[] args) {
		return Instance.GetStringCore(name.ToString(), args);
	}

	/// <summary>
	/// Gets the <see cref="System.Resources.ResourceManager"/> that provides the default strings.
	/// </summary>
	public override ResourceManager ResourceManager => resourceManager ??= new ResourceManager("QuaneniaSoftware.Properties.Shared.Resources", typeof(SR).Assembly);

}
