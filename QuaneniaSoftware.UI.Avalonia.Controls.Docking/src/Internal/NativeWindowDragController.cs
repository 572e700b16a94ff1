using Avalonia;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Handles the drag of a native floating window over the dock hosts of its dock site, in screen coordinates.
/// </summary>
internal class NativeWindowDragController : FloatingWindowDragController {

	/// <summary>
	/// Initializes a new instance of the <see cref="NativeWindowDragController"/> class.
	/// </summary>
	/// <param name="dockSite">The dock site.</param>
	/// <param name="windowHost">The window host that is dragged.</param>
	public NativeWindowDragController(DockSite dockSite, IWindowHost windowHost) : base(dockSite, windowHost) {
	}

	/// <summary>
	/// Converts a screen point to the coordinates of the overlay, which lies over the target dock host.
	/// </summary>
	protected override Point ComputeDropPoint(Control relativeControl, Point point)
		=> relativeControl.PointToClient(new PixelPoint((int)Math.Round(point.X), (int)Math.Round(point.Y)));

	/// <summary>
	/// Keeps the point in screen coordinates, which <see cref="ComputeDropPoint"/> converts.
	/// </summary>
	protected override Point ResolveDockSitePoint(DockSite? targetDockSite, Point point) => point;

	/// <summary>
	/// Shows the overlay over the target dock host.
	/// </summary>
	protected override void UpdateFeedback(DockGuideOverlay overlay) {
		if (this.GetTargetDockHost()?.DockSite is { } dockSite)
			dockSite.DropTarget = overlay;
	}

	/// <inheritdoc/>
	protected override void ClearFeedback() {
		if (this.GetTargetDockHost()?.DockSite is { } dockSite)
			dockSite.DropTarget = null;
		base.ClearFeedback();
	}

	/// <summary>
	/// Returns the dock host under a screen point: the smallest one that holds it, since floating windows are smaller than
	/// the windows they float over.
	/// </summary>
	protected override DockHost? FindDockHostAt(Point point) {
		var screenPoint = new PixelPoint((int)Math.Round(point.X), (int)Math.Round(point.Y));
		DockHost? result = null;
		var resultArea = double.PositiveInfinity;
		foreach (var dockHost in this.DockSite.GetDockSites()) {
			if ((dockHost == this.SourceDockHost) || !dockHost.IsVisible || (TopLevel.GetTopLevel(dockHost) is null))
				continue;

			var topLeft = dockHost.PointToScreen(default);
			var bottomRight = dockHost.PointToScreen(new Point(dockHost.Bounds.Width, dockHost.Bounds.Height));
			var bounds = new PixelRect(topLeft, bottomRight);
			var area = (double)bounds.Width * bounds.Height;
			if (bounds.Contains(screenPoint) && (area < resultArea)) {
				result = dockHost;
				resultArea = area;
			}
		}
		return result;
	}

	/// <inheritdoc/>
	public override void OnDragCompleted() {
	}

	/// <inheritdoc/>
	protected override void OnTargetChanged() {
	}

}
