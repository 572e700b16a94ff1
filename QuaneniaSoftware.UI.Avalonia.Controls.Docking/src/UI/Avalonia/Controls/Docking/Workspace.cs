using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents the central area of a dock host, around which tool windows dock; its content is usually an MDI host.
/// </summary>
public class Workspace : ContentControl, DockNode, DockablePanel, DockTarget {

	/// <summary>
	/// Gets the <see cref="Docking.DockHost"/> that shows the workspace.
	/// </summary>
	public DockHost? DockHost { get; internal set; }

	/// <summary>
	/// Gets or sets the size of the workspace when docked; in a split container the workspace takes the space that the
	/// other children leave.
	/// </summary>
	public Size DockedSize { get; set; } = new Size(400, 300);

	/// <summary>
	/// Gets the <see cref="Docking.DockSite"/> of the workspace.
	/// </summary>
	public DockSite? DockSite => this.DockHost?.DockSite;

	/// <summary>
	/// Gets the maximum size of the workspace.
	/// </summary>
	public Size MaxSize => new Size(this.MaxWidth, this.MaxHeight);

	/// <summary>
	/// Gets the minimum size of the workspace.
	/// </summary>
	public Size MinSize => new Size(this.MinWidth, this.MinHeight);

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new WorkspaceAutomationPeer(this);

	/// <inheritdoc/>
	IEnumerable<DockNode> DockNode.ChildNodes => (this.Content is DockNode node) ? new[] { node } : Array.Empty<DockNode>();

	/// <inheritdoc/>
	bool DockablePanel.ContainsDockingWindows => NodeSearch.FindNodes<DockingWindow>(this).Count > 0;

	/// <inheritdoc/>
	bool DockablePanel.ContainsWorkspace => true;

	/// <inheritdoc/>
	bool DockTarget.HasDockGuides => this.Content is not IWindowNode;

	/// <inheritdoc/>
	bool DockTarget.RequiresReverseOrderInsertion => false;

	/// <inheritdoc/>
	DockingWindowState DockTarget.GetState(Dock? side) => side.HasValue ? DockingWindowState.Docked : DockingWindowState.Document;

	/// <inheritdoc/>
	bool DockTarget.SupportsAttach(DockHost source) => false;

	/// <inheritdoc/>
	bool DockTarget.SupportsInnerSideDock(DockHost source) => source.GetDraggedWindows().All(x => (x is ToolWindow) && x.CanDockResolved);

	/// <inheritdoc/>
	bool DockTarget.SupportsOuterSideDock(DockHost source) => false;

}
