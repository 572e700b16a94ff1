using System.Resources;

namespace QuaneniaSoftware.Properties.Bars;

/// <summary>
/// Provides access to the string resources of the assembly, including custom string overrides.
/// </summary>
public sealed class SR : SRBase {

	/// <summary>
	/// The instance is created lazily and shared by all the static members; two threads racing here
	/// may each build one, but the extra instance is dropped.
	/// </summary>
	private static volatile SR? instance;

	private SR() {
	}

	private static SR Instance => instance ??= new SR();

	/// <summary>
	/// Removes all custom strings.
	/// </summary>
	public static void ClearCustomStrings() {
		Instance.ClearCustomStringsCore();
	}

	/// <summary>
	/// Returns whether a custom string is defined for the specified name.
	/// </summary>
	/// <param name="name">The string resource name.</param>
	/// <returns><see langword="true"/> if a custom string is defined; otherwise, <see langword="false"/>.</returns>
	public static bool ContainsCustomString(SRName name) {
		// Every public member passes the enum member name as the resource key, so SRName members
		// must match the resource names exactly.
		return Instance.ContainsCustomStringCore(name.ToString());
	}

	/// <summary>
	/// Returns the custom string defined for the specified name.
	/// </summary>
	/// <param name="name">The string resource name.</param>
	/// <returns>The custom string.</returns>
	public static string GetCustomString(SRName name) {
		return Instance.GetCustomStringCore(name.ToString());
	}

	/// <summary>
	/// Returns the string for the specified name, formatted with the specified arguments.
	/// </summary>
	/// <param name="name">The string resource name.</param>
	/// <param name="args">The format arguments.</param>
	/// <returns>The resolved string.</returns>
	public static string GetString(SRName name, params object[] args) {
		// Custom strings set through SetCustomString take precedence in the base lookup over the
		// ResourceManager defaults.
		return Instance.GetStringCore(name.ToString(), args);
	}

	/// <summary>
	/// Removes the custom string defined for the specified name.
	/// </summary>
	/// <param name="name">The string resource name.</param>
	public static void RemoveCustomString(SRName name) {
		Instance.RemoveCustomStringCore(name.ToString());
	}

	/// <summary>
	/// Gets the <see cref="System.Resources.ResourceManager"/> that provides the default strings.
	/// </summary>
	public override ResourceManager ResourceManager => Resources.ResourceManager;

	/// <summary>
	/// Sets a custom string for the specified name.
	/// </summary>
	/// <param name="name">The string resource name.</param>
	/// <param name="value">The custom string.</param>
	public static void SetCustomString(SRName name, string value) {
		// The override lasts until RemoveCustomString or ClearCustomStrings is called, and it
		// applies across the whole process.
		Instance.SetCustomStringCore(name.ToString(), value);
	}

}
