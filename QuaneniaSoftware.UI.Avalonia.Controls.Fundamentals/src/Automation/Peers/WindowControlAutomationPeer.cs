using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="WindowControl" /> instances to UI automation.
/// </summary>
public class WindowControlAutomationPeer : ContentControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="WindowControlAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="Control" />.</param>
	public WindowControlAutomationPeer(WindowControl owner)
		: base(owner)
	{
	}

	/// <inheritdoc />
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.Window;

	/// <inheritdoc />
	protected override string GetClassNameCore()
		=> Owner.GetType().Name;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore()
		=> "windowcontrol";

	/// <inheritdoc />
	protected override string GetNameCore()
	{
		// The title takes priority as the accessible name; a null or empty title, or an owner that
		// is not a WindowControl, falls back to the base name lookup.
		var windowControl = Owner as WindowControl;
		var label = windowControl?.Title;

		// Check the title
		if (string.IsNullOrEmpty(label) == false)
			return label;

		// Let base class find the value
		return base.GetNameCore();
	}
}
