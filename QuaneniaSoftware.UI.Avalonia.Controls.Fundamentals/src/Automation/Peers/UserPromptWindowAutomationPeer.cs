using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="UserPromptWindow" /> types to UI automation.
/// </summary>
public class UserPromptWindowAutomationPeer : WindowAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptWindowAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="Control" />.</param>
	public UserPromptWindowAutomationPeer(UserPromptWindow owner)
		: base(owner)
	{
	}

	/// <inheritdoc />
	protected override string GetClassNameCore()
		=> Owner.GetType().Name;
}
