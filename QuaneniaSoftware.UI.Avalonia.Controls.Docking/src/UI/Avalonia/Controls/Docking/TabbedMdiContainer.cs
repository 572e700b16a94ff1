using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Layout;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a group of tabbed documents in a <see cref="TabbedMdiHost"/>.
/// </summary>
public class TabbedMdiContainer : DockingWindowContainerBase, TabGroupTarget, IPanelNode {

	/// <summary>
	/// Initializes a new instance of the <see cref="TabbedMdiContainer"/> class.
	/// </summary>
	public TabbedMdiContainer() {
		this.State = DockingWindowState.Document;
	}

	/// <summary>
	/// Gets the MDI host of the container, which is the one of its dock host.
	/// </summary>
	internal IWindowNode? MdiHost => this.DockHost?.GetMdiHost();

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new TabbedMdiContainerAutomationPeer(this);

	/// <inheritdoc/>
	private protected override DockingWindowState GetTargetState(Dock? side) => DockingWindowState.Document;

	/// <inheritdoc/>
	private protected override bool SupportsAttach(DockHost source) => AllWindows(source, x => x.CanBecomeDocumentResolved);

	/// <inheritdoc/>
	private protected override bool SupportsInnerSideDock(DockHost source) => AllWindows(source, x => x.CanBecomeDocumentResolved);

	/// <inheritdoc/>
	private protected override bool SupportsOuterSideDock(DockHost source) => AllWindows(source, x => (x is ToolWindow) && x.CanDockResolved);

	/// <inheritdoc/>
	IWindowNode? IPanelNode.MdiHost => this.MdiHost;

	#region TabGroupTarget

	/// <inheritdoc/>
	Orientation IOrientedElement.Orientation => this.TabStripOrientation;

	/// <inheritdoc/>
	Size TabGroupTarget.TabPanelSize => this.TabPanelSize;

	/// <inheritdoc/>
	Dock TabGroupTarget.TabStripPlacement => this.TabStripPlacement;

	/// <inheritdoc/>
	bool TabGroupTarget.IsOverTabStrip(Point point) => this.IsOverTabStrip(point);

	/// <inheritdoc/>
	bool TabGroupTarget.IsOverTitleBar(Point point) => false;

	#endregion

}
