using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a person as a round button showing a picture or, for text content, initials drawn by an
/// <see cref="Primitives.AvatarTextPresenter"/>.
/// </summary>
public class Avatar : Button {

	/// <summary>
	/// Initializes a new instance of the <see cref="Avatar"/> class.
	/// </summary>
	public Avatar() {
		AssemblyInfo.Instance.ValidateLicense(this);
	}

	/// <summary>
	/// Creates an <see cref="AvatarAutomationPeer"/> for this instance.
	/// </summary>
	/// <returns>An <see cref="AvatarAutomationPeer"/> for this instance.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new AvatarAutomationPeer(this);
	}
}
