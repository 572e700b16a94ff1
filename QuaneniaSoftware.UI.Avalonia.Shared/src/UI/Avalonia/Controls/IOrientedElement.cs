using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents an element that lays out its content along an <see cref="global::Avalonia.Layout.Orientation"/>.
/// </summary>
public interface IOrientedElement {

	/// <summary>
	/// Gets the orientation along which the element lays out its content.
	/// </summary>
	/// <value>An <see cref="global::Avalonia.Layout.Orientation"/> value.</value>
	Orientation Orientation { get; }

}
