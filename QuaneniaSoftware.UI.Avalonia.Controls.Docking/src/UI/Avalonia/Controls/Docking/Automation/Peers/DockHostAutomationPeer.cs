namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>Exposes <see cref="DockHost" /> types to Microsoft UI Automation.</summary>
public class DockHostAutomationPeer : ControlAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="DockHostAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">Instance of the owning <see cref="DockHost" />.</param>
	public DockHostAutomationPeer(DockHost owner)
		: base(owner) {
	}
	
	/// <summary>Returns the type name associated with the automation control type.</summary>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;

	/// <summary>Returns a string that uniquely identifies the control associated with the automation peer.</summary>
	protected override string? GetAutomationIdCore() {
		string? s = base.GetAutomationIdCore();

		// Only when the parent is a dock site is the id prefixed, giving a form like "DockSite.X",
		// so hosts in different dock sites differ.
		if (GetParent() is DockSiteAutomationPeer dockSiteAutomationPeer) {
			string? parentAutomationId = dockSiteAutomationPeer.GetAutomationId();
			// A dock site without its own id falls back to its class name so the prefix is never
			// empty.
			if (String.IsNullOrEmpty(parentAutomationId))
				parentAutomationId = dockSiteAutomationPeer.GetClassName();
			s = parentAutomationId + "." + s;
		}

		return s;
	}

	/// <summary>
	/// The list is created lazily through the ref parameter, so it stays null when no auto-hide tab
	/// groups exist.
	/// </summary>
	private static void AddAutoHideWindowControls(ref List<AutomationPeer>? children, AutoHideTabStrip? autoHideTabStrip) {
		if (autoHideTabStrip == null)
			return;
		
		foreach (var window in autoHideTabStrip.Items.OfType<ToolWindowContainer>()) {
			// Items with no realized AutoHideTabGroup container are skipped rather than exposed as
			// raw windows.
			if ((autoHideTabStrip.ContainerFromItem(window) is not AutoHideTabGroup container))
				continue;
			if (ControlAutomationPeer.CreatePeerForElement(container) is not {} peer)
				continue;
			
			(children ??= new()).Add(peer);
		}
	}

	internal void RaiseChildrenChanged() => base.RaiseChildrenChangedEvent();

	/// <summary>
	/// Gets the collection of child elements of the <see cref="DockHost" /> that are associated with
	/// <see cref="DockHostAutomationPeer" />.
	/// </summary>
	/// <remarks>This method is called by <see cref="GetChildren" />.</remarks>
	protected override IReadOnlyList<AutomationPeer>? GetChildrenCore() {
		List<AutomationPeer>? children = null;

		// Children are ordered as the left, top, right and bottom auto-hide strips, then the main
		// child, then the popup.
		if (Owner is DockHost dockHost) {
			AddAutoHideWindowControls(ref children, dockHost.LeftAutoHideTabStrip);
			AddAutoHideWindowControls(ref children, dockHost.TopAutoHideTabStrip);
			AddAutoHideWindowControls(ref children, dockHost.RightAutoHideTabStrip);
			AddAutoHideWindowControls(ref children, dockHost.BottomAutoHideTabStrip);
			
			if (dockHost.Child is {} childElement) {
				if (ControlAutomationPeer.CreatePeerForElement(childElement) is {} childAutomationPeer) {
					(children ??= new()).Add(childAutomationPeer);
				}
			}

			// The open auto-hide popup is listed as a child only under the classic theme.
			if (dockHost.IsAutoHidePopupOpen == true && (dockHost.DockSite?.IsClassicTheme() ?? false)) {
				if (dockHost.autoHidePopup is { } popupControl) {
					if (ControlAutomationPeer.CreatePeerForElement(popupControl) is { } popupChildAutomationPeer) {
						(children ??= new()).Add(popupChildAutomationPeer);
					}
				}
			}
		}
		
		// Returns null rather than an empty list when nothing was found.
		return children?.AsReadOnly();
	}

	/// <summary>Returns the class name for the automation peer.</summary>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <summary>
	/// Returns the control type for the automation peer as localized user-readable text.
	/// </summary>
	protected override string? GetLocalizedControlTypeCore() => "dock host";
}
