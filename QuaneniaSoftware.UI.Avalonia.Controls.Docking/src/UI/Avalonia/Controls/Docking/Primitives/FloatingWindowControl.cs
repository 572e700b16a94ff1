using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Animation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives {

	/// <summary>
	/// Represents a window control hosting floating docking windows.
	/// </summary>
	public class FloatingWindowControl : HostWindowControlBase {

		private readonly IWindowHost floatingWindow;
		private FadeAnimator? fadeAnimator;
		/// <summary>
		/// Set only while OnClosing asks the dock host to close, so a nested Closing raised by that
		/// request returns early instead of repeating the logic.
		/// </summary>
		private bool isClosingInternal;
		/// <summary>
		/// The opacity captured before the first fade; RestoreOpacity returns to it, or to 1 if no
		/// fade has been queued yet.
		/// </summary>
		private double? originalOpacity;

		/// <summary>
		/// Initializes a new instance of the <see cref="FloatingWindowControl" /> class.
		/// </summary>
		/// <param name="floatingWindow">The window host.</param>
		internal FloatingWindowControl(IWindowHost floatingWindow) {
			// A null host is rejected here, so the window cannot exist without one.
			this.floatingWindow = floatingWindow ?? throw new ArgumentNullException(nameof(floatingWindow));
		}

		/// <summary>
		/// Gets the <see cref="DockSite" />.
		/// </summary>
		/// <returns>The <see cref="DockSite" />.</returns>
		public DockSite? DockSite => floatingWindow.DockHost?.DockSite;

		/// <summary>
		/// Gets the dock host that the window shows, or whose drag it previews.
		/// </summary>
		internal DockHost? DockHost => floatingWindow.DockHost;

		/// <summary>
		/// Keeps the specified bounds within reach of the dock site bounds.
		/// </summary>
		/// <param name="bounds">The bounds to examine.</param>
		/// <returns>The adjusted bounds.</returns>
		private Rect ClampToDockSiteBounds(Rect bounds) {
			var dockSite = this.DockSite;
			if (dockSite is not null) {
				var dockSiteBounds = dockSite.GetBounds();
				// Skipped while the dock site has no real size, leaving the bounds unchanged.
				if ((dockSiteBounds.Width > 0) && (dockSiteBounds.Height > 0)) {
					// Keeps at least 100 units of the window overlapping the site horizontally,
					// and keeps the top within the site with 40 units of room below it. Example:
					// site X 0, width 800 and window width 300 clamp X to the range -200..700.
					bounds = bounds
						.WithX(Math.Max(dockSiteBounds.X - bounds.Width + 100, Math.Min(dockSiteBounds.X + dockSiteBounds.Width - 100, bounds.X)))
						.WithY(Math.Max(dockSiteBounds.Y, Math.Min(dockSiteBounds.Y + dockSiteBounds.Height - 40, bounds.Y)));
				}
			}

			return bounds;
		}

		/// <summary>
		/// Fades the window out or restores its opacity, depending on its current state.
		/// </summary>
		internal void UpdateFadeState() {
			// Fades only a visible window that is inactive, has no pointer over it and has opacity
			// above zero; any other state restores opacity.
			if (!this.IsActive && !this.IsPointerOver && this.IsVisible && (this.Opacity > 0)) {
				QueueAnimation();
			}
			else {
				RestoreOpacity();
			}
		}

		/// <summary>
		/// Queues the animation that fades out the inactive window.
		/// </summary>
		private void QueueAnimation() {
			var dockSite = this.DockSite;
			// A disabled fade, a target opacity of 1 or more, or a negative delay or duration
			// cancels fading and restores opacity instead.
			if ((dockSite is null) || !dockSite.IsInactiveFloatingWindowFadeEnabled || (dockSite.InactiveFloatingWindowFadeOpacity >= 1)
				|| (dockSite.InactiveFloatingWindowFadeDelay < 0) || (dockSite.InactiveFloatingWindowFadeDuration < 0)) {
				RestoreOpacity();
				return;
			}

			// Captured only once, so a repeated fade request does not record an already faded
			// opacity as the original.
			if (originalOpacity is null) {
				originalOpacity = this.Opacity;
			}

			// Created lazily, so RestoreOpacity does nothing until the first fade has been queued.
			fadeAnimator ??= new FadeAnimator();
			fadeAnimator.AnimateSetters(this, null,
				new SetterCollection<Setter>(new Setter(OpacityProperty, dockSite.InactiveFloatingWindowFadeOpacity.ClampToPercentage())),
				TimeSpan.FromMilliseconds(dockSite.InactiveFloatingWindowFadeDuration.ClampToNonnegative()),
				AnimationSettings.Instance.StandardExitEasing,
				TimeSpan.FromMilliseconds(dockSite.InactiveFloatingWindowFadeDelay.ClampToNonnegative()));
		}

		/// <summary>
		/// Animates the window back to its original opacity.
		/// </summary>
		private void RestoreOpacity() {
			var animator = fadeAnimator;
			if (animator is not null) {
				animator.AnimateSetters(this, null,
					new SetterCollection<Setter>(new Setter(OpacityProperty, originalOpacity.GetValueOrDefault(1))),
					AnimationSettings.Instance.StandardEnterDuration,
					AnimationSettings.Instance.StandardEnterEasing,
					null);
			}
		}

		/// <summary>
		/// Activates the control.
		/// </summary>
		/// <returns><c>true</c> if the control was activated; otherwise <c>false</c>.</returns>
		public override bool Activate() {
			var dockSite = this.DockSite;
			if (dockSite is not null) {
				// The dock site is notified before base activation runs; activation still proceeds
				// when there is no dock site.
				dockSite.NotifyFloatingWindowActivating(this);
			}

			return base.Activate();
		}

		/// <summary>
		/// Retrieves new bounds based on current bounds and type of resize operation occurring.
		/// </summary>
		public override Rect GetAdjustedBounds(Rect bounds, ResizeOperation resizeOperation) {
			var dockSite = this.DockSite;
			// With a snap distance of zero or less, or no dock site, bounds are returned
			// unmodified, not even clamped.
			if ((dockSite is not null) && (dockSite.MagnetismSnapDistance > 0)) {
				IEnumerable<FloatingWindowControl>? floatingWindows = dockSite.GetFloatingWindows();

				if (resizeOperation == ResizeOperation.Move) {
					// A move snaps the whole rectangle; a resize below snaps only the edges being
					// dragged.
					bounds = MagnetismCalculator.Apply(dockSite.MagnetismGapDistance, dockSite.MagnetismSnapDistance, floatingWindows, this, bounds);
				}
				else {
					// Null marks an edge that this resize does not move; such an edge falls back
					// to its current value below.
					double? left = null;
					double? top = null;
					double? right = null;
					double? bottom = null;

					// Return a new bounds instance based on the current bounds snapping to nearby edges
					// on the resize
					switch (resizeOperation) {

						case ResizeOperation.TopLeft:
							left = MagnetismCalculator.GetSnapValue(dockSite.MagnetismGapDistance, dockSite.MagnetismSnapDistance, floatingWindows, this, bounds, bounds.Left, Dock.Left);
							top = MagnetismCalculator.GetSnapValue(dockSite.MagnetismGapDistance, dockSite.MagnetismSnapDistance, floatingWindows, this, bounds, bounds.Top, Dock.Top);
							break;
						case ResizeOperation.Top:
							top = MagnetismCalculator.GetSnapValue(dockSite.MagnetismGapDistance, dockSite.MagnetismSnapDistance, floatingWindows, this, bounds, bounds.Top, Dock.Top);
							break;
						case ResizeOperation.TopRight:
							top = MagnetismCalculator.GetSnapValue(dockSite.MagnetismGapDistance, dockSite.MagnetismSnapDistance, floatingWindows, this, bounds, bounds.Top, Dock.Top);
							right = MagnetismCalculator.GetSnapValue(dockSite.MagnetismGapDistance, dockSite.MagnetismSnapDistance, floatingWindows, this, bounds, bounds.Right, Dock.Right);
							break;

						case ResizeOperation.Right:
							right = MagnetismCalculator.GetSnapValue(dockSite.MagnetismGapDistance, dockSite.MagnetismSnapDistance, floatingWindows, this, bounds, bounds.Right, Dock.Right);
							break;

						case ResizeOperation.BottomRight:
							right = MagnetismCalculator.GetSnapValue(dockSite.MagnetismGapDistance, dockSite.MagnetismSnapDistance, floatingWindows, this, bounds, bounds.Right, Dock.Right);
							bottom = MagnetismCalculator.GetSnapValue(dockSite.MagnetismGapDistance, dockSite.MagnetismSnapDistance, floatingWindows, this, bounds, bounds.Bottom, Dock.Bottom);
							break;
						case ResizeOperation.Bottom:
							bottom = MagnetismCalculator.GetSnapValue(dockSite.MagnetismGapDistance, dockSite.MagnetismSnapDistance, floatingWindows, this, bounds, bounds.Bottom, Dock.Bottom);
							break;
						case ResizeOperation.BottomLeft:
							left = MagnetismCalculator.GetSnapValue(dockSite.MagnetismGapDistance, dockSite.MagnetismSnapDistance, floatingWindows, this, bounds, bounds.Left, Dock.Left);
							bottom = MagnetismCalculator.GetSnapValue(dockSite.MagnetismGapDistance, dockSite.MagnetismSnapDistance, floatingWindows, this, bounds, bounds.Bottom, Dock.Bottom);
							break;
						case ResizeOperation.Left:
							left = MagnetismCalculator.GetSnapValue(dockSite.MagnetismGapDistance, dockSite.MagnetismSnapDistance, floatingWindows, this, bounds, bounds.Left, Dock.Left);
							break;
					}

					// Round the values to snap to integers avoiding blurry image that occurs 
					// when the bounds is not an integer.
					left = left.HasValue ? Math.Round(left.Value) : bounds.Left;
					// Only snapped edges are rounded: a snapped top of 120.6 becomes 121, while an
					// unsnapped edge keeps any fraction.
					top = top.HasValue ? Math.Round(top.Value) : bounds.Top;
					right = right.HasValue ? Math.Round(right.Value) : bounds.Right;
					bottom = bottom.HasValue ? Math.Round(bottom.Value) : bounds.Bottom;

					// Size derives from the edges, so a left snapped to 121 with the right at 421
					// gives a width of 300.
					bounds = new Rect(left.Value, top.Value, right.Value - left.Value, bottom.Value - top.Value);
				}

				// Clamping runs after snapping, so the dock-site limits take priority over a snap
				// target.
				bounds = ClampToDockSiteBounds(bounds);
			}

			return bounds;
		}

		/// <summary>
		/// Invoked after activation of the <see cref="TopLevel" /> has occurred.
		/// </summary>
		protected override void OnActivated(RoutedEventArgs e) {
			base.OnActivated(e);
			// An activated window never stays faded.
			RestoreOpacity();
		}

		/// <summary>
		/// Invoked when <see cref="TopLevel" /> receives the <see cref="Window.Closing" /> event.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnClosing(CancelRoutedEventArgs e) {
			base.OnClosing(e);

			// A cancel set by an earlier handler stands, and the dock host is not consulted.
			if (e.Cancel) {
				return;
			}

			// Prevent double-processing if this closing event was created programmatically by the 
			// close call below.
			if (isClosingInternal) {
				return;
			}

			// Without a dock host the window closes normally.
			var dockHost = floatingWindow?.DockHost;
			if (dockHost is not null) {
				// The dock host can still veto: a false result from Close cancels the window
				// close.
				if (dockHost.CanClose) {
					// Close the DockHost if it can be closed (still give it a chance to cancel)
					try {
						isClosingInternal = true;	// Toggle internal flag so closing logic is not run for window
						e.Cancel = !dockHost.Close(false);
					}
					finally {
						isClosingInternal = false;
					}
				}
				else {
					// A dock host that cannot close keeps the window open.
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Invoked after deactivation of the <see cref="TopLevel"/> has occurred.
		/// </summary>
		protected override void OnDeactivated(RoutedEventArgs e) {
			base.OnDeactivated(e);
			// No fade while the pointer is still over the window; OnPointerExited queues it later.
			if (!this.IsPointerOver && this.IsVisible && (this.Opacity > 0)) {
				QueueAnimation();
			}
		}

		/// <summary>
		/// Invoked when the pointer enter this control.
		/// </summary>
		protected override void OnPointerEntered(PointerEventArgs e) {
			base.OnPointerEntered(e);
			RestoreOpacity();
		}

		/// <summary>
		/// Invoked when the pointer leaves this control.
		/// </summary>
		protected override void OnPointerExited(PointerEventArgs e) {
			base.OnPointerExited(e);
			// An active window never fades, so the pointer leaving it changes nothing.
			if (this.IsActive) {
				return;
			}
			if ((this.Opacity > 0) && (this.IsVisible)) {
				QueueAnimation();
			}
		}

		/// <summary>
		/// Returns a value indicating whether the window should let external logic handle drag-moving instead of the platform.
		/// </summary>
		/// <remarks>Overridden to let the dock host handle dragging of a floating window.</remarks>
		protected override bool ShouldDragMoveWithExternalLogic(PointerPressedEventArgs e) {
			var dockHost = floatingWindow.DockHost;
			if (dockHost is not null) {
				// The dock host performs the drag, starting at zero offset; without a dock host
				// the platform moves the window.
				dockHost.BeginDrag(Vector.Zero, e, null);
				return true;
			}
			return false;
		}
	}
}
