/*
 * Resizes a docked tool window container while its splitter is dragged. The base class asks for
 * the backward and forward drag limits and passes drag deltas to ApplyOffset. EnsureOffsets
 * computes the limits and the container's extent on first request from host size, splitter
 * thickness and min and max sizes, and caches them in the nullable fields. ApplyOffset flips the
 * delta for right and bottom docks, adds it to the cached extent, and writes the result into
 * DockedSize and the parent's width or height.
 */
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.VisualTree;
using System;
namespace QuaneniaSoftware.Internal;
internal class ToolWindowSplitter : SplitterDragBase
{
	private readonly ToolWindowContainer container;

	private readonly DockHost dockHost;

	private readonly Dock dock;

	/// <summary>
	/// Null until EnsureOffsets runs; its HasValue gates the calculation for all three cached
	/// fields.
	/// </summary>
	private double? maxBackwardOffset;

	private double? containerExtent;

	private double? maxForwardOffset;

	public ToolWindowSplitter(DockHost dockHost, SplitterBase splitter, Dock dock, bool primaryOption, bool secondaryOption)
		: base(splitter, primaryOption, secondaryOption)
	{
		if (dockHost == null)
		{
			throw new ArgumentNullException("dockHost");
		}
		this.dock = dock;
		this.dockHost = dockHost;
		// The container is whichever neighbor is a ToolWindowContainer, with the element before
		// preferred.
		container = ((splitter.ElementBefore as ToolWindowContainer) ?? (splitter.ElementAfter as ToolWindowContainer)) ?? throw new ArgumentException("Splitter is not properly configured with a ToolWindowContainer.", "splitter");
	}

    private double GetContainerExtent()
    {
        EnsureOffsets();
        return containerExtent.GetValueOrDefault();
    }

	private void EnsureOffsets()
	{
		if (maxBackwardOffset.HasValue)
		{
			return;
		}
		// ApplyOffset adds each delta to this cached extent, not to the container's current size.
		containerExtent = new double?(GetSplitterInfo().GetSizeExtent(container.Bounds.Size));
		Size hostSize = GetHostControl().Bounds.Size;
		Rect bounds = GetSplitterInfo().GetSplitterRect();
		DockingWindow selectedWindow = container.SelectedWindow;
		// The selected window's resolved limits take precedence over the container's own.
		Size minSize = selectedWindow?.ContainerMinSizeResolved ?? container.MinSize;
		Size maxSize = selectedWindow?.ContainerMaxSizeResolved ?? container.MaxSize;
		// Both limits are capped at the host extent minus 15 and the splitter thickness and
		// floored at 0: with host 800 and splitter 5 the cap is 780, so min 100 stays 100 and max
		// 1000 becomes 780.
		double minExtent = Math.Max(0.0, Math.Min(GetSplitterInfo().GetSizeExtent(hostSize) - 15.0 - GetSplitterInfo().GetSizeExtent(bounds), GetSplitterInfo().GetSizeExtent(minSize)));
		double maxExtent = Math.Max(0.0, Math.Min(GetSplitterInfo().GetSizeExtent(hostSize) - 15.0 - GetSplitterInfo().GetSizeExtent(bounds), GetSplitterInfo().GetSizeExtent(maxSize)));
		// Here dragging forward grows the container: with extent 300, min 100 and max 780,
		// backward allows 200 and forward 480; right and bottom docks swap the two.
		if (dock == Dock.Left || dock == Dock.Top)
		{
			maxBackwardOffset = new double?(Math.Max(0.0, containerExtent.Value - minExtent));
			maxForwardOffset = new double?(Math.Max(0.0, maxExtent - containerExtent.Value));
			return;
		}
		maxBackwardOffset = new double?(Math.Max(0.0, maxExtent - containerExtent.Value));
		maxForwardOffset = new double?(Math.Max(0.0, containerExtent.Value - minExtent));
	}

	private void InvalidateAdorner()
	{
		if (container.Parent is Visual visual)
		{
			DragAdorner adorner = visual.FindAncestorOfType<DragAdorner>(false);
			adorner?.Invalidate();
		}
	}

    protected override void ApplyOffset(double deltaLength)
    {
        switch (dock)
        {
            case Dock.Bottom:
            case Dock.Right:
                // The container lies on the far side, so a forward delta shrinks it; negating
                // makes a positive delta mean growth.
                deltaLength *= -1.0;
                break;
        }
        double splitterExtent = GetSplitterInfo().GetSizeExtent(GetSplitterInfo().GetSplitterRect());
        // Cached 300 with a flipped delta of −50 gives 250; the extent never goes below 0.
        double extent = Math.Max(0.0, GetContainerExtent() + deltaLength);
        // Only the extent along the drag axis changes; the other dimension comes from the current
        // DockedSize via GetSizeAscent.
        container.DockedSize = GetSplitterInfo().CreateSize(extent, GetSplitterInfo().GetSizeAscent(container.DockedSize));
        if (container.Parent is Layoutable parent)
        {
            if (GetSplitterInfo().Orientation == Orientation.Horizontal)
            {
                // The parent is sized to hold the container plus the splitter.
                parent.Width = splitterExtent + extent;
            }
            else
            {
                parent.Height = splitterExtent + extent;
            }
        }
        if (!UseHostedPopups)
        {
            InvalidateAdorner();
        }
    }

    protected override double GetMaxBackwardOffset()
    {
        EnsureOffsets();
        return maxBackwardOffset.GetValueOrDefault();
    }

    protected override double GetMaxForwardOffset()
    {
        EnsureOffsets();
        return maxForwardOffset.GetValueOrDefault();
    }

    public override Control GetHostControl()
    {
        // Limits are measured against the content area, or the DockHost itself when it has none.
        return dockHost.GetContentArea() ?? dockHost;
    }
}
