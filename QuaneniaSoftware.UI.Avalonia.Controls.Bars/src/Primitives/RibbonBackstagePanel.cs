/*
 * Stacks a backstage's visible header children vertically. Measure gives each child a width capped
 * by the owner's MaxHeaderWidth and unbounded height, sums their heights on a 16-unit base, and
 * stretches to a finite available height. Arrange stacks top-aligned headers from the top, packs
 * bottom-aligned ones into a block ending 16 units above the bottom edge, and reports the total
 * extent to any enclosing ScrollableOverflowPresenter.
 */
using System;
using System.Linq;

using Avalonia.Controls;
using Avalonia.VisualTree;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Controls.Presenters;
using Avalonia.Data;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>Represents the root of a <see cref="RibbonBackstage"/> control.</summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class RibbonBackstagePanel : global::Avalonia.Controls.Panel
	{
		
		/// <summary>Gets the owner (or parent).</summary>
		internal new RibbonBackstage? Owner => base.TemplatedParent as RibbonBackstage;

		/// <inheritdoc />
		protected override Size ArrangeOverride(Size finalSize)
		{
			double top = 0.0f;
			// The 16-unit base matches the one in measure: bottom headers of 30 and 20 give 66, so
			// in a height of 400 their block starts at 334.
			double bottomHeight = 16.0f;

			// Headers at top are arranged, headers at bottom are measured
			foreach (var child in base.Children.Where(c => c.IsVisible))
			{
				if (RibbonBackstage.GetHeaderAlignment(child) == RibbonBackstageHeaderAlignment.Bottom)
				{
					bottomHeight += child.DesiredSize.Height;
				}
				else
				{
					child.Arrange(new Rect(0, top, finalSize.Width, child.DesiredSize.Height));
					top += child.DesiredSize.Height;
				}
			}

			// Header at bottom
			double topForBottom = finalSize.Height - bottomHeight;
			// A second pass is needed because the block's start depends on the bottom total from
			// the first pass.
			foreach (var child in base.Children.Where(c => c.IsVisible))
				if (RibbonBackstage.GetHeaderAlignment(child) == RibbonBackstageHeaderAlignment.Bottom)
				{
					child.Arrange(new Rect(0, topForBottom, finalSize.Width, child.DesiredSize.Height));
					topForBottom += child.DesiredSize.Height;
				}

			// The reported extent ignores finalSize, so headers that do not fit can still be
			// scrolled.
			var scrollableOverflowPresenter = this.FindAncestorOfType<ScrollableOverflowPresenter>();
			if (scrollableOverflowPresenter != null)
			{
				// Encapsulated within the overflow panel...report the total extent
				scrollableOverflowPresenter.ChildExtent = top + bottomHeight;
			}
			return finalSize;
		}

		/// <inheritdoc />
		protected override Size MeasureOverride(Size availableSize)
		{
			double height = 0, width = 0;
			// Without an owner, only the available width limits the children.
			double controlWidth = Math.Min(availableSize.Width, this.Owner?.MaxHeaderWidth ?? Double.PositiveInfinity);
			Size newSize = new Size(controlWidth, Double.PositiveInfinity);

			height = 16;  // Arbitrary starting height for combining with header content height

			foreach (var child in base.Children.Where(c => c.IsVisible))
			{
				child.Measure(newSize);
				width = Math.Max(width, child.DesiredSize.Width);
				height += child.DesiredSize.Height;
			}

			// An infinite height leaves the result at the content sum.
			if (!Double.IsPositiveInfinity(availableSize.Height))
			{
				height = Math.Max(height, availableSize.Height);
			}

			return new Size(width, height);
		}

		
	}
}
