using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents the automation peer class for the <see cref="AvatarGroup" /> class.
/// </summary>
public class AvatarGroupAutomationPeer : ItemsControlAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="AvatarGroupAutomationPeer" /> class.
	/// </summary>
	public AvatarGroupAutomationPeer(AvatarGroup owner) : base(owner) {
	}

	/// <inheritdoc />
	///
	protected override string? GetLocalizedControlTypeCore() {
		// Only the spoken type name changes; the children are still exposed as items.
		return "avatar group";
	}
} 
