namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using System;
using System.ComponentModel;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using global::Avalonia;
using global::Avalonia.Collections;
using global::Avalonia.Controls;
using global::Avalonia.VisualTree;

/// <summary>
/// Arranges child controls via a horizontal stack panel.
/// </summary>
[ToolboxItem(false)]
public class RibbonTabItemPanel : AnimatedPanelBase {

	// Gets the templated parent ribbon tab item
	private RibbonTabItem? TabItem => this.TemplatedParent as RibbonTabItem;
	/// <summary>
	/// Arranges content.
	/// </summary>
	/// <param name="finalSize">The size that this element should use to arrange its child elements.</param>
	/// <returns>The size needed to arrange child elements.</returns>
	protected override Size ArrangeOverride(Size finalSize) {
		var x = 0.0;
		foreach (var child in this.Children) {
			if (child.IsVisible) {
				// Position and size child
				this.ArrangeChildWithAnimation(child, new Rect(x, 0, child.DesiredSize.Width, finalSize.Height), false);
				x += child.DesiredSize.Width;
			}
		}

		var scrollViewer = this.FindAncestorOfType<ScrollableOverflowPresenter>();
		if (scrollViewer is not null)
			scrollViewer.ChildExtent = x;

		return finalSize;
	}
	/// <summary>
	/// Measures content.
	/// </summary>
	/// <param name="availableSize">Available size that the parent can give the child.</param>
	/// <returns>The size needed to measure child elements.</returns>
	protected override Size MeasureOverride(Size availableSize) {
		var desiredSize = default(Size);

		// Track whether the overflow button was visible before measuring
		var wasOverflowButtonVisible = this.TabItem?.IsOverflowButtonVisible;

		// There are at most two passes; the second runs only after the overflow button's
		// visibility changed.
		for (var pass = 0; pass < 2; pass++) {
			// Measure children
			if (this.IsLoaded && this.TabItem is IVariantSizeItemContainer variantSizeContainer) {
				desiredSize = variantSizeContainer.ApplyVariantSizing(availableSize);
			} else {
				desiredSize = base.MeasureOverride(availableSize);
			}

			// The second pass always returns, so a further visibility flip cannot cause another
			// loop.
			if (pass != 0) return desiredSize;

			if (this.TabItem?.IsOverflowButtonVisible == wasOverflowButtonVisible) return desiredSize;

			var overflowButton = this.TabItem?.OverflowButton;
			if (overflowButton is null) return desiredSize;

			// Adjust the available width for the change in overflow button visibility and measure again
			overflowButton.Measure(new Size(double.PositiveInfinity, availableSize.Height));
			// If the button was visible and has now been hidden, its width is given back;
			// otherwise its width is reserved for it.
			if (wasOverflowButtonVisible == true) {
				availableSize = new Size(availableSize.Width + overflowButton.DesiredSize.Width, availableSize.Height);
			}
			else {
				availableSize = new Size(Math.Max(0, availableSize.Width - overflowButton.DesiredSize.Width), availableSize.Height);
			}
		}

		return desiredSize;
	}
	/// <summary>
	/// Called by the Loaded event.
	/// </summary>
	/// <param name="e">A <see cref="global::Avalonia.Interactivity.RoutedEventArgs" /> that contains the event data.</param>
	protected override void OnLoaded(global::Avalonia.Interactivity.RoutedEventArgs e) {
		base.OnLoaded(e);

		// Recalculate our arrangement with the current state of the assigned ribbon
		this.InvalidateMeasure();
	}
}
