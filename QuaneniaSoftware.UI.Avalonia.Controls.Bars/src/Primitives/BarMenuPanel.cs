/*
 * Lays out menu children top to bottom at full width, and the first visible BarMenuGallery takes
 * whatever height the others leave. A gallery that allows surrounding separators gets a 3-pixel
 * gap after it, and a gap before it once some height precedes it. Arrange records a 1-pixel line
 * in each gap, which Render draws with a theme brush. Measuring handles non-gallery children
 * first, then galleries with the leftover height and the widest width so far. It then tells an
 * enclosing ResizablePopupContentHost which gallery to drag-resize. Up and Down keyboard
 * navigation wrap around at the ends.
 */
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
    /// <summary>
    /// Represents an element that holds the items of a menu.
    /// </summary>
    [ToolboxItem(false)]
    public class BarMenuPanel : Panel, ICustomKeyboardNavigation, IRenderingControl
    {
        /// <summary>
        /// Y offsets of the separator lines, rebuilt on every arrange and read by Render; an empty
        /// list means nothing is drawn.
        /// </summary>
        private readonly List<double> surroundingSeparatorRenderPoints = new List<double>();

        /// <summary>
        /// Initializes the <see cref="BarMenuPanel" /> class.
        /// </summary>
        static BarMenuPanel()
        {
            // The panel itself can take focus but is skipped by Tab navigation.
            FocusableProperty.OverrideDefaultValue<BarMenuPanel>(true);
            IsTabStopProperty.OverrideDefaultValue<BarMenuPanel>(false);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BarMenuPanel" /> class.
        /// </summary>
        public BarMenuPanel() { }

        (bool handled, IInputElement? next) ICustomKeyboardNavigation.GetNext(IInputElement element, NavigationDirection direction)
        {
            var result = KeyboardNavigationHelper.GetNext(element, direction, this);
            // When the helper finds nothing, Up wraps to the last element and Down to the first;
            // other directions return a null, unhandled result.
            if (result is null)
            {
                switch(direction)
                {
                    case NavigationDirection.Up:
                        result = KeyboardNavigationHelper.GetNext(element, NavigationDirection.Last, this);
                        break;
                    case NavigationDirection.Down:
                        result = KeyboardNavigationHelper.GetNext(element, NavigationDirection.First, this);
                        break;
                }
            }

            return (result != null, result);
        }

        void IRenderingControl.Render(DrawingContext context)
        {
            if (!this.surroundingSeparatorRenderPoints.Any())
                return;

            // The brush is looked up in the application resources with this control's theme
            // variant. A missing application or resource, or a value that is not a brush, skips
            // drawing without error.
            object value = null;
            if (Application.Current?.TryGetResource(ThemeResourceKind.DefaultBarMenuPopupSurroundingLineBrush.ToResourceKey(), this.ActualThemeVariant, out value) == true &&
                value is IBrush brush)
            {
                foreach (var yOffset in this.surroundingSeparatorRenderPoints)
                {
                    // Each line is 1 pixel high and spans the panel's current width.
                    context.DrawRectangle(brush, null, new Rect(0, yOffset, Bounds.Width, 1));
                }
            }
        }

        /// <summary>
        /// Gets the resizable popup content host.
        /// </summary>
        /// <value>The <see cref="ResizablePopupContentHost" /> instance.</value>
        private ResizablePopupContentHost ResizablePopupContentHost => this.FindAncestorOfType<ResizablePopupContentHost>();

        /// <summary>
        /// Provides the arrangement implementation.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // This first pass sums the last measured heights of every visible child except the
            // first gallery, including the 3-pixel gaps.
            var resizableControl = (BarMenuGallery)null;
            var combinedHeight = 0.0;
            {
                var isLastPreviousWithSurrounds = false;
                foreach (var child in this.Children.OfType<Control>().Where(c => c.IsVisible).ToArray())
                {
                    var childResizableControl = child as BarMenuGallery;
                    var hasSurrounds = childResizableControl?.AreSurroundingSeparatorsAllowed == true;
                    // A gap follows any child with surrounds, and precedes one with surrounds only
                    // once some height has been counted.
                    if (isLastPreviousWithSurrounds ||
                        (hasSurrounds && combinedHeight > 0))
                    {
                        combinedHeight += 3;
                    }
                    isLastPreviousWithSurrounds = hasSurrounds;

                    if (resizableControl is null && childResizableControl != null)
                        resizableControl = childResizableControl;
                    else
                        combinedHeight += child.DesiredSize.Height;
                }
            }

            // This is the leftover height for the first gallery, clamped at 0. Example: an item of
            // 24, a gallery with surrounds and another item of 24 in a height of 200 give 24 + 3 +
            // 3 + 24 = 54, leaving 146 for the gallery.
            var availableHeight = Math.Max(0, finalSize.Height - combinedHeight);
            this.surroundingSeparatorRenderPoints.Clear();

            var currentY = 0.0;
            {
                var isLastPreviousWithSurrounds = false;
                foreach (var child in this.Children.OfType<Control>().Where(c => c.IsVisible))
                {
                    var hasSurrounds = child is BarMenuGallery childResizableControl &&
                        childResizableControl.AreSurroundingSeparatorsAllowed;
                    if (isLastPreviousWithSurrounds ||
                        (hasSurrounds && currentY > 0))
                    {
                        // The line sits 1 pixel into its 3-pixel gap. In the example, lines land
                        // at 25 and 174 and the gallery spans 27 to 173.
                        this.surroundingSeparatorRenderPoints.Add(currentY + 1);
                        currentY += 3;
                    }
                    isLastPreviousWithSurrounds = hasSurrounds;

                    // Only the first gallery is stretched to the leftover height; every other
                    // child keeps its desired height.
                    var rect = child == resizableControl
                        ? new Rect(0, currentY, Math.Max(0, finalSize.Width), availableHeight)
                        : new Rect(0, currentY, Math.Max(0, finalSize.Width), child.DesiredSize.Height);
                    child.Arrange(rect);
                    currentY += rect.Height;
                }
            }

            return finalSize;
        }

        /// <summary>
        /// Measures child elements of a <see cref="Panel" />.  The implementation is arbitrary
        /// and can differ between different layout behavior.
        /// </summary>
        /// <param name="constraint">The size available to the child elements.</param>
        /// <returns>The size required by the child elements.</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // The first visible gallery becomes the stretch target, and all galleries are measured
            // only after the other children.
            var resizableControl = (BarMenuGallery)null;
            var measureWidth = 0.0;
            var measureHeight = 0.0;
            var isLastPreviousWithSurrounds = false;

            // A single snapshot is shared by all three passes, so they all see the same children.
            var visibleTextOptionsChildren = this.Children.OfType<Control>().Where(c => c.IsVisible).ToArray();
            foreach (var child in visibleTextOptionsChildren)
            {
                var hasSurrounds = child is BarMenuGallery gallery && gallery.AreSurroundingSeparatorsAllowed;
                if (isLastPreviousWithSurrounds ||
                    (hasSurrounds && measureHeight > 0))
                {
                    measureHeight += 3;
                }
                isLastPreviousWithSurrounds = hasSurrounds;

                if (child is BarMenuGallery childResizableControl)
                {
                    if (resizableControl is null)
                    {
                        resizableControl = childResizableControl;
                    }
                }
                else
                {
                    // Non-gallery children are measured against the full constraint. Their summed
                    // height and widest width are what the galleries must fit around.
                    child.Measure(constraint);

                    measureWidth = Math.Max(measureWidth, child.DesiredSize.Width);
                    measureHeight += child.DesiredSize.Height;
                }
            }

            // The height left for the first gallery; an unbounded constraint stays unbounded.
            var availableHeight = double.IsPositiveInfinity(constraint.Height)
                ? double.PositiveInfinity
                : Math.Max(0, constraint.Height - measureHeight);

            if (resizableControl != null)
            {
                foreach (var child in visibleTextOptionsChildren)
                {
                    if (child is BarMenuGallery childResizableControl)
                    {
                        // Only the first gallery is limited to the leftover height; any later
                        // gallery gets the full constraint height.
                        var childConstraint = new Size(constraint.Width, child == resizableControl ? availableHeight : constraint.Height);
                        // Each gallery is told the widest width seen so far before it is measured,
                        // and that width includes earlier galleries.
                        childResizableControl.SurroundingMenuItemMaxWidth = measureWidth;
                        child.Measure(childConstraint);
                        measureWidth = Math.Max(measureWidth, child.DesiredSize.Width);
                    }
                }
            }

            isLastPreviousWithSurrounds = false;
            // The height is recounted from scratch now that the galleries' desired heights are
            // known, using the same gap rule as ArrangeOverride.
            measureHeight = 0.0;
            foreach (var child in visibleTextOptionsChildren)
            {
                var hasSurrounds = child is BarMenuGallery childResizableControl &&
                    childResizableControl.AreSurroundingSeparatorsAllowed;
                if (isLastPreviousWithSurrounds ||
                    (hasSurrounds && measureHeight > 0))
                {
                    measureHeight += 3;
                }
                isLastPreviousWithSurrounds = hasSurrounds;
                measureHeight += child.DesiredSize.Height;
            }

            // Rounding comes before clamping, so a finite constraint still caps the result.
            measureWidth = Math.Round(measureWidth, MidpointRounding.AwayFromZero);
            measureHeight = Math.Round(measureHeight, MidpointRounding.AwayFromZero);

            if (!double.IsPositiveInfinity(constraint.Width))
            {
                measureWidth = Math.Min(constraint.Width, measureWidth);
            }

            if (!double.IsPositiveInfinity(constraint.Height))
            {
                measureHeight = Math.Min(constraint.Height, measureHeight);
            }

            var resizablePopupContentHost = this.ResizablePopupContentHost;
            // When the host's drag target differs from this panel's first gallery (null if there
            // is none), it is replaced. InvalidateMeasureForVisualAncestorPath for the host type
            // is then queued on the UI dispatcher at Send priority rather than run inside this
            // measure pass.
            if (resizablePopupContentHost != null &&
                resizablePopupContentHost.DragResizableControl != resizableControl)
            {
                resizablePopupContentHost.DragResizableControl = resizableControl;
                Dispatcher.UIThread.InvokeAsync(new System.Action(() =>
                    this.InvalidateMeasureForVisualAncestorPath<ResizablePopupContentHost>(true)),
                    DispatcherPriority.Send);
            }

            return new Size(measureWidth, measureHeight);
        }
    }
}
