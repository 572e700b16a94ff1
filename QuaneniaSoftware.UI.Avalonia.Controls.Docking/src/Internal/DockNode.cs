namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents a node of the docking layout tree, which the <see cref="NodeSearch"/> methods walk.
/// </summary>
internal interface DockNode {

	/// <summary>
	/// Gets the child nodes of the node, in layout order.
	/// </summary>
	/// <value>The child nodes of the node.</value>
	IEnumerable<DockNode> ChildNodes { get; }

}
