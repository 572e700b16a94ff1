using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents the automation peer class for the <see cref="Avatar" /> class.
/// </summary>
public class AvatarAutomationPeer : ButtonAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="AvatarAutomationPeer" /> class.
	/// </summary>
	public AvatarAutomationPeer(Avatar owner) : base(owner) {
	}

	/// <inheritdoc />
	///
	protected override string? GetLocalizedControlTypeCore() {
		// The owner keeps the button's automation type, so it stays invokable; only the spoken
		// type name changes.
		return "avatar";
	}
} 
