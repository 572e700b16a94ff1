using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using Avalonia.VisualTree;
using QuaneniaSoftware.Internal;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives {
	/// <summary>
	/// Provides base logic for primary window controls that host docked user interface.
	/// </summary>
	public abstract class HostWindowControlBase : WindowControl, ISnapTarget {

		/// <summary>
		/// Identifies the TitleBarMenuOpening routed event.
		/// </summary>
		public static readonly RoutedEvent<DockingMenuEventArgs> TitleBarMenuOpeningEvent = RoutedEvent.Register<WindowControl, DockingMenuEventArgs>(nameof(TitleBarMenuOpening), RoutingStrategies.Bubble);

		/// <summary>
		/// Occurs when the window control is opening the title bar menu.
		/// </summary>
		public event EventHandler<DockingMenuEventArgs> TitleBarMenuOpening {
			// Handlers attach to a bubbling routed event, so ancestors of this control can also
			// observe the menu opening.
			add => AddHandler(TitleBarMenuOpeningEvent, value);
			remove => RemoveHandler(TitleBarMenuOpeningEvent, value);
		}

		/// <summary>
		/// Activates the control.
		/// </summary>
		/// <returns><c>true</c> if the control was activated; otherwise <c>false</c>.</returns>
		public override bool Activate() {
			// Existing focus inside the control counts as success without moving it; otherwise
			// FocusNavigation.FocusInto moves focus into it and gives the result.
			if (this.IsFocusWithin()) {
				return true;
			}
			return FocusNavigation.FocusInto(this);
		}

		/// <summary>
		/// Gets the parent element to use for calculating relative pointer location.
		/// </summary>
		/// <returns>
		/// An <see cref="Visual" />, or <c>null</c> if no suitable element is found.
		/// </returns>
		protected override Visual? GetParentElementForRelativePointerLocation() {
			var result = base.GetParentElementForRelativePointerLocation();
			if (result is Panel panel) {
				var scrollViewer = panel.FindAncestorOfType<ScrollViewer>();
				// Within a StandardMdiItemsControl, pointer positions are measured against the
				// scroll viewer rather than the panel it contains.
				if (scrollViewer is not null && scrollViewer.GetVisualParent() is StandardMdiItemsControl) {
					return scrollViewer;
				}
			}
			return result;
		}

		/// <summary>
		/// Called when the title bar menu is opening.
		/// </summary>
		protected sealed override void OnTitleBarMenuOpening(MenuEventArgs e) {
			// Cancel and Menu round-trip through docking-specific args, so overrides and handlers
			// can change them before the base logic runs.
			var args = new DockingMenuEventArgs(DockingMenuKind.WindowControlContextMenu) { Cancel = e.Cancel, Menu = e.Menu };
			OnTitleBarMenu_Opening(args);
			e.Menu = args.Menu;
			e.Cancel = args.Cancel;
			base.OnTitleBarMenuOpening(e);
		}

		/// <summary>
		/// Called when the title bar menu is opening.
		/// </summary>
		protected virtual void OnTitleBarMenuOpening(DockingMenuEventArgs e) { }

		Rect ISnapTarget.Bounds => this.LayoutBounds;

		/// <summary>Raises the <see cref="HostWindowControlBase.TitleBarMenuOpening"/> event.</summary>
		/// <param name="e">The <see cref="DockingMenuEventArgs"/> sent to the event handler(s)..</param>
		private void OnTitleBarMenu_Opening(DockingMenuEventArgs e) {
			// Source and RoutedEvent are filled in only when unset, so values already supplied are
			// kept.
			if (e.Source is null) {

				e.Source = this;
			}

			if (e.RoutedEvent is null) {
				e.RoutedEvent = HostWindowControlBase.TitleBarMenuOpeningEvent;
			}

			// The virtual override sees the args before any routed-event handler.
			OnTitleBarMenuOpening(e);
			this.RaiseEvent(e);
		}
	}
}
