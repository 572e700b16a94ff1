namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents the place that a window left in a container, so that the window can be restored to it.
/// </summary>
internal class BreadcrumbItem : DockNode {

	/// <summary>
	/// The last depth handed out, so that a later breadcrumb is always deeper than an earlier one.
	/// </summary>
	private static int lastDepth;

	/// <summary>
	/// Initializes a new instance of the <see cref="BreadcrumbItem"/> class.
	/// </summary>
	/// <param name="uniqueId">The unique ID of the window.</param>
	/// <param name="index">The index that the window had in its container.</param>
	public BreadcrumbItem(Guid uniqueId, int index) {
		this.UniqueId = uniqueId;
		this.Index = index;
		this.Depth = Interlocked.Increment(ref lastDepth);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BreadcrumbItem"/> class that copies another breadcrumb.
	/// </summary>
	/// <param name="breadcrumb">The breadcrumb to copy.</param>
	public BreadcrumbItem(BreadcrumbItem breadcrumb) {
		ArgumentNullException.ThrowIfNull(breadcrumb);
		this.UniqueId = breadcrumb.UniqueId;
		this.Index = breadcrumb.Index;
		this.Depth = breadcrumb.Depth;
	}

	/// <summary>
	/// Gets the depth of the breadcrumb in the history of the windows: a later breadcrumb is deeper, and the deepest one
	/// of a window is restored first.
	/// </summary>
	public int Depth { get; internal set; }

	/// <summary>
	/// Gets the index that the window had in its container.
	/// </summary>
	public int Index { get; }

	/// <summary>
	/// Gets the unique ID of the window.
	/// </summary>
	public Guid UniqueId { get; }

	/// <inheritdoc/>
	IEnumerable<DockNode> DockNode.ChildNodes => Array.Empty<DockNode>();

}
