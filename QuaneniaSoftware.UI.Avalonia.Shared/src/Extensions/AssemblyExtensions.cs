using System.Reflection;

namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Provides extension methods for <see cref="Assembly"/> objects.
/// </summary>
public static class AssemblyExtensions {

	/// <summary>
	/// Returns the title of the assembly, from its <see cref="AssemblyTitleAttribute"/>, else its <see cref="AssemblyProductAttribute"/>.
	/// </summary>
	/// <param name="assembly">The assembly.</param>
	/// <returns>The title, or <see langword="null"/> when the assembly names none.</returns>
	public static string? GetTitleMetadata(this Assembly assembly) {
		if (assembly is null)
			return null;

		var title = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
		if (!string.IsNullOrWhiteSpace(title))
			return title;

		var product = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
		return string.IsNullOrWhiteSpace(product) ? null : product;
	}

}
