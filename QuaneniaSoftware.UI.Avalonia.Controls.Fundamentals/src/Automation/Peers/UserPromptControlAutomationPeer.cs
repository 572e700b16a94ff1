/*
 * Exposes a user prompt control to UI automation as a pane that can offer expand/collapse and
 * toggle patterns, each forwarding to the owner's IsExpanded or IsChecked property.
 * GetProviderCore withholds either pattern when the owner cannot expand or has no checkbox
 * content. Every action checks IsEnabled first and throws ElementNotEnabledException before
 * touching the owner.
 */
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="UserPromptControl" /> instances to UI automation.
/// </summary>
public class UserPromptControlAutomationPeer : ControlAutomationPeer, IExpandCollapseProvider, IToggleProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptControlAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="Control" />.</param>
	public UserPromptControlAutomationPeer(UserPromptControl owner)
		: base(owner)
	{
	}

	/// <inheritdoc />
	public void Collapse()
	{
		// The enabled check comes before the type test, so a disabled peer rejects the request
		// whatever its owner is.
		if (IsEnabled() == false)
			throw new ElementNotEnabledException();

		// If the owner is not a UserPromptControl, the call does nothing.
		if (Owner is UserPromptControl owner)
			owner.IsExpanded = false;
	}

	/// <inheritdoc />
	public void Expand()
	{
		if (IsEnabled() == false)
			throw new ElementNotEnabledException();

		if (Owner is UserPromptControl owner)
			owner.IsExpanded = true;
	}

	/// <inheritdoc />
	public ExpandCollapseState ExpandCollapseState
	{
		get
		{
			if (Owner is UserPromptControl owner)
				return owner.IsExpanded ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;

			// Reports Collapsed when the owner is not a UserPromptControl.
			return ExpandCollapseState.Collapsed;
		}
	}

	/// <inheritdoc />
	bool IExpandCollapseProvider.ShowsMenu
		=> false;

	/// <inheritdoc />
	public void Toggle()
	{
		if (IsEnabled() == false)
			throw new ElementNotEnabledException();

		// Flips the current value; for example, false becomes true, and ToggleState then reports
		// On.
		if (Owner is UserPromptControl owner)
			owner.IsChecked = !owner.IsChecked;
	}

	/// <inheritdoc />
	public ToggleState ToggleState
	{
		get
		{
			if (Owner is UserPromptControl owner)
				return owner.IsChecked ? ToggleState.On : ToggleState.Off;

			// Indeterminate is reported only when the owner is not a UserPromptControl.
			return ToggleState.Indeterminate;
		}
	}

	/// <inheritdoc />
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.Pane;

	/// <inheritdoc />
	protected override string GetClassNameCore()
		=> Owner.GetType().Name;

	/// <inheritdoc />
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
	protected override string GetLocalizedControlTypeCore()
		=> "user prompt control";

	/// <inheritdoc />
	protected override object? GetProviderCore(Type providerType)
	{
		if (Owner is UserPromptControl owner)
		{
			// Returning null hides the expand/collapse pattern from clients while CanExpand is
			// false.
			if (providerType == typeof(IExpandCollapseProvider) && !owner.CanExpand)
				return null;

			if (providerType == typeof(IToggleProvider) && !owner.HasCheckBoxContent)
				return null;
		}

		// Other provider types, and both patterns when allowed, go to the base implementation.
		return base.GetProviderCore(providerType);
	}
}
