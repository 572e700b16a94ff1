using System.Resources;

namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// Provides access to the string resources of the assembly, including custom string overrides.
/// </summary>
public sealed class SR : SRBase {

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
		Instance.SetCustomStringCore(name.ToString(), value);
	}

}
