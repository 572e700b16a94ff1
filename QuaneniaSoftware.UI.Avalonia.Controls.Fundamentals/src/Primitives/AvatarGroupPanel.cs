/*
 * Lays out the containers of an AvatarGroup's items as an overlapping row or column and splits
 * them between this panel and the overflow panel during measure. Measure realizes every container
 * and measures each one as a square of the item length. An item stays inline until MaxInlineCount
 * is reached or, when overflow is supported, until it or the item after it would not fit the
 * available extent. Once one item overflows, every later item goes to overflow as well, and the
 * overflowed count is written back to the items control. Arrange then places the remaining inline
 * children one fixed overlap step apart. Keyboard navigation follows the same orientation.
 */
using QuaneniaSoftware.UI.Avalonia.Controls;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Layout;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Hosts the containers for an <see cref="AvatarGroup.Items"/> collection and supports <see cref="Orientation">horizontal and vertical orientations</see>.
/// </summary>
public class AvatarGroupPanel : OverflowingItemsControlPanelBase, IOrientedElement {
  /// <summary>
  /// Builds a fresh array of the visible realized containers on each read, or an empty array when
  /// none are realized.
  /// </summary>
  private IList<Control> realizedControls
	  => this.GetRealizedContainers()?.Where(c => c.IsVisible).ToArray() ?? Array.Empty<Control>();

  /// <summary>
  /// Gets the <see cref="Orientation"/> of items in the panel.
  /// </summary>
  public Orientation Orientation
	  => (this.ItemsControl as AvatarGroup)?.Orientation ?? Orientation.Horizontal;

  /// <inheritdoc/>
  protected override Size ArrangeOverride(Size finalSize) {
	double targetLength = 0;
	double targetSize = this.GetSizeAscent(finalSize);

	// Determine the size of each item
	double itemLength = this.ItemLength;
	int index = 0;
	foreach (var child in this.Children.Where(c => c.IsVisible)) {
	  if (index > 0) {
		targetLength -= itemLength * this.OverlapPercentage;
	  }
	  // Children get a square of the item length, not their desired size, centred on the cross
	  // axis.
	  child.Arrange(this.CreateRect(targetLength, (targetSize - itemLength) / 2, itemLength, itemLength));

	  // Move ahead by the item's length
	  targetLength += itemLength;

	  index++;
	}

	return this.CreateSize(targetLength, targetSize);
  }

  /// <inheritdoc/>
  protected override IInputElement? GetControl(NavigationDirection direction, IInputElement? from, bool wrap) {
	var count = this.Children.Count;
	var controlInDirection = from as Control;

	// Without a current control, only allow moving to the first item
	if (controlInDirection is null && direction != NavigationDirection.First)
	  return null;

	if (count == 0)
	  return null;

	var isHorizontal = this.Orientation == Orientation.Horizontal;
	// The index is -1 when there is no starting control, which can only happen for First.
	var currentIndex = Math.Min(count - 1, controlInDirection is not null ? this.IndexFromContainer(controlInDirection) : -1);

	var index = currentIndex;

	// Arrow keys across the orientation leave the index unchanged, so they return the starting
	// control below.
	switch (direction) {
	  case NavigationDirection.Next:
		index++;
		break;
	  case NavigationDirection.Previous:
		index--;
		break;
	  case NavigationDirection.First:
		index = 0;
		break;
	  case NavigationDirection.Last:
		index = count - 1;
		break;
	  case NavigationDirection.Left:
		if (isHorizontal)
		  index--;
		break;
	  case NavigationDirection.Right:
		if (isHorizontal)
		  index++;
		break;
	  case NavigationDirection.Up:
		if (!isHorizontal)
		  index--;
		break;
	  case NavigationDirection.Down:
		if (!isHorizontal)
		  index++;
		break;
	  default:
		return null;
	}

	// Stay on the current control if the index did not change
	if (index == currentIndex)
	  return from;

	// Normalize the index wrapping around if needed
	if (wrap) {
	  // Without wrap, an index outside the range goes to ScrollIntoView unchanged.
	  if (index < 0)
		index = count - 1;
	  else if (index >= count)
		index = 0;
	}

	// Return a control if possible
	return this.ScrollIntoView(index);
  }

  /// <inheritdoc/>
  protected override Size MeasureOverride(Size availableSize) {
	double totalLength = 0;
	// The reported cross size is always the item length, whatever the children measure.
	double maxSize = this.ItemLength;

	// Measure each control
	double itemLength = this.ItemLength;
	var itemSize = new Size(itemLength, itemLength);
	var overlapSize = itemLength * this.OverlapPercentage;
	var idealExtent = this.GetSizeExtent(availableSize);

	this.RealizeAllContainers();

	var isOverflowSupported = this.IsOverflowSupported;
	// If one item is longer than the available extent, every item overflows from the start.
	var hasOverflow = isOverflowSupported && itemLength > idealExtent;
	var maxInlineCount = this.MaxInlineCount;
	var inlineIndex = 0;
	var overflowIndex = 0;
	var realizedControls = this.realizedControls;

	for (var i = 0; i < realizedControls.Count; i++) {
	  var child = realizedControls[i];
	  child.Measure(itemSize);

	  if (!hasOverflow) {
		var exceedsExtent = totalLength - (i > 0 ? overlapSize : 0) + itemLength > idealExtent;
		// The MaxInlineCount limit applies even when overflow is not supported.
		hasOverflow = i >= maxInlineCount || (isOverflowSupported && exceedsExtent);

		// Leave room for the overflow control when a following item would not fit
		if (isOverflowSupported && !hasOverflow
			&& totalLength - (i > 0 ? overlapSize : 0) + itemLength - overlapSize + itemLength > idealExtent
			&& i < realizedControls.Count - 1)
		  hasOverflow = true;
	  }

	  // hasOverflow is only set, never cleared, inside the loop, so the inline and overflow items
	  // form two unbroken runs.
	  if (hasOverflow) {
		this.MoveChildToOverflowPanel(overflowIndex++, child);
	  } else {
		this.MoveChildToThisPanel(inlineIndex++, child);
		totalLength += (i > 0 ? -overlapSize : 0) + itemLength;
	  }
	}

	// After an overflow the reported length shrinks by one more overlap step, never below zero: 56
	// becomes 48.
	if (this.IsOverflowSupported && hasOverflow && totalLength > 0)
	  totalLength = Math.Max(0, totalLength - overlapSize);

	// overflowIndex equals the number of items moved to the overflow panel.
	if (this.ItemsControl is { } itemsControl)
	  OverflowingItemsControlPanelBase.SetOverflowedItemCount(itemsControl, overflowIndex);

	return this.CreateSize(totalLength, maxSize);
  }

  private double ItemLength
	  => (this.ItemsControl as AvatarGroup)?.ItemLength
	  ?? AvatarGroup.ItemLengthProperty.GetDefaultValue(typeof(AvatarGroup));

  private int MaxInlineCount
	  => (this.ItemsControl as AvatarGroup)?.MaxInlineCount
	  ?? AvatarGroup.MaxInlineCountProperty.GetDefaultValue(typeof(AvatarGroup));

  /// <summary>
  /// Capped at 1 so the overlap step never exceeds the item length; there is no lower bound.
  /// </summary>
  private double OverlapPercentage
	  => Math.Min(1d, (this.ItemsControl as AvatarGroup)?.OverlapPercentage
	  ?? AvatarGroup.OverlapPercentageProperty.GetDefaultValue(typeof(AvatarGroup)));
}
