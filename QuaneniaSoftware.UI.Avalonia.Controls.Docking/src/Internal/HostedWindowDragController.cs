/*
 * Tracks a drag of a dock host across the dock sites reachable from the source site. It finds the
 * dock host under the pointer and shows the guide overlay on that host's dock site. Hit testing
 * uses a lazily built map of candidate hosts, each paired with its dock site and the floating
 * window that holds it, or null for a primary host. For the length of the drag, key handlers on
 * the top level let Ctrl set IsDragging, let Shift set IsSuppressed, and let Escape finish the
 * drop at the window's starting offset. OnDragCompleted drops the map so the next drag rebuilds
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.Internal;

internal class HostedWindowDragController : FloatingWindowDragController {
	/// <summary>
	/// Built on first use by AllHosts and reset in OnDragCompleted.
	/// </summary>
	private Dictionary<DockHost, Tuple<DockSite, FloatingWindowControl?>>? _allHosts;
	/// <summary>
	/// Kept so the handlers can later be removed from the same element they were added to.
	/// </summary>
	private TopLevel? _topLevel;
	/// <summary>
	/// The dock site whose DropTarget currently holds the guide overlay; it is cleared before
	/// another is chosen, so only one site shows the overlay.
	/// </summary>
	private DockSite? _dockSite;
	private readonly FloatingWindowControl? _floatingWindowControlToExclude;
	/// <summary>
	/// The dragged window's Left and Top at construction, passed to CompleteDrop on Escape; it
	/// stays the default point when there is no floating window.
	/// </summary>
	private readonly Point _originalOffset;

	public HostedWindowDragController(DockSite dockSite, DockGuideSource hostToExclude) : base(dockSite, hostToExclude) {
		// hostToExclude may be null, which leaves no floating window to track or register.
		_floatingWindowControlToExclude = hostToExclude?.GetFloatingWindow();
		if (_floatingWindowControlToExclude != null) {
			_originalOffset = new Point(_floatingWindowControlToExclude.Left, _floatingWindowControlToExclude.Top);
			dockSite.RegisterDraggedFloatingWindow(_floatingWindowControlToExclude);
		}
	}

	/// <summary>
	/// Gets the possible hosts for the current search.
	/// </summary>
	private Dictionary<DockHost, Tuple<DockSite, FloatingWindowControl?>> AllHosts {
		get {
			// Cache it
			if (_allHosts == null) {
				// Create the list of all possible hosts
				_allHosts = new Dictionary<DockHost, Tuple<DockSite, FloatingWindowControl?>>();
				var otherDockSites = DockSite?.GetDockSites() ?? [];
				var fwcToExclude = SourceDockHost;
				foreach (var otherDockHost in otherDockSites) {
					// The source host is skipped so a drag never targets itself.
					if (otherDockHost == null || otherDockHost == fwcToExclude) continue;
					if (otherDockHost.DockSite is { } otherDockSite) {
						// A site's primary host maps to null. Other hosts are kept only when their
						// nearest FloatingWindowControl ancestor is registered with that site; all
						// remaining hosts are left out.
						if (otherDockSite.PrimaryDockHost == otherDockHost) _allHosts[otherDockHost] = Tuple.Create<DockSite, FloatingWindowControl?>(otherDockSite, null);
						else if (otherDockHost.FindAncestorOfType<FloatingWindowControl>() is { } otherDockHostFloatingWindowControl && otherDockSite.HasFloatingWindowControl(otherDockHostFloatingWindowControl)) _allHosts[otherDockHost] = Tuple.Create<DockSite, FloatingWindowControl?>(otherDockSite, otherDockHostFloatingWindowControl);
					}
				}
			}
			return _allHosts;
		}
	}

	private void AttachKeyboardListeners(TopLevel? newTopLevel) {
		// Handlers move only when the top level changes, so repeated calls don't add them twice;
		// passing null only detaches.
		if (_topLevel != newTopLevel) {
			if (_topLevel != null) {
				_topLevel.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);
				_topLevel.RemoveHandler(InputElement.KeyUpEvent, OnKeyUp);
			}
			_topLevel = newTopLevel;
			if (_topLevel != null) {
				// Tunnel routing lets the top level see keys, and mark them handled, before the
				// focused control receives them.
				_topLevel.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
				_topLevel.AddHandler(InputElement.KeyUpEvent, OnKeyUp, RoutingStrategies.Tunnel);
			}
		}
	}
	private void OnKeyDown(object? sender, KeyEventArgs e) {
		switch (e.Key) {
			case Key.LeftCtrl:
			case Key.RightCtrl:
				e.Handled = true;
				IsDragging = true;
				// Redraws the guides at once rather than waiting for the pointer to move.
				RefreshFeedback();
				break;

			case Key.Escape:
				// Reset to the original offset
				e.Handled = true;
				CompleteDrop(_originalOffset);
				break;

			case Key.LeftShift:
			case Key.RightShift:
				e.Handled = true;
				// FindDockHostAt reads IsSuppressed to pick a neighbouring nesting level instead
				// of the default one.
				IsSuppressed = true;
				break;
		}
	}
	private void OnKeyUp(object? sender, KeyEventArgs e) {
		switch (e.Key) {
			case Key.LeftCtrl:
			case Key.RightCtrl:
				e.Handled = true;
				IsDragging = false;
				RefreshFeedback();
				break;

			case Key.LeftShift:
			case Key.RightShift:
				e.Handled = true;
				IsSuppressed = false;
				break;
		}
	}

	protected override void ClearFeedback() {
		if (_dockSite != null) {
			_dockSite.DropTarget = null;
			_dockSite = null;
		}
		base.ClearFeedback();
	}
	/// <summary>
	/// Maps a point from _dockSite coordinates into the shown drop target's coordinates; with no
	/// target or no transform, the point passes through unchanged.
	/// </summary>
	protected override Point ComputeDropPoint(Control sourceControl, Point point) {
		if (_dockSite != null) {
			var dropTarget = _dockSite.DropTarget;
			if (dropTarget != null) {
				var transform = _dockSite.TransformToVisual(dropTarget);
				point = transform.HasValue ? transform.Value.Transform(point) : point;
			}
		}
		return point;
	}
	protected override Point ResolveDockSitePoint(DockSite dockSite, Point point) {
		// Converts from the controller's own DockSite coordinates into the given site's
		// coordinates.
		var currentDockSite = DockSite;
		if ((currentDockSite == null) || (dockSite == null) || (currentDockSite == dockSite))
			return point;

		var matrix = currentDockSite.TransformToVisual(dockSite);
		return matrix.HasValue ? matrix.Value.Transform(point) : point;
	}
	protected override void UpdateFeedback(DockGuideOverlay dockGuidePanel) {
		if (dockGuidePanel == null) throw new ArgumentNullException(nameof(dockGuidePanel));

		if (_dockSite != null) {
			_dockSite.DropTarget = null;
			_dockSite = null;
		}

		var targetDockHost = GetTargetDockHost();
		if (targetDockHost == null) return;

		_dockSite = targetDockHost.DockSite;
		if (_dockSite != null) _dockSite.DropTarget = dockGuidePanel;
	}
	protected override DockHost? FindDockHostAt(Point point) {
		List<Tuple<Rect, DockHost>>? targetDockHosts = null;
		FloatingWindowControl? targetFloatingWindowControl = null;

		// Check the hosts from the topmost floating window downwards
		var scaledHostFloatingWindowControls = AllHosts.Values?.OrderByDescending(x => x?.Item2?.ZIndex ?? 0);
		if (scaledHostFloatingWindowControls != null) {
			foreach (var tupleInfo in scaledHostFloatingWindowControls) {
				var dockSite = tupleInfo.Item1;
				if (dockSite == null) continue;

				var targetPoint = ResolveDockSitePoint(dockSite, point);
				var floatingWindowControl = tupleInfo.Item2;

				// First, check for a host FloatingWindowControl
				if (floatingWindowControl != null) {
					// The window's box is built at its own origin, then moved by its transform
					// into site coordinates so it can be compared with targetPoint.
					var bounds = new Rect(0, 0, floatingWindowControl.Bounds.Width, floatingWindowControl.Bounds.Height);

					var matrix = floatingWindowControl.TransformToVisual(dockSite);
					var position = matrix.HasValue ? matrix.Value.Transform(bounds.Position) : bounds.Position;
					bounds = new Rect(position, bounds.Size);
					if (bounds.Contains(targetPoint)) {
						// Found, so done
						targetFloatingWindowControl = floatingWindowControl;
						// Only the first window hit in this order is kept; primary hosts matched
						// earlier in the loop stay in the list.
						break;
					}
				} else {
					// Next, check the main (non-floating) host
					var bounds = new Rect(0, 0, dockSite.Bounds.Width, dockSite.Bounds.Height);
					if (bounds.Contains(targetPoint)) {
						targetDockHosts ??= [];
						targetDockHosts.Add(Tuple.Create<Rect, DockHost>(bounds, dockSite.PrimaryDockHost));
					}
				}
			}
		}

		// Collect the hosts within the floating window that was hit
		if (targetFloatingWindowControl != null) {
			// Every host in the hit window whose box contains the point is gathered, so nested
			// hosts give several entries.
			foreach (var pair in AllHosts) {
				var dockSite = pair.Value.Item1;
				if ((dockSite == null) || (pair.Value.Item2 != targetFloatingWindowControl)) continue;

				var targetPoint = ResolveDockSitePoint(dockSite, point);
				var dockHost = pair.Key;
				var matrix = dockHost.TransformToVisual(dockSite);
				var position = matrix.HasValue ? matrix.Value.Transform(default(Point)) : default;
				var bounds = new Rect(position, dockHost.Bounds.Size);
				if (bounds.Contains(targetPoint)) {
					targetDockHosts ??= [];
					targetDockHosts.Add(Tuple.Create<Rect, DockHost>(bounds, dockHost));
				}
			}
		}

		if (targetDockHosts == null) return null;
		if (targetDockHosts.Count == 1) return targetDockHosts[0].Item2;

		// Sort so that containing hosts come before the hosts they contain
		targetDockHosts.Sort((x, y) => x.Item1.Contains(y.Item1) ? -1 : 1);

		// Prefers the last entry that belongs to the controller's own DockSite.
		var index = targetDockHosts.FindLastIndex(x => x.Item2?.DockSite == DockSite);
		if (index == -1) {
			// Count the known hosts above the source dock site to determine its nesting level
			var level = 0;
			var currentDockHost = DockSite?.FindAncestorOfType<DockHost>();
			while (currentDockHost != null) {
				if (AllHosts.ContainsKey(currentDockHost)) level++;
				currentDockHost = currentDockHost.FindAncestorOfType<DockHost>();
			}
			index = Math.Min(targetDockHosts.Count - 1, level);
		}

		// Without Shift, the chosen entry wins.
		if (!IsSuppressed) return targetDockHosts[index].Item2;
		// With Shift, the following entry is taken unless the index is already last; for three
		// entries, index 0 yields entry 1.
		if (index != targetDockHosts.Count - 1) return targetDockHosts[Math.Min(targetDockHosts.Count - 1, index + 1)].Item2;
		// The last-index case steps back instead, so for three entries index 2 yields entry 1.
		return targetDockHosts[Math.Max(0, index - 1)].Item2;
	}
	/// <summary>
	/// Clearing the cache makes the next drag rebuild the host map from the current windows.
	/// </summary>
	public override void OnDragCompleted() => _allHosts = null;
	protected override void OnDragStarted() {
		base.OnDragStarted();
		var topLevel = TopLevel.GetTopLevel(SourceDockHost);
		if (topLevel == null) {
			// Falls back to the source host's dock site when the host itself has no top level.
			DockSite? dockSite = SourceDockHost.DockSite;
			if (dockSite != null) topLevel = TopLevel.GetTopLevel(dockSite);
		}
		AttachKeyboardListeners(topLevel);
	}
	protected override void OnDragEnded() {
		// Detaching before the base call means no key reaches the handlers once the drag has
		// ended.
		AttachKeyboardListeners(null);
		base.OnDragEnded();
	}
	protected override void OnTargetChanged() {
		// Only runs while a floating window is being dragged.
		if (_floatingWindowControlToExclude != null) {
			// Find the target host
			var targetDockHost = GetTargetDockHost();
			if (targetDockHost != null) {
				if (targetDockHost.DockSite is { } targetDockSite) {
					if (AllHosts.TryGetValue(targetDockHost, out var toTup) && toTup is { } to) {
						if (to.Item2 is { } floatingWindowControlToSwapWith) {
							// Swaps only when the target lies in a different floating window;
							// primary hosts map to no window and are ignored.
							if (floatingWindowControlToSwapWith != _floatingWindowControlToExclude) {
								targetDockSite.SwapDockHosts(floatingWindowControlToSwapWith, _floatingWindowControlToExclude);
							}
						}
					}
				}
			}
		}
	}
}
