using System.Globalization;
using System.Xml.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

/// <summary>
/// Represents a <see cref="DockingWindow"/> in a saved layout.
/// </summary>
public class XmlDockingWindow {

	/// <summary>
	/// The name of the XML element.
	/// </summary>
	internal const string ElementName = "Window";

	/// <summary>
	/// Gets or sets the kind of the window.
	/// </summary>
	public DockingWindowItemKind Kind { get; set; }

	/// <summary>
	/// Gets or sets the name of the window.
	/// </summary>
	public string? Name { get; set; }

	/// <summary>
	/// Gets or sets the title of the window.
	/// </summary>
	public string? Title { get; set; }

	/// <summary>
	/// Gets or sets the unique ID of the window.
	/// </summary>
	public Guid UniqueId { get; set; }

	/// <summary>
	/// Creates the node of a window.
	/// </summary>
	/// <param name="window">The window.</param>
	/// <returns>The node.</returns>
	internal static XmlDockingWindow FromWindow(DockingWindow window) => new XmlDockingWindow {
		Kind = (window is ToolWindow) ? DockingWindowItemKind.Tool : DockingWindowItemKind.Document,
		Name = window.Name,
		Title = window.Title,
		UniqueId = window.UniqueId,
	};

	/// <summary>
	/// Reads the node of a window from XML.
	/// </summary>
	/// <param name="element">The XML element.</param>
	/// <returns>The node.</returns>
	internal static XmlDockingWindow FromXElement(XElement element) => new XmlDockingWindow {
		Kind = Enum.TryParse<DockingWindowItemKind>((string?)element.Attribute(nameof(Kind)), out var kind) ? kind : DockingWindowItemKind.Tool,
		Name = (string?)element.Attribute(nameof(Name)),
		Title = (string?)element.Attribute(nameof(Title)),
		UniqueId = Guid.TryParse((string?)element.Attribute("Id"), out var uniqueId) ? uniqueId : Guid.Empty,
	};

	/// <summary>
	/// Writes the node to XML.
	/// </summary>
	/// <returns>The XML element.</returns>
	internal XElement ToXElement() => new XElement(ElementName,
		new XAttribute("Id", this.UniqueId.ToString("D", CultureInfo.InvariantCulture)),
		new XAttribute(nameof(this.Kind), this.Kind),
		(this.Name is null) ? null : new XAttribute(nameof(this.Name), this.Name),
		(this.Title is null) ? null : new XAttribute(nameof(this.Title), this.Title));

}
