using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Templates;

/// <summary>
/// Selects the template that builds the container of an item in an items control.
/// </summary>
public interface IItemContainerTemplateSelector {

	/// <summary>
	/// Returns the template that builds the container for the specified item.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <param name="parentItemsControl">The items control that the container is for.</param>
	/// <returns>The template, or <see langword="null"/> to use the default container.</returns>
	IDataTemplate? SelectTemplate(object? item, ItemsControl parentItemsControl);

}
