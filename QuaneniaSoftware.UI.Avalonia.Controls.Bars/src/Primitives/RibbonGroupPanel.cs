namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Layout;
using global::Avalonia.Media;
using global::Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

/// <summary>
/// Represents a panel that arranges <see cref="RibbonGroup"/> content.
/// </summary>
[ToolboxItem(false)]
public class RibbonGroupPanel : AnimatedPanelBase, IRenderingControl {
	private List<Rect>? separatorLocations;

	/// <summary>
	/// Indicates whether a separator appears before a child.
	/// </summary>
	private enum SeparatorState {
		None,
		WithSeparator,
	}

	/// <inheritdoc/>
	void IRenderingControl.Render(DrawingContext context) {
		if (this.separatorLocations != null) {
			var brush = this.Owner?.SeparatorBrush;
			if (brush != null)
				foreach (var separatorRect in this.separatorLocations)
					context.DrawRectangle(brush, null, separatorRect);
		}
	}

	/// <summary>
	/// Gets the owner <see cref="RibbonGroup"/>.
	/// </summary>
	internal RibbonGroup? Owner => this.TemplatedParent as RibbonGroup;

	/// <summary>
	/// Gets the orientation of this panel.
	/// </summary>
	private Orientation GetOrientation() =>
		this.Owner?.LayoutOrientation ?? Orientation.Vertical;

	/// <summary>
	/// Arranges the child items and records the locations of separators between them.
	/// </summary>
	/// <param name="availableSize">The final size that was provided in the <see cref="ArrangeOverride"/> method.</param>
	/// <param name="orientation">The orientation of this panel.</param>
	/// <returns>The <see cref="Size"/> that represents the extent of the arranged children.</returns>
	private Size ArrangeOrMeasureActualSeparators(Size availableSize, Orientation orientation) {
		// Cleared on every arrange so that separators from an earlier layout are never drawn if
		// none apply now.
		this.separatorLocations = null;

		double horizontalOffset = 0;
		int arrangedCount = 0;
		double previousTrailingExtent = 0;
		// Simplified mode centers each child at its desired height, while the other modes stretch
		// each child to the full panel height.
		var isSimplified = (this.Owner?.LayoutMode == RibbonLayoutMode.Simplified);
		var isVertical = (orientation == Orientation.Vertical);
		var controls = this.Children.Where(e => e.IsVisible).ToList();

		for (int index = 0; index < controls.Count; index++) {
			var child = controls[index];
			BarsHelper.GetSpacerExtentAroundChild(child, out var leadingExtent, out var trailingExtent);

			// Add spacing before all but the first child
			if ((child.DesiredSize.Width > 0) && (arrangedCount++ > 0)) {
				if (isVertical && (GetSeparatorState(controls, index) == SeparatorState.WithSeparator)) {
					// A separator needs at least 6 units on each side. The 1-unit line sits after
					// the first gap, so with spacing 6 the line starts at offset+6 and offset
					// advances by 13.
					var spacing = Math.Max(6, Math.Max(previousTrailingExtent, leadingExtent));
					this.separatorLocations ??= new List<Rect>();
					// The line is inset by 7 at the top and bottom, which takes 14 from the
					// height. It is clamped to zero so short panels never get a negative height.
					this.separatorLocations.Add(new Rect(horizontalOffset + spacing, 7, 1, Math.Max(0, availableSize.Height - 14)));
					horizontalOffset += 1 + (2 * spacing);
				}
				else
					horizontalOffset += Math.Max(2, Math.Max(previousTrailingExtent, leadingExtent));
			}

			// Arrange the child, centering it vertically in simplified layout mode
			var childRect = isSimplified
				? new Rect(horizontalOffset, DoubleExtensions.Round((availableSize.Height - child.DesiredSize.Height) / 2, default(RoundMode)), child.DesiredSize.Width, child.DesiredSize.Height)
				: new Rect(horizontalOffset, 0, child.DesiredSize.Width, availableSize.Height);
			// Every visible child is arranged, including zero-width ones, so their arranged bounds
			// stay current.
			this.ArrangeChildWithAnimation(child, childRect, false);

			horizontalOffset += child.DesiredSize.Width;
			if (child.DesiredSize.Width > 0)
				previousTrailingExtent = trailingExtent;
		}

		// Ensure we always have an integer that rounds up
		horizontalOffset = Math.Ceiling(horizontalOffset);

		// Return the desired size
		return new Size(horizontalOffset, availableSize.Height);
	}

