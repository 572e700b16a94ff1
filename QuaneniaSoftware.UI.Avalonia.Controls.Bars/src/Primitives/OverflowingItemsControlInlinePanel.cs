using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.VisualTree;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a panel that supports both inline and overflowed items.
/// </summary>
/// <remarks>
/// For use internally by the <see cref="OverflowingItemsControl"/>.
/// </remarks>
public class OverflowingItemsControlInlinePanel : Panel, IOrientedElement
{
    /// <summary>
    /// Identifies the <see cref="ItemSpacing"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<double> ItemSpacingProperty =
        AvaloniaProperty.Register<OverflowingItemsControlInlinePanel, double>(
            nameof(ItemSpacing), 
            0.0);

    /// <summary>
    /// Gets or sets the spacing between items in measure units.
    /// </summary>
    /// <value>The spacing between items, in measure units.</value>
    public double ItemSpacing
    {
        get => GetValue(ItemSpacingProperty);
        set => SetValue(ItemSpacingProperty, value);
    }

    /// <summary>
    /// Identifies the <see cref="Orientation"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<Orientation> OrientationProperty =
        AvaloniaProperty.Register<OverflowingItemsControlInlinePanel, Orientation>(
            nameof(Orientation), 
            Orientation.Horizontal);

    /// <summary>
    /// Gets or sets the orientation of the panel.
    /// </summary>
    /// <value>The orientation of the panel.</value>
    public Orientation Orientation
    {
        get => GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    /// <summary>
    /// Identifies the <see cref="OverflowVisibilityModeProperty" /> attached property.
    /// </summary>
    public static readonly StyledProperty<OverflowVisibilityMode> OverflowVisibilityModeProperty =
        AvaloniaProperty.RegisterAttached<Visual, OverflowVisibilityMode>(
            "OverflowVisibilityMode", 
            typeof(OverflowingItemsControlInlinePanel),
            OverflowVisibilityMode.Default);

    /// <summary>
    /// Gets the overflow visibility mode for the specified control.
    /// </summary>
    /// <param name="obj">The control to which the property is attached.</param>
    /// <returns>The overflow visibility mode.</returns>
    public static OverflowVisibilityMode GetOverflowVisibilityMode(Visual obj) => obj.GetValue(OverflowVisibilityModeProperty);

    /// <summary>
    /// Sets the overflow visibility mode for the specified control.
    /// </summary>
    /// <param name="obj">The control to which the property is attached.</param>
    /// <param name="value">The overflow visibility mode.</param>
    public static void SetOverflowVisibilityMode(Visual obj, OverflowVisibilityMode value) => obj.SetValue(OverflowVisibilityModeProperty, value);

    /// <summary>
    /// When implemented in a derived class, returns class-specific arrangement/effective size that is copied into the <see cref="Panel"/>.
    /// </summary>
    /// <param name="finalSize">The size that is used to arrange the content.</param>
    /// <returns>The actual size that is used after the element is arranged in layout.</returns>
    protected override Size ArrangeOverride(Size finalSize)
    {
        var offset = 0.0;
        // Without an overflowing templated parent, the panel treats itself as not overflowed.
        var isOverflowed = (TemplatedParent as IOverflowingBarItemsControl)?.IsOverflowed ?? false;

        var currentItemIndex = 0;
        foreach (var item in Children)
            if (item.IsVisible)
            {
                // Get the extent desired size based upon the overflow visibility mode
                var isItemShown = GetOverflowVisibilityMode(item) switch { 
                    OverflowVisibilityMode.VisibleWhenOverflowed => isOverflowed, 
                    OverflowVisibilityMode.CollapsedWhenOverflowed => !isOverflowed,
                    OverflowVisibilityMode.NeverVisible => false,
                    _ => true, 
                };
                var extentDesiredSize = isItemShown
                    ? this.GetSizeExtent(item.DesiredSize)
                    : 0.0;

                // Get item spacing
                var itemSpacing = (isItemShown && currentItemIndex++ > 0) ? ItemSpacing : 0.0;

                // Arrange the item
                item.Arrange(
                    this.CreateRect(
                        offset + itemSpacing,
                        0,
                        extentDesiredSize,
                        this.GetSizeAscent(finalSize)));

                // Increment offset with the total of the possible item spacing and the actual extent
                offset += itemSpacing + extentDesiredSize;
            }

        // Return the final size
        return finalSize;
    }

    /// <summary>
    /// When implemented in a derived class, returns class-specific measurement size that is copied into the <see cref="Panel"/>.
    /// </summary>
    /// <param name="availableSize">The available size that the parent element can give to child elements.</param>
    /// <returns>A <see cref="Size"/> that represents the size that is required to arrange child content.</returns>
    protected override Size MeasureOverride(Size availableSize)
    {
        var inlineExtent = 0.0;
        var overflowedExtent = 0.0;
        var totalAscent = 0.0;

        // Measure all controls other than the items presenter as double.PositiveInfinity in the extent direction
        var childAvailableSize = this.CreateSize(double.PositiveInfinity, this.GetSizeAscent(availableSize));
        ItemsPresenter? itemsPresenter = null;
        foreach (var item in Children)
        {
            if (!item.IsVisible)
                continue;

            // Only the first visible items presenter is measured against the remaining extent. Any
            // later presenter is measured like an ordinary child.
            if ((itemsPresenter == null) && (item is ItemsPresenter presenter))
            {
                itemsPresenter = presenter;
                continue;
            }

            item.Measure(childAvailableSize);

            // Track the extents used when not overflowed and when overflowed
            var overflowVisibilityMode = GetOverflowVisibilityMode(item);
            if (overflowVisibilityMode != OverflowVisibilityMode.NeverVisible)
            {
                // Two totals are kept because the items presenter's room depends on which set of
                // children shows: inline totals leave out items visible only when overflowed, and
                // overflowed totals leave out items collapsed when overflowed.
                if (overflowVisibilityMode != OverflowVisibilityMode.VisibleWhenOverflowed)
                    inlineExtent += ItemSpacing + this.GetSizeExtent(item.DesiredSize);
                if (overflowVisibilityMode != OverflowVisibilityMode.CollapsedWhenOverflowed)
                    overflowedExtent += ItemSpacing + this.GetSizeExtent(item.DesiredSize);
            }

            // Height is taken from every measured child, even one hidden in the current overflow
            // state.
            totalAscent = Math.Max(totalAscent, this.GetSizeAscent(item.DesiredSize));
        }

        var totalSize = inlineExtent;
        if (itemsPresenter != null)
        {
            // Measure the items presenter with the remaining extent
            itemsPresenter.Measure(this.CreateSize(
                Math.Max(0, this.GetSizeExtent(availableSize) - totalSize),
                this.GetSizeAscent(availableSize)));

            // The first measure always uses the inline room. When overflowed, the presenter is
            // measured a second time so its final desired size matches the extra children that
            // will show.
            var isOverflowed = (TemplatedParent as IOverflowingBarItemsControl)?.IsOverflowed ?? false;
            if (isOverflowed)
            {
                // Measure again with the extent remaining when overflowed
                totalSize = overflowedExtent;
                itemsPresenter.Measure(this.CreateSize(
                    Math.Max(0, this.GetSizeExtent(availableSize) - totalSize),
                    this.GetSizeAscent(availableSize)));
            }

            // For example, 300 available, inline children 120, presenter wanting 150 gives a
            // reported extent of 270.
            totalSize += this.GetSizeExtent(itemsPresenter.DesiredSize);
            totalAscent = Math.Max(totalAscent, this.GetSizeAscent(itemsPresenter.DesiredSize));

            // Show or hide the items based upon the overflow visibility mode
            foreach (var item in Children)
            {
                // Hidden items stay in layout and are only made transparent and inert. This keeps
                // the child count and order stable while overflow toggles.
                var isItemVisible = GetOverflowVisibilityMode(item) switch {
                    OverflowVisibilityMode.CollapsedWhenOverflowed => !isOverflowed,
                    OverflowVisibilityMode.VisibleWhenOverflowed => isOverflowed,
                    OverflowVisibilityMode.NeverVisible => false,
                    _ => true,
                };

                // This writes visibility state to every child, including the presenter itself, on
                // each measure where a presenter is present.
                item.Focusable = isItemVisible;
                item.IsEnabled = isItemVisible;
                item.IsHitTestVisible = isItemVisible;
                item.Opacity = isItemVisible ? 1.0 : 0.0;
            }
        }

        // Measure the control
        return this.CreateSize(totalSize, totalAscent);
    }
}
