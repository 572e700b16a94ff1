using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a clickable card that groups related content on a raised surface.
/// </summary>
public class Card : Button {

	/// <summary>
	/// Initializes a new instance of the <see cref="Card"/> class.
	/// </summary>
	public Card() {
		AssemblyInfo.Instance.ValidateLicense(this);
	}

	/// <summary>
	/// Creates a <see cref="CardAutomationPeer"/> for this instance.
	/// </summary>
	/// <returns>A <see cref="CardAutomationPeer"/> for this instance.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new CardAutomationPeer(this);
	}
}
