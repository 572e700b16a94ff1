using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarSplitButton"/> types to UI Automation.
/// </summary>
public class BarSplitButtonAutomationPeer : BarPopupButtonAutomationPeer, IInvokeProvider {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarSplitButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarSplitButtonAutomationPeer(BarSplitButton owner)
		: base(owner) {
	}

	/// <summary>
	/// Clicks the button part, which runs the command.
	/// </summary>
	void IInvokeProvider.Invoke() {
		if (!this.IsEnabled())
			throw new ElementNotEnabledException();

		((BarSplitButton)this.Owner).RaiseClickEvent();
	}

	/// <inheritdoc />
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.SplitButton;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "bar split button";
}
