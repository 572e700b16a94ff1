/*
 * Sizes the content of a drag-resizable gallery popup by measuring and arranging every visible
 * child at the panel's full size, all stacked at the origin. While RequestedSize is set, measuring
 * narrows the constraint toward that size and then grows the result to at least that size. The
 * width allows MinimumMeasureWidth plus the drag-resize thickness, and the height never goes below
 * a floor taken from the first visible gallery container. Each arrange writes the arranged size
 * back into RequestedSize. ResetRequestedSize clears both values and asks for a new measure.
 */
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Controls;
using System;
using System.ComponentModel;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
    /// <summary>
    /// Represents a panel that can serve as the content of a control that implements <see cref="IDragResizableControl" />.
    /// </summary>
    [ToolboxItem(false)]
    public class BarMenuGalleryResizablePanel : Panel
    {
        /// <summary>
        /// Lower bound for the requested width while RequestedSize is set; ResetRequestedSize sets
        /// it back to 0.
        /// </summary>
        private double minimumMeasureWidth;
        /// <summary>
        /// Null means measuring follows only the children and the incoming constraint.
        /// </summary>
        private Size? requestedSize;

        /// <summary>
        /// Used as the lower bound for the requested height in MeasureOverride. It is twice
        /// DragResizeThickness when there is no BarMenuGallery templated parent or no visible
        /// container. Otherwise it is the first visible container's height, plus 26 while
        /// categorizing, but never under that floor. Example: thickness 20, categorizing, container
        /// height 50 gives max(40, 76) = 76.
        /// </summary>
        private double DefaultMinimumMeasureWidth
        {
            get
            {
                var defaultMinimumMeasureHeight = this.DragResizeThickness;
                var gallery = this.Gallery;
                if (gallery == null) return 2.0 * defaultMinimumMeasureHeight;

                // Hidden containers are skipped by asking for the container at the next index; the
                // walk stops as soon as no Control comes back.
                var child = gallery.ContainerFromIndex(0) as Control;
                while (child != null)
                {
                    if (child.IsVisible)
                    {
                        return Math.Max(2.0 * defaultMinimumMeasureHeight, (gallery.IsCategorizing ? 26 : 0) + child.Bounds.Height);
                    }
                    else
                    {
                        child = gallery.ContainerFromIndex(gallery.IndexFromContainer(child) + 1) as Control;
                    }
                }

                return 2.0 * defaultMinimumMeasureHeight;
            }
        }

        /// <summary>
        /// Gets or sets the minimum measure width.
        /// </summary>
        internal double MinimumMeasureWidth
        {
            get => this.minimumMeasureWidth;
            set => this.minimumMeasureWidth = value;
        }

        /// <summary>
        /// Null whenever the templated parent is not a BarMenuGallery.
        /// </summary>
        private BarMenuGallery Gallery => this.TemplatedParent as BarMenuGallery;

        /// <summary>
        /// Gets or sets an additional requested size to use on the next measure pass.
        /// </summary>
        internal Size? RequestedSize
        {
            get => this.requestedSize;
            set => this.requestedSize = value;
        }

        /// <summary>
        /// Resets often changing properties.
        /// </summary>
        internal void ResetRequestedSize()
        {
            this.RequestedSize = null;
            this.MinimumMeasureWidth = 0;
            // Invalidating here makes the next measure pass ignore any earlier request.
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Uses the theme's DefaultDragResizeThickness resource when it resolves to a double, and
        /// 20 otherwise.
        /// </summary>
        private double DragResizeThickness
        {
            get
            {
                if (this.TryGetResource(ThemeResourceKind.DefaultDragResizeThickness.ToResourceKey(), out var value) &&
                    value is double number)
                {
                    return number;
                }

                return 20.0;
            }
        }

        /// <summary>
        /// Provides the arrangement implementation.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Visible children overlap, since each one receives the whole final rectangle at the
            // origin.
            foreach (var child in this.Children.Where(e => e.IsVisible))
                child.Arrange(new Rect(new Point(), finalSize));

            var requestedSize = this.RequestedSize;
            // Only an active request is updated, so a null request stays null; otherwise the
            // arranged size becomes the request for the next measure.
            if (requestedSize != null)
            {
                this.RequestedSize = new Size(finalSize.Width, finalSize.Height);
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
            var measureWidth = 0.0;
            var measureHeight = 0.0;

            // The width is capped at the larger of MinimumMeasureWidth and the requested width,
            // plus DragResizeThickness. The height is capped at the larger of
            // DefaultMinimumMeasureWidth and the requested height, and neither dimension exceeds
            // the incoming constraint. Example: constraint 300x400, request 200x100, minimum width
            // 150, thickness 20 and height floor 76 give 220x100.
            if (this.RequestedSize != null)
            {
                constraint = new Size(
                    Math.Min(constraint.Width, Math.Max(this.MinimumMeasureWidth, this.RequestedSize.Value.Width) + this.DragResizeThickness),
                    Math.Min(constraint.Height, Math.Max(this.DefaultMinimumMeasureWidth, this.RequestedSize.Value.Height)));
            }

            foreach (var child in this.Children.Where(e => e.IsVisible))
            {
                child.Measure(constraint);
                // Each child's desired size is rounded half away from zero before the maximum is
                // taken.
                measureWidth = Math.Max(measureWidth, Math.Round(child.DesiredSize.Width, MidpointRounding.AwayFromZero));
                measureHeight = Math.Max(measureHeight, Math.Round(child.DesiredSize.Height, MidpointRounding.AwayFromZero));
            }

            var requestedSize = this.RequestedSize;
            // The request raises the result to at least its own size, even when the children want
            // less.
            if (requestedSize != null)
            {
                measureWidth = Math.Max(measureWidth, requestedSize.Value.Width);
                measureHeight = Math.Max(measureHeight, requestedSize.Value.Height);
            }

            // Finite constraint dimensions cap the result last, so they win over the request;
            // infinite ones leave it uncapped.
            if (!double.IsPositiveInfinity(constraint.Width))
            {
                measureWidth = Math.Min(constraint.Width, measureWidth);
            }

            if (!double.IsPositiveInfinity(constraint.Height))
            {
                measureHeight = Math.Min(constraint.Height, measureHeight);
            }

            return new Size(measureWidth, measureHeight);
        }
    }
}
