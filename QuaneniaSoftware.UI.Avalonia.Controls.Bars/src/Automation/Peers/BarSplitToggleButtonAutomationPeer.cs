using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarSplitToggleButton"/> types to UI Automation.
/// </summary>
public class BarSplitToggleButtonAutomationPeer : BarSplitButtonAutomationPeer, IToggleProvider {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarSplitToggleButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarSplitToggleButtonAutomationPeer(BarSplitToggleButton owner)
		: base(owner) {
	}

	/// <inheritdoc />
	ToggleState IToggleProvider.ToggleState => ((BarSplitToggleButton)this.Owner).IsChecked ? ToggleState.On : ToggleState.Off;

	/// <inheritdoc />
	void IToggleProvider.Toggle() {
		if (!this.IsEnabled())
			throw new ElementNotEnabledException();

		((BarSplitToggleButton)this.Owner).Toggle();
	}

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "bar split toggle button";
}
