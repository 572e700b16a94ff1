using System;
using Avalonia.Markup.Xaml;

namespace QuaneniaSoftware.Properties.Bars;

/// <summary>
/// Provides a markup extension that resolves a string resource.
/// </summary>
public class SRExtension : SRExtensionBase<SRName> {

	/// <summary>
	/// This field backs Name, and the Name setter assigns it when the extension is created from
	/// markup.
	/// </summary>
	private SRName name;

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	public SRExtension() {
	}

	/// <summary>
	/// Initializes a new instance of the class with the specified string resource name.
	/// </summary>
	/// <param name="name">The string resource name.</param>
	public SRExtension(SRName name) : base(name) {
	}

	/// <summary>
	/// Gets or sets the string resource name.
	/// </summary>
	[ConstructorArgument("name")]
	public override SRName Name {
		get => name;
		set => name = value;
	}

	/// <summary>
	/// Returns the resolved string.
	/// </summary>
	/// <returns>The resolved string.</returns>
	public override string ProvideValue() {
		// No format arguments are passed, so format strings that have placeholders are returned
		// unfilled or as the base formats them.
		return SR.GetString(Name, Array.Empty<object>());
	}

}
