/*
 * Turns pointer positions during a splitter drag into a clamped offset along the splitter's axis
 * and hands that offset to a subclass. BeginDrag records the starting location, UpdateDragPosition
 * is called for each move, and EndDrag finishes the drag. In balanced mode every move resizes the
 * elements at once. Otherwise the moves only shift the splitter's offset, and when hosted popups
 * are off a highlighted copy of the splitter is drawn on an adorner canvas and moved with a
 * translate transform. EndDrag always applies the final offset through ApplyOffset and resets the
 * splitter's offset to 0.
 */
#pragma warning disable 1591

namespace QuaneniaSoftware.Internal;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using UI.Avalonia.Controls;
using UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Supports moving the splitter between two sibling elements.
/// </summary>
internal abstract class SplitterDragBase : DragOperation
{
	private readonly SplitterBase _splitBox;
	private double _currentOffset;
	/// <summary>
	/// Location of the pointer along the splitter's axis at BeginDrag; every later translation is
	/// measured from it.
	/// </summary>
	private double _initialLocation;
	private DragAdorner? _popup;
	private SplitContainerSplitter? _splitter;
	private readonly bool _isBalanced;
	private readonly bool _useHostedPopups;
	
	protected abstract void ApplyOffset(double value);
	
	protected abstract double GetMaxBackwardOffset();
	
	protected abstract double GetMaxForwardOffset();
	
	public abstract Control GetHostControl();

	/// <summary>
	/// Initializes a new instance of the <see cref="SplitterDragBase"/> class.
	/// </summary>
	protected SplitterDragBase(SplitterBase splitter, bool isBalanced, bool useHostedPopups)
	{
		this._splitBox = splitter ?? throw new ArgumentNullException(nameof(splitter));
		this._isBalanced = isBalanced;
		this._useHostedPopups = useHostedPopups;
	}

	/// <summary>
	/// Gets whether hosted popups are used.
	/// </summary>
	protected bool UseHostedPopups
	{
		get => _useHostedPopups;
	}

	/// <summary>
	/// Gets the splitter that is moved.
	/// </summary>
	protected SplitterBase GetSplitterInfo()
	{
		return _splitBox;
	}
	
	private void initializeDragRelatedState(Point actualPosition, bool isFinal)
	{
		// Rounding keeps offsets whole, and skipping unchanged values avoids redundant layout
		// work. The stored offset is the unclamped translation, and the final call always applies.
		var translation = Math.Round(this.GetSplitterInfo().GetLocationExtent(actualPosition) - this._initialLocation);
		if (isFinal || translation != this._currentOffset)
			this.translateVisually(translation, isFinal);
		this._currentOffset = translation;
	}

	private void setVisualTransform()
	{
		if (this._splitter is not null)
		{
			if (this._splitter.Orientation == Orientation.Horizontal)
			{
				this._splitter.RenderTransform = new TranslateTransform()
				{
					X = this.GetSplitterInfo().GetOffset(),
				};
			}
			else
			{
				this._splitter.RenderTransform = new TranslateTransform()
				{
					Y = this.GetSplitterInfo().GetOffset(),
				};
			}
		}
	}

	private void translateVisually(double value, bool isFinal)
	{
		// Clamps to the subclass limits. With a forward limit of 200, a translation of 250 becomes
		// 200; with a backward limit of 150, -180 becomes -150.
		if (value > 0)
		{
			value = Math.Min(value, this.GetMaxForwardOffset());
		}
		else if (value < 0)
		{
			value = -Math.Min(Math.Abs(value), this.GetMaxBackwardOffset());
		}

		// Balanced drags and the final position resize the elements for real with the splitter
		// offset set to 0. Non-final unbalanced moves only record the offset and move the preview
		// copy.
		if (this._isBalanced || isFinal)
		{
			this.GetSplitterInfo().SetOffset(0);
			this.ApplyOffset(value);
		}
		else
		{
			this.GetSplitterInfo().SetOffset(value);
			this.setVisualTransform();
		}
	}

	private void createSplitter()
	{
		var canvas = new Canvas();
		this._popup = new DragAdorner(this.GetHostControl(), canvas, false, true, false);

		var bounds = this.GetSplitterInfo().GetSplitterRect();
		
		// The preview copy matches the splitter's current rectangle, and its orientation decides
		// which axis setVisualTransform moves it along.
		var splitter = this._splitter = new SplitContainerSplitter()
		{
			IsHighlighted = true,
			Orientation = this.GetSplitterInfo().Orientation,
			Width = bounds.Width,
			Height = bounds.Height,
		};

		// Only the coordinate along the drag axis is set; the other one stays at the canvas
		// default.
		if (splitter.Orientation == Orientation.Horizontal)
		{
			Canvas.SetLeft(splitter, bounds.Left);
		}
		else
		{
			Canvas.SetTop(splitter, bounds.Top);
		}

		canvas.Children.Add(splitter);

		this._popup.Activate();
	}

	private void destroySplitter()
	{
		this._popup?.Close();
		this._popup = null;
		this._splitter = null;
	}

	/// <summary>
	/// Updates the splitter for the current pointer position.
	/// </summary>
	public void UpdateDragPosition(Point actualPosition)
	{
		this.initializeDragRelatedState(actualPosition, false);
	}

	/// <summary>
	/// Starts the drag at the specified pointer position.
	/// </summary>
	public void BeginDrag(Point actualPosition)
	{
		this._initialLocation = this.GetSplitterInfo().GetLocationExtent(actualPosition);
		// The splitter applies its own offset in balanced or hosted-popup mode; only the
		// adorner-preview mode turns this off.
		this.GetSplitterInfo().SetApplyOffset(this._isBalanced || this.UseHostedPopups);
		this.GetSplitterInfo().IsHighlighted = !this._isBalanced && this.UseHostedPopups;

		if (!this._isBalanced && !this.UseHostedPopups)
		{
			this.createSplitter();
		}
	}

	/// <summary>
	/// Ends the drag at the specified pointer position and applies the resulting sizes.
	/// </summary>
	public void EndDrag(Point actualPosition)
	{
		// The preview is removed before the final apply so the preview and the real splitter are
		// never shown together after release.
		if (!this._isBalanced && !this.UseHostedPopups)
		{
			this.destroySplitter();
		}

		this.GetSplitterInfo().SetApplyOffset(true);
		this.GetSplitterInfo().IsHighlighted = false;
		this.initializeDragRelatedState(actualPosition, true);
		this.GetSplitterInfo().SetOffset(0);
	}
}
