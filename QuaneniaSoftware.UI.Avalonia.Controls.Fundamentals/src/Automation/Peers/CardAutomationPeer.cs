using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents the automation peer class for the <see cref="Card" /> class.
/// </summary>
public class CardAutomationPeer : ButtonAutomationPeer {


	/// <summary>
	/// Initializes a new instance of the <see cref="CardAutomationPeer" /> class.
	/// </summary>
	public CardAutomationPeer(Card owner) : base(owner) {
	}

	/// <inheritdoc />
	/// 
	protected override AutomationControlType GetAutomationControlTypeCore() {
		// The peer derives from the button peer but is reported as a group, so assistive tools
		// treat the card as a container.
		return AutomationControlType.Group;
	}

	/// <inheritdoc />
	/// 
	protected override string? GetLocalizedControlTypeCore() {
		return "card";
	}
} 
