/*
 * Resizes the two elements on either side of a split-container splitter while it is dragged,
 * moving length from one to the other so that their combined slot length stays the same. On first
 * use it records both slot lengths once and works out how far the splitter may move each way,
 * using any DockablePanel minimum and maximum sizes. The base drag logic calls the two limit
 * methods to clamp the offset, then calls ApplyOffset with the clamped value. ApplyOffset writes
 * the new slot lengths, syncs the docked sizes and asks the panel for a new layout.
 */
#pragma warning disable 1591

namespace QuaneniaSoftware.Internal;

using System;
using Avalonia.Controls;
using UI.Avalonia.Controls;
using UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Supports moving the splitter between two docked elements of a split container panel.
/// </summary>
internal class PanelSplitterDrag : SplitterDragBase
{
	private readonly Control? _elementAfter;
	private readonly Control? _elementBefore;
	private readonly SplitContainerPanel _panel;
	private double? _heightAfterInitial;
	private double? _heightBeforeInitial;
	/// <summary>
	/// These two limits are null until the snapshot is taken, so _minimumHeightPositive also serves
	/// as the flag that the snapshot exists.
	/// </summary>
	private double? _maximumHeightPositive;
	private double? _minimumHeightPositive;

	/// <summary>
	/// Initializes a new instance of the <see cref="PanelSplitterDrag"/> class.
	/// </summary>
	public PanelSplitterDrag(SplitContainerPanel panel, SplitterBase splitter, bool isBalanced, bool useHostedPopups) : base(splitter, isBalanced,
		useHostedPopups)
	{
		_panel = panel ?? throw new ArgumentNullException(nameof(panel));
		_elementBefore = splitter.ElementBefore;
		_elementAfter = splitter.ElementAfter;
	}

	/// <summary>
	/// Returns the slot length recorded at drag start, or 0 when there is no element after the
	/// splitter.
	/// </summary>
	private double dragHeightAfter
	{
		get
		{
			this.ensureDragHeights();
			return _heightAfterInitial.GetValueOrDefault();
		}
	}

	private double dragHeightBefore
	{
		get
		{
			this.ensureDragHeights();
			return _heightBeforeInitial.GetValueOrDefault();
		}
	}

	private void ensureDragHeights()
	{
		// The snapshot is taken once, so every later offset is measured from the lengths at drag
		// start and not from lengths already changed during the drag.
		if (_minimumHeightPositive is not null)
			return;

		_heightBeforeInitial = _elementBefore is null ? null : SplitContainerPanel.GetSlotLength(_elementBefore);
		var heightBefore = _heightBeforeInitial.GetValueOrDefault();
		var minHeightBefore = 0d;
		var maxHeightBefore = double.PositiveInfinity;
		if (_elementBefore is DockablePanel panelBefore)
		{
			minHeightBefore = this.GetSplitterInfo().GetSizeExtent(panelBefore.MinSize);
			maxHeightBefore = this.GetSplitterInfo().GetSizeExtent(panelBefore.MaxSize);
		}

		// Both margins are clamped at 0, so an element already outside its own limits blocks
		// movement in that direction instead of producing a negative limit.
		var shrinkBefore = Math.Max(0, heightBefore - minHeightBefore);
		var growBefore = Math.Max(0, maxHeightBefore - heightBefore);

		_heightAfterInitial = _elementAfter is null ? null : SplitContainerPanel.GetSlotLength(_elementAfter);
		var heightAfter = _heightAfterInitial.GetValueOrDefault();
		var minHeightAfter = 0d;
		var maxHeightAfter = double.PositiveInfinity;
		if (_elementAfter is DockablePanel panelAfter)
		{
			minHeightAfter = this.GetSplitterInfo().GetSizeExtent(panelAfter.MinSize);
			maxHeightAfter = this.GetSplitterInfo().GetSizeExtent(panelAfter.MaxSize);
		}

		var shrinkAfter = Math.Max(0, heightAfter - minHeightAfter);
		var growAfter = Math.Max(0, maxHeightAfter - heightAfter);

		// Moving backward shrinks the element before and grows the one after. For example, with
		// before 200 (min 50) and after 300 (min 100) and no maximums, the backward limit is
		// min(150, ∞) = 150 and the forward limit is min(200, ∞) = 200.
		this._minimumHeightPositive = Math.Min(shrinkBefore, growAfter);
		this._maximumHeightPositive = Math.Min(shrinkAfter, growBefore);
	}

	/// <inheritdoc />
	protected override void ApplyOffset(double value)
	{
		// Sizes change only when both neighbours are DockablePanels; otherwise the call does
		// nothing.
		if (_elementBefore is DockablePanel && _elementAfter is DockablePanel)
		{
			// Adding the offset to one side and subtracting it from the other keeps the total
			// fixed: an offset of 40 turns 200/300 into 240/260.
			SplitContainerPanel.SetSlotLength(_elementBefore, dragHeightBefore + value);
			SplitContainerPanel.SetSlotLength(_elementAfter, dragHeightAfter - value);

			_panel.SyncDockedSizes();
			_panel.InvalidateMeasure();
			_panel.InvalidateArrange();
		}
	}

	/// <inheritdoc />
	protected override double GetMaxForwardOffset()
	{
		this.ensureDragHeights();
		return _maximumHeightPositive.GetValueOrDefault();
	}

	/// <inheritdoc />
	protected override double GetMaxBackwardOffset()
	{
		this.ensureDragHeights();
		return _minimumHeightPositive.GetValueOrDefault();
	}

	/// <inheritdoc />
	public override Control GetHostControl()
	{
		return _panel;
	}
}
