using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a button that, when clicked, displays the overflow items in a popup.
	/// </summary>
	public class StandaloneToolBarOverflowButton : BarButton
	{
		static StandaloneToolBarOverflowButton()
		{
			// Apply ScreenTipService settings
			ScreenTipService.ConfigureScreenTipProperties<StandaloneToolBarOverflowButton>();
		}

		/// <summary>
		/// This is the flyout content that key tip input events were attached to; it is kept so the
		/// same element can be detached when the flyout closes.
		/// </summary>
		private Control? keyTipTargetScope;

		/// <summary>
		/// Gets/sets a value indicating whether the popup is open.
		/// </summary>
		internal bool IsPopupOpen
		{
			// With no flyout assigned the popup reads as closed, and setting the property does
			// nothing.
			get => this.Flyout?.IsOpen ?? false;
			set
			{
				if (this.Flyout is Flyout eFlyout)
				{
					if (value)
						eFlyout.ShowAt(this);
					else
						eFlyout.Hide();
				}
			}
		}

		/// <summary>
		/// Returns an instance of <see cref="StandaloneToolBarOverflowButtonAutomationPeer" />.
		/// </summary>
		/// <returns>
		/// The automation peer.
		/// </returns>
		protected override AutomationPeer OnCreateAutomationPeer() => new StandaloneToolBarOverflowButtonAutomationPeer(this);

		protected override void OnFlyoutClosed()
		{
			base.OnFlyoutClosed();

			// Stop listening for Key Tips
			if (this.keyTipTargetScope != null)
			{
				// Detach from the same scope that was attached on open, then clear it so a second
				// close does nothing.
				KeyTipService.Current.UpdateAttachedInputEvents(this.keyTipTargetScope, false);
				this.keyTipTargetScope = null;
			}
		}

		protected override void OnFlyoutOpened()
		{
			base.OnFlyoutOpened();

			// Listen for Key Tips
			if (this.Flyout is Flyout eFlyout)
			{
				// Key tips are attached only when the flyout content is a Control; otherwise no
				// scope is stored and closing has nothing to detach.
				if (eFlyout.Content is Control eTargetScope)
				{
					KeyTipService.Current.UpdateAttachedInputEvents(eTargetScope, true);
					this.keyTipTargetScope = eTargetScope;
				}
			}
		}

		/// <summary>
		/// Called when a bar-specific key tip is invoked.
		/// </summary>
		/// <param name="e">A <see cref="KeyTipInvokedEventArgs" /> that contains information about the event.</param>
		protected override void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
		{
			// Determine if this is for this control
			if (e.Source != this)
				return;

			// Focus the first focusable descendant
			if (VisualExtensions.GetFirstFocusableVisualDescendant(this) is InputElement firstFocusableDescendant)
				firstFocusableDescendant.Focus(NavigationMethod.Unspecified, KeyModifiers.None);

			// Open the popup
			OpenFlyout();

			// Set as handled
			e.Handled = true;

			// Determine the target scope
			e.TargetScope = (this.Flyout as Flyout)?.Content as Control;

			// Close the flyout and restore focus when the scope is popped
			e.PopScopeAction = () =>
			{
				// Focus moves into this button's own descendants first, and then to the button
				// itself after the flyout closes, so that focus ends back on the overflow button.
				if (VisualExtensions.GetFirstFocusableVisualDescendant(this) is InputElement descendant)
					descendant.Focus(NavigationMethod.Unspecified, KeyModifiers.None);
				this.CloseFlyout();
				this.Focus(NavigationMethod.Unspecified, KeyModifiers.None);
			};
		}

		/// <summary>
		/// Called when the source of a bar-specific key tip is changed.
		/// </summary>
		/// <param name="e">A <see cref="KeyTipOpeningEventArgs" /> that contains information about the event.</param>
		protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e)
		{
			// Only the key tip for this button is hidden when it is disabled; key tips from other
			// sources pass straight to the base handler.
			if (e.Source == this)
			{
				// Hide the key tip if disabled
				e.IsVisible = this.IsEnabled;
			}
			base.OnKeyTipOpening(e);
		}
	}
}
