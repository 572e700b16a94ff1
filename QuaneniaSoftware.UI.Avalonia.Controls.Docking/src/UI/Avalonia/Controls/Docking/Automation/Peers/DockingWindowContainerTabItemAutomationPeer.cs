namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>
/// Provides an automation peer for the <see cref="DockingWindowContainerTabItem" /> class.
/// </summary>
public class DockingWindowContainerTabItemAutomationPeer : ContentControlAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindowContainerTabItemAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">Instance of the owning <see cref="DockingWindowContainerTabItem" />.</param>
	public DockingWindowContainerTabItemAutomationPeer(DockingWindowContainerTabItem owner)
		: base(owner) {
	}

	private AutomationPeer? GetButtonPeer() {
		// The "button" is the docking window hosted as this tab's content; any other content gives
		// no peer.
		var content = (Owner.Content as DockingWindow);
		if (content is not null)
			return ControlAutomationPeer.CreatePeerForElement(content);
		return null;
	}

	/// <summary>Returns the type name associated with the automation control type.</summary>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.TabItem;

	/// <summary>Returns a string that uniquely identifies the control associated with the automation peer.</summary>
	protected override string GetAutomationIdCore() {
		var buttonAutomationId = GetButtonPeer()?.GetAutomationId();
		// Without a window id the tab uses its own id, or "" instead of null.
		if (String.IsNullOrEmpty(buttonAutomationId))
			return base.GetAutomationIdCore() ?? "";
		
		// Appends "Tab" to the window's id, for example "Window1Tab", so the tab and its window
		// keep distinct ids.
		return buttonAutomationId + "Tab";
	}

	/// <summary>
	/// Gets the collection of child elements of the <see cref="DockingWindowContainerTabItem" /> that are associated with
	/// <see cref="DockingWindowContainerTabItemAutomationPeer" />.
	/// </summary>
	/// <remarks>This method is called by <see cref="GetChildren" />.</remarks>
	protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
	{
		List<AutomationPeer>? collection = null;

		var children = base.GetChildrenCore();
		if (children != null) {
			foreach (var peer in children)
			{
				// Only text peers from the template are kept, so the header text is exposed
				// without the other template parts.
				if (peer != null && peer.GetAutomationControlType() == AutomationControlType.Text)
				{
					(collection ??= new()).Add(peer);
				}
			}
		}
		
		// The content window comes after the text peers.
		var buttonPeer = GetButtonPeer();
		if (buttonPeer is not null)
			(collection ??= new()).Add(buttonPeer);

		return collection?.AsReadOnly();
	}
	
	/// <summary>Returns the class name for the automation peer.</summary>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <summary>Returns the text label of the <see cref="DockingWindowContainerTabItem" /> that's associated with this automation peer.</summary>
	protected override string? GetNameCore() => ((Owner is DockingWindowContainerTabItem dockingWindowContainerTabItem) ? (dockingWindowContainerTabItem.Header as string) : null) ?? base.GetNameCore();

	/// <summary>
	/// Returns the control type for the automation peer as localized user-readable text.
	/// </summary>
	protected override string? GetLocalizedControlTypeCore() => "docking window container tab";
}
