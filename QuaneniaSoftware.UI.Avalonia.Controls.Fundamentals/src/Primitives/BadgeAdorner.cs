using System;
using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.Extensions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// An adorner that displays a <see cref="Badge"/>.
/// </summary>
internal class BadgeAdorner : Canvas, IDisposable {
	private readonly Visual adorned;
	private AdornerLayer? adornerLayer;
	private bool isDisposed;
	private readonly Badge badge;

	/// <summary>
	/// Called when the static constructor is invoked.
	/// </summary>
	static BadgeAdorner() {
		// Default layer order puts badges below other adorners; UpdateZIndex adds the adorned
		// element's ZIndex to this base.
		ZIndexProperty.OverrideDefaultValue<BadgeAdorner>(-1000);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BadgeAdorner"/> class for the specified <paramref name="adorned"/> element.
	/// </summary>
	/// <param name="badge">The badge to attach.</param>
	/// <param name="adorned">The adorned element.</param>
	public BadgeAdorner(Badge badge, Visual adorned) {
		this.badge = badge ?? throw new ArgumentNullException(nameof(badge));
		this.adorned = adorned ?? throw new ArgumentNullException(nameof(adorned));

		// Badge follows the adorned element's enabled state for the adorner's whole life, not only
		// while attached.
		this.badge.Bind(Control.IsEnabledProperty, this.adorned.GetBindingObservable(Control.IsEnabledProperty));

		// Setup DataContext binding so that binding expressions can use the adorned element
		if (this.badge.DataContext is null)
			this.badge.Bind(Control.DataContextProperty, this.adorned.GetBindingObservable(Control.DataContextProperty));

		// Add the badge to the element's internal children collection
		// This allows the children to have DataContext and Theme set properly
		this.Children.Add(this.badge);

		// If adorned element is already attached to visual tree, simulate attachment
		if (this.adorned.IsAttachedToVisualTree())
			this.OnAttached();

		// Handlers are subscribed after the initial OnAttached call, so an element already in the
		// tree is attached exactly once here.
		this.adorned.AttachedToVisualTree += this.Adorned_AttachedToVisualTree;
		this.adorned.DetachedFromVisualTree += this.Adorned_DetachedFromVisualTree;
		this.adorned!.PropertyChanged += this.Adorned_PropertyChanged;
		this.badge.SizeChanged += this.Badge_SizeChanged;

		this.UpdateZIndex();
	}

	[SuppressMessage("Minor Code Smell", "S2953:Methods named \"Dispose\" should implement \"IDisposable.Dispose\"", Justification = "<Pending>")]
	public void Dispose() {
		// Repeat calls are ignored; handlers are removed only once.
		if (this.isDisposed)
			return;

		this.adorned.AttachedToVisualTree -= this.Adorned_AttachedToVisualTree;
		this.adorned.DetachedFromVisualTree -= this.Adorned_DetachedFromVisualTree;
		this.adorned!.PropertyChanged -= this.Adorned_PropertyChanged;
		this.badge.SizeChanged -= this.Badge_SizeChanged;

		// Badge is removed before detaching so it no longer belongs to this canvas once the
		// adorner leaves the layer.
		this.Children.Clear();
		this.OnDetached();

		this.isDisposed = true;
		GC.SuppressFinalize(this);
	}

	private void OnAttached() {
		// The layer is looked up once and cached; later reattachments reuse it even if the element
		// moved to another layer.
		if (this.adornerLayer is null)
			this.adornerLayer = AdornerLayer.GetAdornerLayer(this.adorned);

		// Nothing to attach to without an AdornerLayer
		if (this.adornerLayer is null)
			return;

		// Keep the badge under overlays when the adorned element is hosted within an overlay host
		if (this.adorned.FindAncestorOfType<OverlayHost>() is not null)
			this.SetCurrentValue(ZIndexProperty, -1);

		// Add badge to AdornerLayer tree
		this.adornerLayer.Children.Add(this);

		// Set adorned element
		this.SetValue(AdornerLayer.AdornedElementProperty, this.adorned);

		// Sync visibility
		this.badge.Bind(Visual.IsVisibleProperty, this.adorned.GetBindingObservable(Visual.IsVisibleProperty));

		// Positioning is deferred to the UI dispatcher so the badge has been measured and its size
		// is known.
		Dispatcher.UIThread.InvokeAsync(this.UpdatePosition);
	}

	private void Adorned_AttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e) {
		this.OnAttached();
	}

	private void Adorned_DetachedFromVisualTree(object? sender, VisualTreeAttachmentEventArgs e) {
		this.OnDetached();
	}

