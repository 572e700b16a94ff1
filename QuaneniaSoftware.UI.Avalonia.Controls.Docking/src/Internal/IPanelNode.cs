namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents a container of documents that belongs to an MDI host.
/// </summary>
internal interface IPanelNode : DockNode {

	/// <summary>
	/// Gets the MDI host of the container.
	/// </summary>
	IWindowNode? MdiHost { get; }

}
