using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Data;
using Avalonia.Interactivity;
using QuaneniaSoftware.Properties.Shared;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Represents a group launcher button specifically designed to appear in the corner of a <see cref="RibbonGroup"/>.
	/// </summary>
	[ToolboxItem(false)]
	public class RibbonGroupLauncherButton : Button, ISupportsCoerceKeyTipText, ISupportsCoerceLabel, IVariantSizeItem {
		
		/// <summary>
		/// Identifies the <see cref="Key"/> property.
		/// </summary>
		public static readonly StyledProperty<string> KeyProperty;
		/// <summary>
		/// Identifies the <see cref="KeyTipText"/> property.
		/// </summary>
		public static readonly StyledProperty<string> KeyTipTextProperty;
		/// <summary>
		/// Identifies the <see cref="Label"/> property.
		/// </summary>
		public static readonly StyledProperty<string> LabelProperty;
		/// <summary>
		/// Identifies the <see cref="ScreenTipFooter"/> property.
		/// </summary>
		public static readonly StyledProperty<object> ScreenTipFooterProperty;
		/// <summary>
		/// Identifies the <see cref="ScreenTipHeader"/> property.
		/// </summary>
		public static readonly StyledProperty<object> ScreenTipHeaderProperty;
		/// <summary>
		/// Identifies the <see cref="SmallIcon"/> property.
		/// </summary>
		public static readonly StyledProperty<object> SmallIconProperty;
		/// <summary>
		/// Identifies the <see cref="Title"/> property.
		/// </summary>
		public static readonly StyledProperty<string> TitleProperty;

		/// <summary>
		/// Initializes the <see cref="RibbonGroupLauncherButton"/> class.
		/// </summary>
		static RibbonGroupLauncherButton() {
			// AddOwner reuses the service's property identity, so a value set through the service
			// and one set through this class read the same storage and share its metadata.
			KeyProperty = BarControlService.KeyProperty.AddOwner<RibbonGroupLauncherButton>();
			KeyTipTextProperty = KeyTipService.KeyTipTextProperty.AddOwner<RibbonGroupLauncherButton>();
			LabelProperty = BarControlService.LabelProperty.AddOwner<RibbonGroupLauncherButton>();
			ScreenTipFooterProperty = ScreenTipService.ScreenTipFooterProperty.AddOwner<RibbonGroupLauncherButton>();
			ScreenTipHeaderProperty = ScreenTipService.ScreenTipHeaderProperty.AddOwner<RibbonGroupLauncherButton>();
			SmallIconProperty = BarControlService.SmallIconProperty.AddOwner<RibbonGroupLauncherButton>();
			TitleProperty = BarControlService.TitleProperty.AddOwner<RibbonGroupLauncherButton>();

			// Configure screen tip
			ScreenTipService.ConfigureScreenTipProperties<RibbonGroupLauncherButton>();

			// Handle key tip invoked events
			KeyTipService.KeyTipInvokedEvent.AddClassHandler<RibbonGroupLauncherButton>(delegate(RibbonGroupLauncherButton sender, KeyTipInvokedEventArgs e) { if (sender is RibbonGroupLauncherButton t) t.OnKeyTipInvoked(e); }, RoutingStrategies.Direct | RoutingStrategies.Bubble, handledEventsToo: false);
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonGroupLauncherButton"/> class.
		/// </summary>
		public RibbonGroupLauncherButton() {
			QuaneniaSoftware.Properties.Bars.AssemblyInfo.Instance.ValidateLicense(this);
			// Re-runs coercion for Key on every new instance, so whatever coercion belongs to the
			// shared property takes effect before the control is first used.
			CoerceValue(KeyProperty);
		}
		
		/// <summary>
		/// A single step: the button has one look and never steps through sizes.
		/// </summary>
		int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) {
			return 1;
		}
		
		bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) {
			// Only Small is accepted, so a resizing container can never grow this button to Medium
			// or Large.
			return (variantSize == VariantSize.Small);
		}
		
		Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize) {
			// DesiredSize reflects only the most recent Measure, so the measure must run before it
			// is read.
			this.Measure(availableSize);
			return DesiredSize;
		}
		
		/// <summary>
		/// Fixed at 0. The setter drops the value so container assignments have no effect.
		/// </summary>
		int IVariantSizeItem.VariantStepIndex {
			get {
				return 0;
			}
			set {
			}
		}
		
		/// <summary>
		/// Always reports Small. Assigned sizes are ignored, which matches IsVariantSizeSupported.
		/// </summary>
		VariantSize IVariantSizeItem.VariantSize {
			get {
				return VariantSize.Small;
			}
			set {
			}
		}
		
		/// <summary>
		/// Gets the value of the <see cref="Key"/> property.
		/// </summary>
		public string Key {
			get { return GetValue(KeyProperty); }
			set { SetValue(KeyProperty, value); }
		}

		/// <summary>
		/// Gets the value of the <see cref="KeyTipText"/> property.
		/// </summary>
		public string KeyTipText {
			get { return GetValue(KeyTipTextProperty); }
			set { SetValue(KeyTipTextProperty, value); }
		}

		/// <summary>
		/// Gets the value of the <see cref="Label"/> property.
		/// </summary>
		public string Label {
			get { return GetValue(LabelProperty); }
			set { SetValue(LabelProperty, value); }
		}

		/// <summary>
		/// Returns a new <see cref="RibbonGroupLauncherButtonAutomationPeer"/> to use for automation.
		/// </summary>
		/// <returns>A <see cref="RibbonGroupLauncherButtonAutomationPeer"/> to use for automation.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new RibbonGroupLauncherButtonAutomationPeer(this);
		}
		
		/// <summary>
		/// Occurs when the current <see cref="RibbonGroupLauncherButton"/> is invoked via a key tip.
		/// </summary>
		/// <param name="e">A <see cref="KeyTipInvokedEventArgs"/> that contains event data.</param>
		protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
			// Acts only when this button is the source. Events bubbling up from descendants pass
			// through unhandled and do not click.
			if (e.Source == this) {
				// Allow the next layer of focus to be restored after the current key tips chain has
				//   completed.
				e.CanRestoreFocus = true;

				// Set the event as handled
				e.Handled = true;

				// Invoke click
				this.OnClick();
				// Clicking runs the normal click path, including any bound Command.
				return;
			}
		}
		
		/// <summary>
		/// Gets or sets the footer of the screen tip.
		/// </summary>
		public object ScreenTipFooter {
			get { return GetValue(ScreenTipFooterProperty); }
			set { SetValue(ScreenTipFooterProperty, value); }
		}

		/// <summary>
		/// Gets or sets the header of the screen tip.
		/// </summary>
		public object ScreenTipHeader {
			get { return GetValue(ScreenTipHeaderProperty); }
			set { SetValue(ScreenTipHeaderProperty, value); }
		}

		/// <summary>
		/// Gets the value of the <see cref="SmallIcon"/> property.
		/// </summary>
		public object SmallIcon {
			get { return GetValue(SmallIconProperty); }
			set { SetValue(SmallIconProperty, value); }
		}

		/// <summary>
		/// Gets the value of the <see cref="Title"/> property.
		/// </summary>
		public string Title {
			get { return GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}
		
		/// <summary>
		/// Returns a string representation of the <see cref="RibbonGroupLauncherButton"/>.
		/// </summary>
		/// <returns>A string representation of the <see cref="RibbonGroupLauncherButton"/>.</returns>
		public override string ToString() {
			// For example
			// "QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonGroupLauncherButton[Label='Options']".
			// A null Label yields Label=''.
			return GetType().FullName + "[Label='" + this.Label + "']";
		}
		
		/// <summary>
		/// Updates when a property is changed on the data context to revalidate bindings.
		/// </summary>
		/// <param name="property">The property that was changed.</param>
		/// <param name="state">The new state of data validation.</param>
		/// <param name="error">The data validation error.</param>
		protected override void UpdateDataValidation(AvaloniaProperty property, BindingValueType state, Exception error) {
			// Prevent a crash caused by an invalid binding (because the DataContext shape is unknown)
			if ((property == CommandProperty) && (state == BindingValueType.BindingError))
				return;
			
			// Every other property, and non-error states of Command, still go through the base
			// validation.
			base.UpdateDataValidation(property, state, error);
		}
	}
}
