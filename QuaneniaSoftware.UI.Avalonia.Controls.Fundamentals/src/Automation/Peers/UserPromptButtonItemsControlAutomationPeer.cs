using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="UserPromptButtonItemsControl" /> instances to UI automation.
/// </summary>
public class UserPromptButtonItemsControlAutomationPeer : ItemsControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptButtonItemsControlAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="Control" />.</param>
	public UserPromptButtonItemsControlAutomationPeer(UserPromptButtonItemsControl owner)
		: base(owner)
	{
	}

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore()
		=> "buttons";
}
