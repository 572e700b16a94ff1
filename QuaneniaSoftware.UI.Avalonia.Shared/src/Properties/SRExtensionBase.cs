using Avalonia.Markup.Xaml;

namespace QuaneniaSoftware.Properties;

/// <summary>
/// Provides the base class of the markup extensions that resolve a string resource by name.
/// </summary>
/// <typeparam name="TName">The enumeration of the string resource names.</typeparam>
public abstract class SRExtensionBase<TName> : MarkupExtension where TName : struct, Enum {

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	protected SRExtensionBase() {
	}

	/// <summary>
	/// Initializes a new instance of the class with the specified string resource name.
	/// </summary>
	/// <param name="name">The string resource name.</param>
	protected SRExtensionBase(TName name) {
		this.Name = name;
	}

	/// <summary>
	/// Gets or sets the string resource name.
	/// </summary>
	public abstract TName Name { get; set; }

	/// <summary>
	/// Returns the resolved string.
	/// </summary>
	/// <returns>The resolved string.</returns>
	public abstract string ProvideValue();

	/// <inheritdoc/>
	public sealed override object ProvideValue(IServiceProvider serviceProvider) => this.ProvideValue();

}
