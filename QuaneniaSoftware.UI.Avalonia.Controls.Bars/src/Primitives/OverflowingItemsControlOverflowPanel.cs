using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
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
public class OverflowingItemsControlOverflowPanel : Panel, IOrientedElement
{
    /// <summary>
    /// Identifies the <see cref="ItemSpacing"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<double> ItemSpacingProperty =
        AvaloniaProperty.Register<OverflowingItemsControlOverflowPanel, double>(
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

    // IOrientedElement implementation
    Orientation IOrientedElement.Orientation => Orientation.Horizontal; // This is only ever used in Horizontal orientation.

    /// <summary>
    /// When implemented in a derived class, returns class-specific arrangement/effective size that is copied into the <see cref="Panel"/>.
    /// </summary>
    /// <param name="finalSize">The size that is used to arrange the content.</param>
    /// <returns>The actual size that is used after the element is arranged in layout.</returns>
    protected override Size ArrangeOverride(Size finalSize)
    {
        // Arrange controls in a specific orientation
        var offset = 0.0;

        var currentItemIndex = 0;
        foreach (var item in Children)
            if (item.IsVisible)
            {
                // Spacing is added before each visible item except the first.
                if (currentItemIndex++ > 0)
                    offset += ItemSpacing;

                var rect = this.CreateRect(
                    offset,
                    0,
                    this.GetSizeExtent(item.DesiredSize),
                    this.GetSizeAscent(finalSize));

                item.Arrange(rect);
                offset += this.GetSizeExtent(item.DesiredSize);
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
        // Measure all controls with no limits in the extent direction except for a leading separator
        var totalSize = 0.0;
        var totalAscent = 0.0;
        var currentItemIndex = 0;
        Control? lastItem = null;
        foreach (var item in Children)
        {
            if (item.IsVisible)
            {
                // Only the first visible item can be a leading separator. It is measured at zero
                // extent and not counted, but it still advances the index, so the next item gets
                // spacing before it.
                if (currentItemIndex++ > 0)
                    totalSize += ItemSpacing;
                else if (item is Separator)
                {
                    // A leading separator takes up no space
                    item.Measure(this.CreateSize(0.0, this.GetSizeAscent(availableSize)));
                    continue;
                }

                item.Measure(this.CreateSize(double.PositiveInfinity, this.GetSizeAscent(availableSize)));

                totalSize += this.GetSizeExtent(item.DesiredSize);
                totalAscent = Math.Max(totalAscent, this.GetSizeAscent(item.DesiredSize));
                lastItem = item;
            }
        }

        // A trailing separator takes up no space either
        if (lastItem is Separator)
        {
            // A trailing separator's measured extent is removed from the total, and it is then
            // re-measured at zero extent. The spacing added before it remains in the total.
            totalSize = Math.Max(0.0, totalSize - this.GetSizeExtent(lastItem.DesiredSize));
            lastItem.Measure(this.CreateSize(0.0, this.GetSizeAscent(availableSize)));
        }

        // Report the total child extent to the presenter
        var presenter = this.FindAncestorOfType<ScrollableOverflowPresenter>();
        if (presenter != null)
            presenter.ChildExtent = totalSize;

        // Return the measure size
        return this.CreateSize(totalSize, totalAscent);
    }
}
