namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {

	using global::Avalonia;
	using global::Avalonia.Automation.Peers;
	using global::Avalonia.Input;
	using global::Avalonia.VisualTree;
	using System.ComponentModel;
	using Primitives;
	using Properties.Bars;

	/// <summary>
	/// Represents a <see cref="Ribbon"/> application button.
	/// </summary>
	[ToolboxItem(false)]
	public class RibbonApplicationButton : BarButton, ISupportsCoerceKeyTipText {

		/// <summary>
		/// Initializes the <see cref="RibbonApplicationButton"/> class.
		/// </summary>
		static RibbonApplicationButton() {
			ScreenTipService.ConfigureScreenTipProperties<RibbonApplicationButton>();

			// The label is read once when the type is initialized, so both defaults use the
			// culture active at that moment.
			var defaultLabel = SR.GetString(SRName.UIApplicationButtonText);

			// Assign default values
			LabelProperty.OverrideDefaultValue<RibbonApplicationButton>(defaultLabel);
			// The key tip default is derived from the same localized label, so the two defaults
			// always start from one string.
			KeyTipTextProperty.OverrideDefaultValue<RibbonApplicationButton>(BarControlService.KeyTipTextGenerator.FromLabel(defaultLabel));
		}

		/// <summary>
		/// Closes the backstage of the owning ribbon.
		/// </summary>
		private void CloseBackstage() {
            // The owning ribbon is looked up in the visual tree on each call, so a button outside
            // a ribbon does nothing.
            if (Ribbon is Ribbon ribbon)
                ribbon.IsBackstageOpen = false;
        }

        /// <summary>
        /// Gets a value indicating if the owning ribbon has a backstage.
        /// </summary>
        internal bool HasBackstage => Ribbon?.Backstage != null;

		/// <summary>
		/// Opens the backstage of the owning ribbon.
		/// </summary>
		private void OpenBackstage() {
            if (Ribbon is Ribbon ribbon)
                ribbon.IsBackstageOpen = true;
        }

		/// <summary>
		/// Gets the owning <see cref="Ribbon"/>.
		/// </summary>
		private Ribbon? Ribbon => this.FindAncestorOfType<Ribbon>();

		/// <summary>
		/// Called when the button is clicked, opening the backstage if one is present.
		/// </summary>
		protected override void OnClick() {
            // A click does nothing when the owning ribbon has no backstage.
            if (HasBackstage)
                OpenBackstage();
        }

		/// <summary>
		/// When overridden in a derived class, returns class-specific <see cref="Avalonia.Automation.Peers.AutomationPeer"/> subclass to associate with the <see cref="Avalonia.Controls.Control"/> subclass.
		/// </summary>
		/// <returns>The class-specific subclass.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
            return new Automation.Peers.RibbonApplicationButtonAutomationPeer(this);
        }

		/// <summary>
		/// Called before the <see cref="BarLink.KeyTipInvoked"/> event is raised.
		/// </summary>
		/// <param name="e">An <see cref="KeyTipInvokedEventArgs"/> that contains the event data.</param>
		protected override void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
            // The key tip is redirected only when this button is the source and a backstage
            // exists; otherwise it is left unchanged.
            if (e.Source == this && HasBackstage) {
                OpenBackstage();

				// Change the target scope to the backstage
				if (Ribbon?.Backstage is RibbonBackstage backstage) {
                    // Later key tips are scoped to the backstage, so its commands become reachable
                    // from the keyboard once it opens.
                    e.TargetScope = backstage;
                    // Leaving the backstage scope runs OnKeyTipScopePopped, which closes the
                    // backstage again.
                    e.PopScopeAction = this.OnKeyTipScopePopped;
                }
            }
        }

		/// <summary>
		/// Called before <see cref="KeyTip.IsOpen"/> is set to <see langword="true"/> for a <see cref="KeyTip"/> that is targeting this instance.
		/// </summary>
		/// <param name="e">An <see cref="KeyTipOpeningEventArgs"/> that contains the event data.</param>
		protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
            // The offset applies only to this button's own key tip, not to key tips of other
            // sources.
            if (e.Source == this) 
                e.VerticalOffset = 2;
        }

        /// <summary>
        /// The backstage is closed before focus returns, so keyboard focus ends on this button
        /// rather than inside the backstage.
        /// </summary>
        private void OnKeyTipScopePopped() {
            CloseBackstage();
            Focus(NavigationMethod.Tab);
        }
	}
}