	private void Adorned_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e) {
		// Bounds changes move the badge; ZIndex changes restack it; visibility is forwarded to the
		// badge.
		if (e.Property == Visual.ZIndexProperty)
			this.UpdateZIndex();
		else if (e.Property == Visual.BoundsProperty)
			this.UpdatePosition();
		else if (e.Property == Visual.IsVisibleProperty)
			this.badge.IsAdornedElementVisible = e.GetNewValue<bool>();
	}

	private void Badge_SizeChanged(object? sender, SizeChangedEventArgs e) {
		this.UpdatePosition();
	}

	private void OnDetached() {
		// If we have an AdornerLayer, tell it to release us
		if (this.adornerLayer is not null) {
			// Adorner is removed from the layer but the cached layer is kept for a later
			// reattachment.
			this.adornerLayer.Children.Remove(this);
			this.SetValue(AdornerLayer.AdornedElementProperty, null);
		}
	}

	internal void UpdatePosition() {
		var badgeBounds = this.badge.Bounds;
		var badgeSize = badgeBounds.Size;

		var targetBounds = this.adorned.Bounds;
		var targetSize = targetBounds.Size;

		double x = 0;
		double y = 0;

		// Forced to top-left so Canvas Left and Top give the exact corner position computed below.
		this.badge.HorizontalAlignment = HorizontalAlignment.Left;
		this.badge.VerticalAlignment = VerticalAlignment.Top;

		// Positions are relative to the adorned element's top-left; Inside keeps the badge within
		// the edge, Outside puts it fully beyond, plain straddles the edge by half. With width 100
		// and badge 20, Right gives 90, RightInside 80, RightOutside 100.
		AdornmentHorizontalAlignment adornmentHorizontalAlignment = BadgeService.GetHorizontalAlignment(this.adorned);
		switch (adornmentHorizontalAlignment) {
			case AdornmentHorizontalAlignment.Center:
				// Rounded to whole units so the badge does not land on fractional pixels.
				x = ((targetSize.Width - badgeSize.Width) / 2).Round();
				break;
			case AdornmentHorizontalAlignment.CenterLeft:
				x = (targetSize.Width / 2).Round() - badgeSize.Width;
				break;
			case AdornmentHorizontalAlignment.CenterRight:
				x = (targetSize.Width / 2).Round();
				break;
			case AdornmentHorizontalAlignment.Left:
				x = -(badgeSize.Width / 2).Round();
				break;
			case AdornmentHorizontalAlignment.LeftInside:
				x = 0;
				break;
			case AdornmentHorizontalAlignment.LeftOutside:
				x = -badgeSize.Width;
				break;
			case AdornmentHorizontalAlignment.Right:
				x = targetSize.Width - (badgeSize.Width / 2).Round();
				break;
			case AdornmentHorizontalAlignment.RightInside:
				x = targetSize.Width - badgeSize.Width;
				break;
			case AdornmentHorizontalAlignment.RightOutside:
				x = targetSize.Width;
				break;
		}

		// Offset is applied after alignment and is not rounded.
		x += BadgeService.GetHorizontalOffset(this.adorned);

		AdornmentVerticalAlignment adornmentVerticalAlignment = BadgeService.GetVerticalAlignment(this.adorned);
		switch (adornmentVerticalAlignment) {
			case AdornmentVerticalAlignment.Center:
				y = ((targetSize.Height - badgeSize.Height) / 2).Round();
				break;
			case AdornmentVerticalAlignment.CenterTop:
				y = (targetSize.Height / 2).Round() - badgeSize.Height;
				break;
			case AdornmentVerticalAlignment.CenterBottom:
				y = (targetSize.Height / 2).Round();
				break;
			case AdornmentVerticalAlignment.Top:
				y = -(badgeSize.Height / 2).Round();
				break;
			case AdornmentVerticalAlignment.TopInside:
				y = 0;
				break;
			case AdornmentVerticalAlignment.TopOutside:
				y = -badgeSize.Height;
				break;
			case AdornmentVerticalAlignment.Bottom:
				y = targetSize.Height - (badgeSize.Height / 2).Round();
				break;
			case AdornmentVerticalAlignment.BottomInside:
				y = targetSize.Height - badgeSize.Height;
				break;
			case AdornmentVerticalAlignment.BottomOutside:
				y = targetSize.Height;
				break;
		}

		y += BadgeService.GetVerticalOffset(this.adorned);

		// Writes Canvas coordinates on the badge, which is a child of this canvas.
		badge.SetValue(LeftProperty, x);
		badge.SetValue(TopProperty, y);

		// Clip only while the badge lies entirely within the adorned element
		var isClipEnabled = targetBounds.Contains(new Rect(x, y, badgeBounds.Width, badgeBounds.Height));
		// Arrange is invalidated only when the clip state actually flips, avoiding layout work on
		// each move.
		if (AdornerLayer.GetIsClipEnabled(this) != isClipEnabled) {
			AdornerLayer.SetIsClipEnabled(this, isClipEnabled);
			// The layer takes the clip state only when it is given the adorned element, so it is given it again.
			if (AdornerLayer.GetAdornedElement(this) is { } adornedElement) {
				this.SetValue(AdornerLayer.AdornedElementProperty, null);
				this.SetValue(AdornerLayer.AdornedElementProperty, adornedElement);
			}
			this.adornerLayer?.InvalidateArrange();
		}
	}

	private void UpdateZIndex() {
		// Keeps the badge stacked relative to its element: ZIndex 5 gives -995.
		this.SetCurrentValue(ZIndexProperty, -1000 + this.adorned.ZIndex);
	}
}
