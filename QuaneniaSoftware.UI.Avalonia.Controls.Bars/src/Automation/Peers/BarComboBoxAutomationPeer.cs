using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarComboBox"/> types to UI Automation.
/// </summary>
public class BarComboBoxAutomationPeer : BarGalleryBaseAutomationPeer, IExpandCollapseProvider {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarComboBoxAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarComboBoxAutomationPeer(BarComboBox owner)
		: base(owner) {
	}

	/// <inheritdoc />
	ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState
		=> ((BarComboBox)this.Owner).IsPopupOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;

	/// <inheritdoc />
	bool IExpandCollapseProvider.ShowsMenu => true;

	/// <inheritdoc />
	void IExpandCollapseProvider.Collapse() {
		if (!this.IsEnabled())
			throw new ElementNotEnabledException();

		((BarComboBox)this.Owner).IsPopupOpen = false;
	}

	/// <inheritdoc />
	void IExpandCollapseProvider.Expand() {
		if (!this.IsEnabled())
			throw new ElementNotEnabledException();

		((BarComboBox)this.Owner).IsPopupOpen = true;
	}

	/// <summary>
	/// Raises the automation event for a change of the expand/collapse state.
	/// </summary>
	/// <param name="isOpen">Whether the popup is now open.</param>
	internal void RaiseExpandCollapseStatePropertyChangedAutomationEvent(bool isOpen) {
		this.RaisePropertyChangedEvent(
			ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
			isOpen ? ExpandCollapseState.Collapsed : ExpandCollapseState.Expanded,
			isOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed);
	}

	/// <inheritdoc />
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ComboBox;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "bar combo box";
}
