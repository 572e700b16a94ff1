using Avalonia;
using Avalonia.Controls;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents an MDI host that shows documents in groups of tabs, which can be split side by side.
/// </summary>
public class TabbedMdiHost : Border, DockNode, DockablePanel, DockTarget, IWindowNode {

	private bool isChildChanging;

	/// <summary>
	/// Gets or sets the <see cref="Docking.DockHost"/> that shows the MDI host.
	/// </summary>
	public DockHost? DockHost { get; set; }

	/// <summary>
	/// Gets the <see cref="Docking.DockSite"/> of the MDI host.
	/// </summary>
	public DockSite? DockSite => this.DockHost?.DockSite;

	/// <summary>
	/// Gets the document in front: the primary document of the dock site when it is here, else the last active one.
	/// </summary>
	public DockingWindow? PrimaryWindow {
		get {
			var documents = this.GetDocuments();
			var primaryDocument = this.DockSite?.PrimaryDocument;
			if ((primaryDocument is not null) && documents.Contains(primaryDocument))
				return primaryDocument;
			return documents.OrderByDescending(x => x.LastActiveDateTime).FirstOrDefault();
		}
	}

	/// <summary>
	/// Returns the documents of the MDI host.
	/// </summary>
	/// <returns>The documents.</returns>
	internal IList<DockingWindow> GetDocuments() => NodeSearch.FindNodes<DockingWindow>(this).Select(x => x.GetNode()).ToList();

	/// <summary>
	/// Sets whether the child is being replaced as part of a docking operation.
	/// </summary>
	/// <param name="value">A value indicating whether the child is being replaced.</param>
	internal void SetIsChildChanging(bool value) => this.isChildChanging = value;

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
		base.OnPropertyChanged(change);
		if ((change.Property == ChildProperty) && !this.isChildChanging)
			this.DockHost?.SetIsLayoutPending(true);
	}

	#region IWindowNode

	/// <inheritdoc/>
	void IWindowNode.AddRange(IEnumerable<DockingWindow> windows) {
		foreach (var window in windows)
			((IWindowNode)this).RestoreToDefaultLocation(window);
	}

	/// <inheritdoc/>
	void IWindowNode.BringToFront(DockingWindow window) {
		if (window.ParentContainer is TabbedMdiContainer container)
			container.SelectedWindow = window;
	}

	/// <inheritdoc/>
	IWindowNode IWindowNode.CloneForFloatingDockHost() => new TabbedMdiHost { Background = this.Background };

	/// <inheritdoc/>
	void IWindowNode.NotifyDockHostInvalidated() => this.InvalidateMeasure();

	/// <inheritdoc/>
	void IWindowNode.Remove(DockingWindow window, bool leaveBreadcrumb) {
		if (window.ParentContainer is not TabbedMdiContainer container)
			return;

		if (leaveBreadcrumb)
			container.RemoveWindowAndLeaveBreadcrumb(window);
		else
			container.RemoveWindow(window);
	}

	/// <inheritdoc/>
	bool IWindowNode.RestoreToDefaultLocation(DockingWindow window) {
		var dockHost = this.DockHost;
		var dockSite = this.DockSite;
		if ((window is null) || (dockHost is null) || (dockSite is null))
			return false;

		// A new document joins the group of the primary document, else the first group, else a new group
		var containers = NodeSearch.FindNodes<TabbedMdiContainer>(this).Select(x => x.GetNode()).ToList();
		var container = (this.PrimaryWindow?.ParentContainer as TabbedMdiContainer) ?? containers.FirstOrDefault();
		if (container is null) {
			container = dockSite.CreateTabbedMdiContainer(dockHost);
			var child = this.Child;
			if (child is null) {
				this.Child = container;
			}
			else {
				var splitContainer = DockSite.CreateSplitContainer(dockHost, global::Avalonia.Layout.Orientation.Horizontal);
				try {
					this.SetIsChildChanging(true);
					this.Child = splitContainer;
				}
				finally {
					this.SetIsChildChanging(false);
				}
				splitContainer.Children.Add(child);
				splitContainer.Children.Add(container);
			}
		}

		var index = dockSite.AreNewTabsInsertedBeforeExistingTabs ? 0 : container.Windows.Count;
		window.ContainerDockedSize = container.GetContainerDockedSize();
		container.Windows.Insert(index, window);
		return true;
	}

	#endregion

	#region DockNode, DockablePanel and DockTarget

	/// <inheritdoc/>
	IEnumerable<DockNode> DockNode.ChildNodes => (this.Child is DockNode node) ? new[] { node } : Array.Empty<DockNode>();

	/// <inheritdoc/>
	Size DockablePanel.DockedSize { get; set; } = new Size(400, 300);

	/// <inheritdoc/>
	Size DockablePanel.MinSize => default;

	/// <inheritdoc/>
	Size DockablePanel.MaxSize => new Size(double.PositiveInfinity, double.PositiveInfinity);

	/// <inheritdoc/>
	bool DockablePanel.ContainsDockingWindows => this.GetDocuments().Count > 0;

	/// <inheritdoc/>
	bool DockablePanel.ContainsWorkspace => false;

	/// <inheritdoc/>
	bool DockTarget.HasDockGuides => !NodeSearch.FindNodes<TabbedMdiContainer>(this).Any(x => x.GetNode().Windows.Count > 0);

	/// <inheritdoc/>
	bool DockTarget.RequiresReverseOrderInsertion => false;

	/// <inheritdoc/>
	DockingWindowState DockTarget.GetState(Dock? side) => side.HasValue ? DockingWindowState.Docked : DockingWindowState.Document;

	/// <inheritdoc/>
	bool DockTarget.SupportsAttach(DockHost source) => source.GetDraggedWindows().All(x => x.CanBecomeDocumentResolved);

	/// <inheritdoc/>
	bool DockTarget.SupportsInnerSideDock(DockHost source) => source.GetDraggedWindows().All(x => (x is ToolWindow) && x.CanDockResolved);

	/// <inheritdoc/>
	bool DockTarget.SupportsOuterSideDock(DockHost source) => false;

	#endregion

}
