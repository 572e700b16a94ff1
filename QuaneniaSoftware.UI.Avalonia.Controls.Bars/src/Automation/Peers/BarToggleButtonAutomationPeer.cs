using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarToggleButton"/> types to UI Automation.
/// </summary>
public class BarToggleButtonAutomationPeer : BarButtonAutomationPeer, IToggleProvider {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarToggleButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarToggleButtonAutomationPeer(BarToggleButton owner)
		: base(owner) {
	}

	/// <inheritdoc />
	ToggleState IToggleProvider.ToggleState => ((BarToggleButton)this.Owner).IsChecked ? ToggleState.On : ToggleState.Off;

	/// <inheritdoc />
	void IToggleProvider.Toggle() {
		if (!this.IsEnabled())
			throw new ElementNotEnabledException();

		((BarToggleButton)this.Owner).Toggle();
	}

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "bar toggle button";
}
