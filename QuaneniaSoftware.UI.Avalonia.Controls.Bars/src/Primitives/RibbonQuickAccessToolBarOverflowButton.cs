using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a Ribbon quick access toolbar overflow button.
/// </summary>
public class RibbonQuickAccessToolBarOverflowButton : BarButton
{
	private Control? overflowControl;

	/// <summary>
	/// Initializes the <see cref="RibbonQuickAccessToolBarOverflowButton"/> class.
	/// </summary>
	static RibbonQuickAccessToolBarOverflowButton()
	{
		BarControlService.IsInRibbonQuickAccessToolBarProperty.OverrideDefaultValue<RibbonQuickAccessToolBarOverflowButton>(true);

		ScreenTipService.ConfigureScreenTipProperties<RibbonQuickAccessToolBarOverflowButton>();
	}

	/// <summary>
	/// Returns class-specific <see cref="AutomationPeer"/> implementations for the automation infrastructure.
	/// </summary>
	/// <returns>A class-specific <see cref="AutomationPeer"/> subclass to return.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonQuickAccessToolBarOverflowButtonAutomationPeer(this);

	/// <inheritdoc />
	protected override void OnFlyoutClosed()
	{
		base.OnFlyoutClosed();
		
		// Key tip input handling is detached from the flyout content that was attached on opening,
		// and the reference is then cleared so a later close cannot detach it twice.
		if (this.overflowControl != null)
			KeyTipService.Current.UpdateAttachedInputEvents(this.overflowControl, false);
		this.overflowControl = null;
	}

	/// <inheritdoc />
	protected override void OnFlyoutOpened()
	{
		base.OnFlyoutOpened();
		
		if (this.Flyout is Flyout flyout)
		{
			// Key tip input handling is attached only when the flyout is a Flyout whose content is
			// a Control; other flyouts get no key tip handling.
			if (flyout.Content is Control overflowControl)
			{
				this.overflowControl = overflowControl;
				KeyTipService.Current.UpdateAttachedInputEvents(this.overflowControl, true);
			}
		}
	}

	/// <inheritdoc />
	protected override void OnKeyDown(KeyEventArgs e)
	{
		switch (e.Key)
		{
			case global::Avalonia.Input.Key.Down:
				// Alt+Down opens the flyout and Alt+Up closes it, while all keys still reach the
				// base handler.
				if (e.KeyModifiers.HasFlag(KeyModifiers.Alt))
				{
					this.OpenFlyout();
					e.Handled = true;
				}
				break;

			case global::Avalonia.Input.Key.Up:
				if (e.KeyModifiers.HasFlag(KeyModifiers.Alt))
				{
					this.CloseFlyout();
					e.Handled = true;
				}
				break;
		}

		base.OnKeyDown(e);
	}

	/// <summary>
	/// Called when a <see cref="KeyTip"/> associated with this button logically was invoked.
	/// </summary>
	/// <param name="e">A <see cref="KeyTipInvokedEventArgs"/> instance containing the event data.</param>
	protected override void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
	{
		if (e.Source != this)
			return;

		// The pop scope action is set before the key tip scope moves into the flyout content, so
		// that leaving that scope returns focus here and closes the flyout.
		e.PopScopeAction = this.KeyTipPopScopeAction;

		this.OpenFlyout();
		e.Handled = true;
		
		// This is null when the flyout is not a Flyout with Control content.
		e.TargetScope = (this.Flyout as Flyout)?.Content as Control;
	}

	/// <summary>
	/// Called when the key tip is about to be opened.
	/// </summary>
	/// <param name="e">A <see cref="KeyTipOpeningEventArgs"/> instance containing the event data.</param>
	protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e)
	{
		if (e.Source != this)
			return;

		// A disabled button shows no key tip, and the event is marked handled before the base
		// runs.
		e.IsVisible = this.IsEnabled;
		e.Handled = true;
		
		base.OnKeyTipOpening(e);
	}

	private void KeyTipPopScopeAction()
	{
		// Focus goes to the first focusable descendant if there is one, and to the button itself
		// otherwise, before the flyout closes.
		if (this.GetFirstFocusableVisualDescendant() is InputElement inputElement)
			inputElement.Focus();
		else
			this.Focus();
		this.CloseFlyout();
	}
}
