/*
 * Lays out the visible children in a row or column, pulling each child after the first back by a
 * fraction of its own length so that neighbours overlap. Measure limits every child to a square
 * whose side is the group's item length. Arrange centres each child on the cross axis of the final
 * size. The item length and overlap fraction come from the templated AvatarGroup, or from the
 * property defaults when the templated parent is not an AvatarGroup.
 */
using QuaneniaSoftware.UI.Avalonia.Controls;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Layout;
using System;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Hosts the overflow portion of an <see cref="AvatarGroup"/> and supports <see cref="Orientation">horizontal and vertical orientations</see>.
/// </summary>
public class AvatarGroupOverflowPanel : Panel, IOrientedElement {
  public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<AvatarGroupOverflowPanel, Orientation>(
	  "Orientation"
	, default
	);

  /// <summary>
  /// Gets or sets the <see cref="Orientation"/> of items in the panel.
  /// </summary>
  public Orientation Orientation {
	get => this.GetValue(OrientationProperty);
	set => this.SetValue(OrientationProperty, value);
  }

  /// <inheritdoc/>
  protected override Size ArrangeOverride(Size finalSize) {
	double targetLength = 0;
	double targetSize = this.GetSizeAscent(finalSize);

	int index = 0;
	foreach (var child in this.Children.Where(c => c.IsVisible)) {
	  double itemLength = this.GetSizeExtent(child.DesiredSize);
	  double itemSize = this.GetSizeAscent(child.DesiredSize);

	  // Overlap the previous item
	  if (index > 0)
		targetLength -= itemLength * this.OverlapPercentage;

	  child.Arrange(this.CreateRect(targetLength, (targetSize - itemSize) / 2, itemLength, itemSize));

	  targetLength += itemLength;
	  index++;
	}

	return this.CreateSize(targetLength, targetSize);
  }

  /// <inheritdoc/>
  protected override Size MeasureOverride(Size availableSize) {
	// Example: three children 32 long with an overlap of 0.25 give 32 + (32 - 8) + (32 - 8) = 80.
	var totalLength = 0d;
	var maxSize = 0d;
	var itemLength = this.ItemLength;
	// Both dimensions use the item length, so each child gets the same square whatever the
	// orientation.
	var constrainedSize = new Size(itemLength, itemLength);

	// Measure each control
	var children = this.Children.Where(c => c.IsVisible).ToArray();
	var index = 0;
	foreach (var child in children) {
	  child.Measure(constrainedSize);
	  var size = child.DesiredSize;
	  var itemSize = this.GetSizeExtent(size);
	  if (index > 0)
		totalLength -= itemSize * this.OverlapPercentage;
	  totalLength += itemSize;
	  // The cross size is the largest child, not the sum of the children.
	  maxSize = Math.Max(maxSize, this.GetSizeAscent(size));
	  index++;
	}

	return this.CreateSize(totalLength, maxSize);
  }

  private double ItemLength
	  => (this.TemplatedParent as AvatarGroup)?.ItemLength
	  ?? AvatarGroup.ItemLengthProperty.GetDefaultValue(typeof(AvatarGroup));

  private double OverlapPercentage
	  => (this.TemplatedParent as AvatarGroup)?.OverlapPercentage
	  ?? AvatarGroup.OverlapPercentageProperty.GetDefaultValue(typeof(AvatarGroup));
}
