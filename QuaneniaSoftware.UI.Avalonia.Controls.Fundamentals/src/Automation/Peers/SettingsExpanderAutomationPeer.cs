using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="SettingsExpander" /> types to UI automation.
/// </summary>
public class SettingsExpanderAutomationPeer : ItemsControlAutomationPeer, IExpandCollapseProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SettingsExpanderAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="Control" />.</param>
	public SettingsExpanderAutomationPeer(SettingsExpander owner)
		: base(owner)
	{
	}

	/// <inheritdoc />
	public void Collapse()
	{
		// A disabled expander throws rather than silently ignoring the request.
		if (IsEnabled())
		{
			if (Owner is SettingsExpander owner)
				owner.IsExpanded = false;
		}
		else
			throw new ElementNotEnabledException();
	}

	/// <inheritdoc />
	public void Expand()
	{
		if (IsEnabled())
		{
			if (Owner is SettingsExpander owner)
				owner.IsExpanded = true;
		}
		else
			throw new ElementNotEnabledException();
	}

	/// <inheritdoc />
	public ExpandCollapseState ExpandCollapseState
	{
		get
		{
			// Any owner that is not a SettingsExpander reports Collapsed, matching the default
			// IsExpanded of false.
			if (Owner is SettingsExpander owner)
			{
				if (!owner.IsExpanded)
					return ExpandCollapseState.Collapsed;
				return ExpandCollapseState.Expanded;
			}
			// Reached only when the owner type differs; Expand and Collapse do nothing in that
			// case.
			return ExpandCollapseState.Collapsed;
		}
	}

	/// <inheritdoc />
	bool IExpandCollapseProvider.ShowsMenu
		=> false;

	/// <inheritdoc />
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.Group;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore()
		=> "settings expander";
}
