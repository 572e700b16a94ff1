using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal {
	/// <summary>
	/// Hosts a <see cref="DockHost" /> in a floating window.
	/// </summary>
	internal class DockHostWindowAdapter : FloatingWindowHost {
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DockHostWindowAdapter" /> class.
		/// </summary>
		/// <param name="dockHost">The <see cref="DockHost" /> to show as content.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		public DockHostWindowAdapter(DockHost dockHost)
			: base(dockHost) {
			// The host is set as the content of the floating window, so the window shows it as
			// soon as it is constructed.
			GetFloatingWindowControl().Content = dockHost;
		}
		
		/// <summary>
		/// Called when the chrome properties of the floating window control should be updated.
		/// </summary>
		protected override void ApplyChromeSettings() {
			var dockHost = this.DockHost;
			if (dockHost is null)
				return;

			var floatingWindowControl = GetFloatingWindowControl();
			if (floatingWindowControl is null)
				return;

			floatingWindowControl.IsCloseButtonAllowed = dockHost.CanClose;
			// Maximize and minimize are always hidden, and restore is always allowed, whatever the
			// host's settings.
			floatingWindowControl.IsMaximizeButtonAllowed = false;
			floatingWindowControl.IsMinimizeButtonAllowed = false;
			floatingWindowControl.IsRestoreButtonAllowed = true;
			floatingWindowControl.HasTitleBar = dockHost.GetIsTitleBarVisible();
		}
		
		/// <summary>
		/// Called when the dock host has changed, to update whether the close button is allowed.
		/// </summary>
		protected override void OnDockHostChanged() {
			var dockHost = this.DockHost;
			if (dockHost is null)
				return;

			var floatingWindowControl = GetFloatingWindowControl();
			if (floatingWindowControl is null)
				return;
			
			// Only the close button follows the host here; other chrome settings are set in
			// ApplyChromeSettings.
			floatingWindowControl.IsCloseButtonAllowed = dockHost.CanClose;
		}
		
	}

}
