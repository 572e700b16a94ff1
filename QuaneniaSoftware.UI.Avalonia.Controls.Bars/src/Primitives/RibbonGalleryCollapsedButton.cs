using Avalonia;
using Avalonia.Animation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Primitives.PopupPositioning;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {
	/// <summary>
	/// Represents a collapsed button within a <see cref="RibbonGallery"/>.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class RibbonGalleryCollapsedButton : BarPopupButton {
		/// <summary>
		/// Returns an <see cref="AutomationPeer"/>.
		/// </summary>
		/// <returns>An <see cref="AutomationPeer"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() => new RibbonGalleryCollapsedButtonAutomationPeer(this);
	}
	
	/// <summary>
	/// Represents the more button within a <see cref="RibbonGallery"/>.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class RibbonGalleryMoreButton : BarPopupButtonBase {
		
		/// <summary>
		/// Initializes the <see cref="RibbonGalleryMoreButton"/> class. 
		/// </summary>
		static RibbonGalleryMoreButton() {
			// This runs once per type, before any instance is created, so that every more button
			// picks up the screen tip property setup.
			ScreenTipService.ConfigureScreenTipProperties<RibbonGalleryMoreButton>();
		}
		
		/// <summary>
		/// Gets the <see cref="RibbonGallery"/> that owns this element.
		/// </summary>
		/// <value>The <see cref="RibbonGallery"/> that owns this element.</value>
		internal RibbonGallery Owner => TemplatedParent as RibbonGallery;
		
		/// <summary>
		/// Gets the control to position the menu relative to.
		/// </summary>
		/// <value>The control to position the menu relative to.</value>
		private Control PositioningControl {
			get {
				RibbonGallery owner = Owner;
				// The popup is anchored to the gallery's expanded element when it has one, and
				// otherwise to the gallery itself.
				Control result = (owner != null ? owner.ExpandedElement : null);
				if (result == null)
					result = owner;
				return result;
			}
		}

		/// <summary>
		/// Returns an <see cref="AutomationPeer"/>.
		/// </summary>
		/// <returns>An <see cref="AutomationPeer"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() => new RibbonGalleryMoreButtonAutomationPeer(this);

		/// <summary>
		/// Updates the popup control's placement based on an up-to-date evaluation of its position relative to the current.
		/// </summary>
		protected override void UpdatePopupPlacement() {
			Control positioningControl = this.PositioningControl;
			Popup display = this.Popup;
			if (positioningControl != null && display != null) {
				// The offsets are reset before the shadow check, so a popup without a ShadowChrome
				// child opens exactly at the anchor.
				display.HorizontalOffset = 0d;
				display.PlacementTarget = positioningControl;
				display.Placement = PlacementMode.AnchorAndGravity;
				display.PlacementAnchor = PopupAnchor.TopLeft;
				display.PlacementGravity = PopupGravity.BottomRight;
				display.VerticalOffset = 0d;

				// Adjust positioning for shadows
				if (display != null) {
					if (display.Child is Decorator decorator) {
						if (decorator.Child is ShadowChrome shadowChrome) {
							// The negative offsets pull the popup up and left by the shadow
							// margin, so the visible edge lines up with the anchor's top-left
							// corner instead of the shadow.
							var margin = shadowChrome.Margin;
							display.HorizontalOffset = -margin.Left;
							display.VerticalOffset = -margin.Top;
						}
					}
				}

				// Keep width at least as wide as the associated ribbon gallery
				double? width = positioningControl?.Bounds.Width;
				if (width.HasValue) {
					double inf = width.GetValueOrDefault();
					base.ParentGalleryMinWidth = inf;
				}
			}
		}
		
	}
}
