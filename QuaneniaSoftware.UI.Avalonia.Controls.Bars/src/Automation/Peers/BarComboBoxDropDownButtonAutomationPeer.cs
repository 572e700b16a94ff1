using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarComboBoxDropDownButton"/> types to UI Automation.
/// </summary>
public class BarComboBoxDropDownButtonAutomationPeer : BarPopupButtonBaseAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarComboBoxDropDownButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarComboBoxDropDownButtonAutomationPeer(BarComboBoxDropDownButton owner)
		: base(owner) {
	}

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "bar combo box drop-down button";
}
