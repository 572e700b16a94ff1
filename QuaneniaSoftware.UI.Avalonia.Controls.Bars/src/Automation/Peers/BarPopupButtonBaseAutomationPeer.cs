using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarPopupButtonBase"/> types to UI Automation.
/// </summary>
public class BarPopupButtonBaseAutomationPeer : ControlAutomationPeer, IExpandCollapseProvider {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarPopupButtonBaseAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarPopupButtonBaseAutomationPeer(BarPopupButtonBase owner)
		: base(owner) {
	}

	/// <inheritdoc />
	ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState
		=> ((BarPopupButtonBase)this.Owner).IsOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;

	/// <inheritdoc />
	bool IExpandCollapseProvider.ShowsMenu => true;

	/// <inheritdoc />
	void IExpandCollapseProvider.Collapse() {
		if (!this.IsEnabled())
			throw new ElementNotEnabledException();

		((BarPopupButtonBase)this.Owner).Close();
	}

	/// <inheritdoc />
	void IExpandCollapseProvider.Expand() {
		if (!this.IsEnabled())
			throw new ElementNotEnabledException();

		((BarPopupButtonBase)this.Owner).Open();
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

	/// <summary>
	/// Discards the cached children, whose popup items change each time the popup opens.
	/// </summary>
	internal void ResetChildrenCache() => this.InvalidateChildren();

	/// <inheritdoc />
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Button;

	/// <inheritdoc />
	protected override string? GetAutomationIdCore() => this.ResolveAutomationId(base.GetAutomationIdCore);

	/// <inheritdoc />
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "popup button";

	/// <inheritdoc />
	protected override string? GetNameCore() => this.ResolveName(base.GetNameCore);
}
