namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>
/// Provides a base automation peer class for <see cref="DockingWindowContainerBase" /> types.
/// </summary>
public abstract class DockingWindowContainerBaseAutomationPeer : ControlAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindowContainerBaseAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">Instance of the owning <see cref="DockingWindowContainerBase" />.</param>
	protected DockingWindowContainerBaseAutomationPeer(DockingWindowContainerBase owner)
		: base(owner) {
	}

	/// <summary>Returns the type name associated with the automation control type.</summary>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Tab;

	/// <summary>Returns a string that uniquely identifies the control associated with the automation peer.</summary>
	protected override string? GetAutomationIdCore() {
		string? automationId = base.GetAutomationIdCore();

		// An explicit automation id is used unchanged; only a missing one is built from ancestors.
		if (String.IsNullOrEmpty(automationId)) {
			automationId = GetClassNameCore();

			AutomationPeer peer = this;
			AutomationPeer? parent = peer.GetParent();
			// Walks up through split containers, workspaces, dock hosts and dock sites, prefixing
			// each with "__", for example "DockSite__SplitContainer[1]__ToolWindowContainer".
			while (parent is not null) {
				// Only split container parents add the child's index, so sibling containers get
				// different ids.
				bool hasIndex = parent is SplitContainerAutomationPeer;
				bool isDockSite = parent is DockSiteAutomationPeer;
				if (!hasIndex && !isDockSite && parent is not (WorkspaceAutomationPeer or DockHostAutomationPeer))
					break;

				// Use the class name if the containing peer has no Automation Id
				string? parentAutomationId = parent.GetAutomationId();
				bool hasParentAutomationId = !String.IsNullOrEmpty(parentAutomationId);
				if (!hasParentAutomationId)
					parentAutomationId = parent.GetClassName();

				if (hasIndex) {
					// Get index in parent's children list
					int index = parent.GetChildren().ToList().IndexOf(peer);
					// A peer not found among the parent's children gets no index suffix.
					if (index != -1)
						parentAutomationId += $"[{index}]";
				}

				automationId = parentAutomationId + "__" + automationId;

				// The walk stops at the first ancestor that has its own id, or at the dock site,
				// so ids stay short yet anchored.
				if (hasParentAutomationId || isDockSite)
					break;

				peer = parent;
				parent = peer.GetParent();
			}
		}

		return automationId;
	}

	/// <summary>
	/// Gets the collection of child elements of the <see cref="DockingWindowContainerBase" /> that are associated with
	/// <see cref="DockingWindowContainerBaseAutomationPeer" />.
	/// </summary>
	/// <remarks>This method is called by <see cref="GetChildren" />.</remarks>
	protected override IReadOnlyList<AutomationPeer>? GetChildrenCore() {
		// Of the base children only title bar peers are kept; the remaining visuals are replaced
		// below.
		List<AutomationPeer>? collection = base.GetChildrenCore()?.OfType<TitleBarPanelAutomationPeer>().Cast<AutomationPeer>().ToList();

		if (Owner is DockingWindowContainerBase dockingWindowContainer) {
			if (dockingWindowContainer.TabControl?.TabPanel is { } tabPanel) {
				// The classic tab panel is exposed only while at least one of its children is
				// visible.
				if (tabPanel.Children.OfType<Visual>().Any(x => x.IsVisible)) {
					if (ControlAutomationPeer.CreatePeerForElement(tabPanel) is { } tabPanelPeer) {
						(collection ??= new()).Add(tabPanelPeer);
					}
				}
			}

			var tabItems = dockingWindowContainer.GetTabItems().ToArray();
			// When tab items exist they stand for the windows; without tabs the windows are
			// exposed directly, so no window appears twice.
			if (tabItems.Length > 0) {
				foreach (var tabItem in tabItems) {
					if (tabItem != null) {
						var peer = ControlAutomationPeer.CreatePeerForElement(tabItem);
						if (peer is not null) {
							(collection ??= new()).Add(peer);
						}
					}
				}
			} else {
				foreach (var dockingWindow in dockingWindowContainer.WindowsCore) {
					if (dockingWindow != null) {
						var peer = ControlAutomationPeer.CreatePeerForElement(dockingWindow);
						if (peer is not null) {
							(collection ??= new()).Add(peer);
						}
					}
				}
			}
		}

		return collection?.AsReadOnly();
	}

	/// <summary>Returns the class name for the automation peer.</summary>
	protected override string GetClassNameCore() => Owner.GetType().Name;
}
