using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Templates;

/// <summary>
/// Selects the data template that shows an item in its container.
/// </summary>
public interface IDataTemplateSelector {

	/// <summary>
	/// Returns the data template for the specified item.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <param name="container">The container that shows the item.</param>
	/// <returns>The template, or <see langword="null"/> to use the default template.</returns>
	IDataTemplate? SelectTemplate(object? item, Control container);

}
