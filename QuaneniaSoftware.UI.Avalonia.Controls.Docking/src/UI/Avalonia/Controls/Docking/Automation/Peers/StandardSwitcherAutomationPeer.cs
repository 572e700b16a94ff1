namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Automation.Provider;

/// <summary>Exposes <see cref="StandardSwitcher" /> types to Microsoft UI Automation.</summary>
public class StandardSwitcherAutomationPeer : ControlAutomationPeer, ISelectionProvider {
	/// <summary>
	/// Initializes a new instance of the <see cref="StandardSwitcherAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">Instance of the owning <see cref="StandardSwitcher" />.</param>
	public StandardSwitcherAutomationPeer(StandardSwitcher owner)
		: base(owner) {
	}

	/// <summary>
	/// The switcher reports single selection with a required selection.
	/// </summary>
	bool ISelectionProvider.CanSelectMultiple => false;

	bool ISelectionProvider.IsSelectionRequired => true;

	/// <summary>
	/// Unlike the children query, this always returns a list, empty when there is no inner panel or
	/// no selected item.
	/// </summary>
	IReadOnlyList<AutomationPeer> ISelectionProvider.GetSelection() {
		var peers = new List<AutomationPeer>();
		if (Owner is StandardSwitcher standardSwitcher) {
			if (standardSwitcher.InnerPanel is {} innerPanel) {
				// Only StandardSwitcherItem children of the inner panel take part; other panel
				// children are ignored.
				foreach (var switcherItem in innerPanel.Children.OfType<StandardSwitcherItem>()) {
					if (switcherItem?.IsSelected == true) {
						var peer = ControlAutomationPeer.CreatePeerForElement(switcherItem);
						if (peer != null)
							peers.Add(peer);
					}
				}
			}
		}
		return peers.AsReadOnly();
	}
	
	/// <summary>
	/// Both old and new values are passed as null, which signals a change without giving the
	/// selection itself.
	/// </summary>
	internal void RaiseSelectionChanged() => this.RaisePropertyChangedEvent(SelectionPatternIdentifiers.SelectionProperty, null, null);

	/// <summary>Returns the type name associated with the automation control type.</summary>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.List;

	/// <summary>
	/// Gets the collection of child elements of the <see cref="StandardSwitcher" /> that are associated with
	/// <see cref="StandardSwitcherAutomationPeer" />.
	/// </summary>
	/// <remarks>This method is called by <see cref="AutomationPeer.GetChildren()" />.</remarks>
	protected override IReadOnlyList<AutomationPeer>? GetChildrenCore() {
		List<AutomationPeer>? collection = null;

		if (Owner is StandardSwitcher standardSwitcher) {
			if (standardSwitcher.InnerPanel is { } innerPanel) {
				foreach (var switcherItem in innerPanel.Children.OfType<StandardSwitcherItem>()) {
					if (switcherItem != null) {
						var peer = ControlAutomationPeer.CreatePeerForElement(switcherItem);
						if (peer != null)
							(collection ??= new()).Add(peer);
					}
				}
			}
		}
		
		return collection?.AsReadOnly();
	}

	/// <summary>Returns the class name for the automation peer.</summary>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <summary>
	/// Returns the control type for the automation peer as localized user-readable text.
	/// </summary>
	protected override string? GetLocalizedControlTypeCore() => "standard switcher";

	/// <summary>Returns the text label of the <see cref="StandardSwitcher" /> that's associated with this automation peer.</summary>
	protected override string? GetNameCore() => "Switcher";
}