	/// <summary>
	/// Gets whether a separator should appear before the child at the specified index.
	/// </summary>
	/// <param name="list">The visible child controls.</param>
	/// <param name="index">The index of the child to examine.</param>
	/// <returns>The <see cref="SeparatorState"/> for the child.</returns>
	private static SeparatorState GetSeparatorState(IList<Control> list, int index) {
		// The first child, or an out-of-range index, never gets a separator.
		if ((0 < index) && (index < list.Count)) {
			// Find the previous visible control
			Control? previousControl = null;
			for (int n = index - 1; (previousControl == null) && (n >= 0); n--) {
				var candidatePreviousControl = list[n];
				if (candidatePreviousControl.IsVisible)
					previousControl = candidatePreviousControl;
			}

			// Found a previous visible control
			if (previousControl != null) {
				var child = list[index];

				// See if the previous control allows a separator to follow and is supported
				bool? onComplies = null;
				// null means the previous control has no opinion. false is a veto, and true asks
				// for a separator.
				if (previousControl is RibbonControlGroup previousGroup)
					onComplies =
						previousGroup.SeparatorMode switch {
							RibbonControlGroupSeparatorMode.Always => true,
							RibbonControlGroupSeparatorMode.StackingNeighborDifferentVariantSize => BarControlService.GetVariantSize(previousControl) != BarControlService.GetVariantSize(child),
							RibbonControlGroupSeparatorMode.StackingNeighborSameVariantSize => BarControlService.GetVariantSize(previousControl) == BarControlService.GetVariantSize(child),
							_ => false,
						};

				// See if we don't comply with the previous control...we give anyone else the benefit
				if (onComplies != false) {
					// See if the next control allows a separator to precede and is supported
					bool? beforeComplies = null;
					if (child is RibbonControlGroup childGroup)
						beforeComplies =
							childGroup.SeparatorMode switch {
								RibbonControlGroupSeparatorMode.Always => true,
								RibbonControlGroupSeparatorMode.StackingNeighborDifferentVariantSize => BarControlService.GetVariantSize(previousControl) != BarControlService.GetVariantSize(child),
								RibbonControlGroupSeparatorMode.StackingNeighborSameVariantSize => BarControlService.GetVariantSize(previousControl) == BarControlService.GetVariantSize(child),
								_ => false,
							};

					// See if we don't comply with the current control...we give anyone else the benefit
					if (beforeComplies != false) {
						// See if either control wants a separator; if so, we're done
						if ((onComplies == true) || (beforeComplies == true))
							return SeparatorState.WithSeparator;
					}
				}
			}
		}

		return SeparatorState.None;
	}
	
	/// <summary>
	/// Measures the child items and gets the desired size of the panel.
	/// </summary>
	/// <param name="availableSize">The available size that was provided in the <see cref="MeasureOverride"/> method.</param>
	/// <param name="orientation">The orientation of this panel.</param>
	/// <returns>The <see cref="Size"/> that represents the desired size of the panel.</returns>
	private Size MeasureDesiredChildrenWithoutTransclude(Size availableSize, Orientation orientation) {
		double width = 0;
		double height = 0;
		int measuredCount = 0;
		double previousTrailingExtent = 0;
		var isVertical = (orientation == Orientation.Vertical);
		var controls = this.Children.Where(e => e.IsVisible).ToList();

		for (int index = 0; index < controls.Count; index++) {
			// Get the child and measure it
			var child = controls[index];
			// Width is unconstrained so each child reports its natural width, while the height is
			// bounded by the panel.
			child.Measure(new Size(double.PositiveInfinity, availableSize.Height));

			// Zero-width children add neither width nor spacing, and they don't count toward the
			// first-child check.
			if (child.DesiredSize.Width > 0) {
				BarsHelper.GetSpacerExtentAroundChild(child, out var leadingExtent, out var trailingExtent);

				// Add spacing before all but the first child
				if (measuredCount++ > 0) {
					if (isVertical && (GetSeparatorState(controls, index) == SeparatorState.WithSeparator))
						width += 1 + (2 * Math.Max(6, Math.Max(previousTrailingExtent, leadingExtent)));
					else
						width += Math.Max(2, Math.Max(previousTrailingExtent, leadingExtent));
				}

				// Absorb the extent of the child control
				width += child.DesiredSize.Width;
				height = Math.Max(height, child.DesiredSize.Height);
				previousTrailingExtent = trailingExtent;
			}
		}

		// Ensure we always have an integer that rounds up
		width = Math.Ceiling(width);

		return new Size(width, height);
	}

	/// <inheritdoc/>
	protected override Size ArrangeOverride(Size finalSize) {
		var orientation = this.GetOrientation();
		// The arranged extent is computed separately from finalSize, because the children may need
		// more width than the panel was given.
		var sizeForSeparators = this.ArrangeOrMeasureActualSeparators(finalSize, orientation);

		// Ensure we take the child extent from the arrangement...this will let the ScrollableOverflowPresenter know if we're wider than what they can display
		if (global::Avalonia.VisualTree.VisualExtensions.FindAncestorOfType<ScrollableOverflowPresenter>(this, false) is { } scrollableOverflowPresenter)
			scrollableOverflowPresenter.ChildExtent = sizeForSeparators.Width;

		// finalSize is returned unchanged. The extra width is reported only through ChildExtent.
		return finalSize;
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size availableSize) {
		var orientation = this.GetOrientation();
		return this.MeasureDesiredChildrenWithoutTransclude(availableSize, orientation);
	}
}
