using System.Collections.Concurrent;
using System.Globalization;
using System.Resources;

namespace QuaneniaSoftware.Properties;

/// <summary>
/// Provides the base class of the string resource classes: it resolves a string by name from the custom strings first,
/// then from the <see cref="System.Resources.ResourceManager"/>.
/// </summary>
public abstract class SRBase {

	/// <summary>
	/// The custom strings of this instance; the derived classes are process-wide singletons.
	/// </summary>
	private readonly ConcurrentDictionary<string, string> customStrings = new(StringComparer.Ordinal);

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	protected SRBase() {
	}

	/// <summary>
	/// Gets the <see cref="System.Resources.ResourceManager"/> that provides the default strings.
	/// </summary>
	public abstract ResourceManager ResourceManager { get; }

	/// <summary>
	/// Removes all custom strings.
	/// </summary>
	protected void ClearCustomStringsCore() => this.customStrings.Clear();

	/// <summary>
	/// Returns whether a custom string is defined for the specified name.
	/// </summary>
	/// <param name="name">The string resource name.</param>
	/// <returns><see langword="true"/> if a custom string is defined; otherwise, <see langword="false"/>.</returns>
	protected bool ContainsCustomStringCore(string name) => this.customStrings.ContainsKey(name);

	/// <summary>
	/// Returns the custom string defined for the specified name.
	/// </summary>
	/// <param name="name">The string resource name.</param>
	/// <returns>The custom string, or <see langword="null"/> when none is defined.</returns>
	protected string GetCustomStringCore(string name) => this.customStrings.TryGetValue(name, out var value) ? value : null!;

	/// <summary>
	/// Returns the string for the specified name, formatted with the specified arguments.
	/// </summary>
	/// <param name="name">The string resource name.</param>
	/// <param name="args">The format arguments; when there are none the string is returned unformatted.</param>
	/// <returns>The custom string if one is defined, else the resource string for the current UI culture, else the name itself.</returns>
	protected string GetStringCore(string name, object[] args) {
		if (!this.customStrings.TryGetValue(name, out var value))
			value = this.ResourceManager.GetString(name, CultureInfo.CurrentUICulture) ?? name;

		if (args is null || args.Length == 0)
			return value;

		return string.Format(CultureInfo.CurrentCulture, value, args);
	}

	/// <summary>
	/// Removes the custom string defined for the specified name.
	/// </summary>
	/// <param name="name">The string resource name.</param>
	protected void RemoveCustomStringCore(string name) => this.customStrings.TryRemove(name, out _);

	/// <summary>
	/// Sets a custom string for the specified name, which takes precedence over the resource string.
	/// </summary>
	/// <param name="name">The string resource name.</param>
	/// <param name="value">The custom string.</param>
	protected void SetCustomStringCore(string name, string value) {
		ArgumentNullException.ThrowIfNull(value);
		this.customStrings[name] = value;
	}

}
