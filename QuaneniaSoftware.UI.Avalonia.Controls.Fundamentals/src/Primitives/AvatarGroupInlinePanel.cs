using QuaneniaSoftware.UI.Avalonia.Controls;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Layout;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Hosts the inline portion of an <see cref="AvatarGroup"/> and supports <see cref="Orientation">horizontal and vertical orientations</see>.
/// </summary>
public class AvatarGroupInlinePanel : Panel, IOrientedElement {
  public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<AvatarGroupInlinePanel, Orientation>(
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

	foreach (var child in this.Children.Where(c => c.IsVisible)) {
	  double itemLength = this.GetSizeExtent(child.DesiredSize);
	  double itemSize = this.GetSizeAscent(child.DesiredSize);
	  // Each item is centered across the panel's cross axis, so an item smaller than the arranged
	  // size sits midway and a larger one gets a negative offset.
	  child.Arrange(this.CreateRect(targetLength, (targetSize - itemSize) / 2, itemLength, itemSize));

	  // Move ahead by the item's length
	  targetLength += itemLength;
	}

	return this.CreateSize(targetLength, targetSize);
  }

  /// <inheritdoc/>
  protected override Size MeasureOverride(Size availableSize) {
	double totalLength = 0;
	double maxSize = 0;

	// Measure each control
	foreach (var child in this.Children.Where(c => c.IsVisible)) {
	  // Children get the full available size here, so unlike the overflow panel this panel does
	  // not force items to the group's item length.
	  child.Measure(availableSize);
	  var size = child.DesiredSize;
	  totalLength += this.GetSizeExtent(size);
	  maxSize = Math.Max(maxSize, this.GetSizeAscent(size));
	}

	// The extent is the plain sum of item lengths, with no overlap, and the cross size is the
	// largest item's.
	return this.CreateSize(totalLength, maxSize);
  }
}
