using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Avalonia;

namespace QuaneniaSoftware.Internal {
	#region FloatPreviewWindow
	/// <summary>
	/// Represents a floating window host that shows a translucent preview while dragging.
	/// </summary>
	internal class FloatPreviewWindow : FloatingWindowHost {

		#region Constructors/Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="FloatPreviewWindow"/> class.
		/// </summary>
		/// <param name="dockHost">The dock host.</param>
		public FloatPreviewWindow(DockHost dockHost)
			: base(dockHost) {
			// The content is set after the base constructor, which has already applied the chrome
			// and the clamped size.
			GetFloatingWindowControl().Content = new FloatPreview();
			GetFloatingWindowControl().Opacity = 0.4;
		}
		#endregion

		/// <summary>
		/// Hides the preview while a drop target is available.
		/// </summary>
		protected override void OnDragEnded() {
			var floatingWindow = GetFloatingWindowControl();
			if (floatingWindow is null) return;

			var dragSource = GetDragSource();
			var hasDropTarget = (dragSource is not null) && dragSource.IsActive && (dragSource.DropInfo is not null);
			// Opacity 0 hides the preview while the drag controller reports an active drop target;
			// otherwise it returns to the 0.4 set at construction.
			floatingWindow.Opacity = hasDropTarget ? 0 : 0.4;
		}

		/// <summary>
		/// Docks the dock host or closes it when a drag ends.
		/// </summary>
		/// <param name="isCommitted">Whether the drag ended by releasing the pointer.</param>
		protected override void OnDragStateChanged(bool isCommitted) {
			// Only a release tries to dock; a cancelled drag, or a release with no dock target,
			// falls through and closes the dock host.
			if (isCommitted) {
				var dockSite = DockSite;
				if ((dockSite is not null) && dockSite.GetDockGuideManager().TryDock(DockHost))
					return;
			}

			var dockHost = DockHost;
			if (dockHost is not null) {
				// The drag target and pressed host are cleared before closing so the closed dock
				// host keeps no drag references.
				dockHost.SetDragTarget(null);
				dockHost._mouseDownHost = null;
				dockHost.Close(true);
			}
		}

		/// <summary>
		/// Removes the chrome of the floating window.
		/// </summary>
		protected override void ApplyChromeSettings() {
			var floatingWindow = GetFloatingWindowControl();
			if (floatingWindow is null) return;

			// Chrome is reapplied on every layout update, so these values override any change made
			// elsewhere.
			floatingWindow.Background = null;
			floatingWindow.BorderThickness = new Thickness(0);
			floatingWindow.IsShadowEnabled = false;
			floatingWindow.HasTitleBar = false;
		}
	}
	#endregion
}
