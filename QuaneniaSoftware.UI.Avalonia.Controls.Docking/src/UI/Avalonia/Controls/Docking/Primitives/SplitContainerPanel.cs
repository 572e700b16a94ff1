using QuaneniaSoftware.Internal;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// A <see cref="Panel"/> used to layout a <see cref="SplitContainer"/> content area.
/// </summary>
public class SplitContainerPanel : Panel, IOrientedElement
{
	/// <summary>
	/// Identifies the <see cref="Orientation"/> property.
	/// </summary>
	public static readonly StyledProperty<Orientation> OrientationProperty =
		AvaloniaProperty.Register<SplitContainerPanel, Orientation>(nameof(Orientation));

	/// <summary>
	/// Identifies the <see cref="SlotLength"/> attached property.
	/// </summary>
	public static readonly AttachedProperty<double> SlotLengthProperty =
		AvaloniaProperty.RegisterAttached<Control, double>("SlotLength", typeof(SplitContainerPanel), 200);

	static SplitContainerPanel()
	{
		// Changing the orientation updates the existing splitters and invalidates layout.
		OrientationProperty.Changed.AddClassHandler<SplitContainerPanel>((x, e) => x.OnOrientationChanged());
	}

	private readonly List<SplitContainerSplitter> workspaceSplitters = new List<SplitContainerSplitter>();
	private readonly DeferrableObservableCollection<Control> slotElements = new DeferrableObservableCollection<Control>();

	/// <summary>
	/// Initializes a new instance of the <see cref="SplitContainerPanel"/> class.
	/// </summary>
	public SplitContainerPanel()
	{
		SlotElements.CollectionChanged += this.OnSlotElementsCollectionChanged;
	}

	/// <summary>
	/// Called to process the autosize of all containers.
	/// </summary>
	/// <param name="availableSize">The initial available size.</param>
	private void MeasureAutosize(Size availableSize)
	{
		foreach (var container in SlotElements.OfType<SplitContainer>())
		{
			// Containers that host docked content are skipped here; they are measured again with
			// their slot length in MeasureOverride.
			if (container.DockingContainerHost is not null) continue;

			container.Measure(availableSize);
		}
	}

	/// <summary>
	/// Returns the parent split container.
	/// </summary>
	/// <returns>The parent split container.</returns>
	internal SplitContainer? GetOwningSplitContainer() =>
		this.FindAncestorOfType<SplitContainer>();

	/// <summary>
	/// Returns the number of splitters between the docked elements in the panel.
	/// </summary>
	/// <returns>The number of splitters between the docked elements in the panel.</returns>
	internal int GetSplitterCount() =>
		Math.Max(0, this.GetSlotCount() - 1);

	/// <summary>
	/// Returns the size of a single workspace splitter.
	/// </summary>
	/// <returns>The size of a single workspace splitter.</returns>
	internal double GetSplitterSize() =>
		Math.Round(Math.Max(1, this.GetOwningSplitContainer()?.DockSite?.SplitterSize ?? 5));

	/// <summary>
	/// Returns the desired size for the <see cref="SplitContainerPanel"/>.
	/// </summary>
	/// <returns>The desired size for the <see cref="SplitContainerPanel"/>.</returns>
	internal Size MeasureDockedElements()
	{
		var children = this.GetDockedElements().ToArray();
		// With no docked elements the desired size falls back to a fixed 200 x 200.
		if (children.Length == 0) return new Size(200, 200);

		// The ascent is never less than 50, even when every child asks for less.
		var ascent = 50.0;
		var extent = this.GetSplitterCount() * this.GetSplitterSize();
		foreach (var child in children.OfType<DockablePanel>())
		{
			ascent = Math.Max(ascent, this.GetSizeAscent(child.DockedSize));
			extent += this.GetSizeExtent(child.DockedSize);
		}

		return this.CreateSize(extent, ascent);
	}

	/// <summary>
	/// Returns the maximum size for the <see cref="SplitContainerPanel"/>.
	/// </summary>
	/// <returns>The maximum size for the <see cref="SplitContainerPanel"/>.</returns>
	internal Size GetMaximumSize()
	{
		var children = this.GetDockedElements().ToArray();
		// With no docked elements nothing limits the size, so it is infinite both ways.
		if (children.Length == 0) return new Size(Double.PositiveInfinity, Double.PositiveInfinity);

		var ascent = Double.PositiveInfinity;
		var extent = this.GetSplitterCount() * this.GetSplitterSize();
		foreach (var child in children.OfType<DockablePanel>())
		{
			var maxSize = child.MaxSize;

			// Across the panel the smallest child maximum wins, while along it the maximums add up
			// with the splitters.
			ascent = Math.Min(ascent, this.GetSizeAscent(maxSize));
			extent += this.GetSizeExtent(maxSize);
		}

		return this.CreateSize(extent, ascent);
	}

	/// <summary>
	/// Returns the min size for the <see cref="SplitContainerPanel"/>.
	/// </summary>
	/// <returns>The min size for the <see cref="SplitContainerPanel"/>.</returns>
	internal Size GetMinimumSize()
	{
		var children = this.GetDockedElements().ToArray();
		if (children.Length == 0) return default;

		var ascent = 0.0;
		var extent = this.GetSplitterCount() * this.GetSplitterSize();
		foreach (var child in children.OfType<DockablePanel>())
		{
			var minSize = child.MinSize;

			extent += this.GetSizeExtent(minSize);
			ascent = Math.Max(ascent, this.GetSizeAscent(minSize));
		}

		return this.CreateSize(extent, ascent);
	}

	/// <summary>
	/// Returns the number of panel child elements.
	/// </summary>
	/// <returns>The number of panel child elements.</returns>
	private int GetSlotCount() =>
		this.GetDockedElements().Count();

	/// <summary>
	/// Returns an enumeration of the panel child elements.
	/// </summary>
	/// <returns>An enumeration of the panel child elements.</returns>
	internal IEnumerable<Control> GetDockedElements() =>
		SlotElements.Where(IsValidChildContentElement);

	/// <summary>
	/// Returns a value indicating whether the specified object is a valid child content element.
	/// </summary>
	/// <param name="obj">The object to check.</param>
	/// <returns>
	/// <c>true</c> if the specified object is a valid child content element; otherwise, <c>false</c>.
	/// </returns>
	private static bool IsValidChildContentElement(Control? obj) =>
		obj is DockablePanel dockablePanel && (dockablePanel.ContainsDockingWindows || dockablePanel.ContainsWorkspace);

	/// <summary>
	/// Called when the orientation has changed.
	/// </summary>
	private void OnOrientationChanged()
	{
		foreach (var splitter in this.workspaceSplitters) splitter.Orientation = this.Orientation;

		this.InvalidateMeasure();
		this.InvalidateArrange();
	}

	/// <summary>
	/// Handles the <see cref="DeferrableObservableCollection{T}.CollectionChanged"/> event.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
	private void OnSlotElementsCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	{
		// On a reset, OldItems does not list what was removed, so Children is rebuilt from
		// SlotElements. This also drops the splitters, so the existing ones are added back after
		// the slot elements, and the loop below only adds as many as are missing from workspaceSplitters.
		if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
		{
			// Remove all children
			this.Children.Clear();

			// Add all children back
			foreach (var child in this.SlotElements)
			{
				if (child is null) continue;
				this.Children.Add(child);
			}
			foreach (var splitter in this.workspaceSplitters)
				this.Children.Add(splitter);
		}
		else
		{
			if (e.OldItems is not null)
			{
				foreach (var child in e.OldItems.OfType<Control>())
				{
					if (this.Children.Contains(child))
						this.Children.Remove(child);
				}
			}
			if (e.NewItems is not null)
			{
				foreach (var child in e.NewItems.OfType<Control>())
				{
					if (child is null) continue;
					// New controls go to the front of Children. Splitters are appended at the end,
					// so they come later in Children than the controls inserted here.
					if (!this.Children.Contains(child))
						this.Children.Insert(0, child);
				}
			}
		}

		// Create or destroy splitters as necessary
		var splitterCount = Math.Max(0, this.SlotElements.Count - 1);
		while (this.workspaceSplitters.Count < splitterCount)
		{
			var splitter = new SplitContainerSplitter();
			splitter.Orientation = this.Orientation;
			this.Children.Add(splitter);
			this.workspaceSplitters.Add(splitter);
		}
		while (this.workspaceSplitters.Count > splitterCount)
		{
			// Remove first
			var splitter = this.workspaceSplitters[0];
			this.Children.Remove(splitter);
			this.workspaceSplitters.Remove(splitter);
		}
	}

	/// <summary>
	/// Updates the docked sizes of the docked elements from their slot lengths.
	/// </summary>
	internal void SyncDockedSizes()
	{
		var children = this.GetDockedElements().ToArray();

		for (int i = 0; i < children.Length; i++)
		{
			if (children[i] is not DockablePanel dockablePanel)
				continue;

			// Only the extent changes to the slot length. The ascent of the docked size is kept as
			// it was.
			dockablePanel.DockedSize = this.CreateSize(GetSlotLength(children[i]), this.GetSizeAscent(dockablePanel.DockedSize));

			if (dockablePanel is SplitContainer splitContainer)
			{
				// A nested container with the same orientation is skipped. For one with the cross
				// orientation, its children's extent follows this container's extent.
				if (splitContainer.Orientation == this.Orientation) continue;

				var child = splitContainer.DockingContainerHost;
				if (child is null) continue;

				foreach (var childChild in child.GetDockedElements().ToArray().OfType<DockablePanel>())
					childChild.DockedSize = this.CreateSize(this.GetSizeExtent(dockablePanel.DockedSize), this.GetSizeAscent(childChild.DockedSize));
			}
		}
	}

	/// <summary>
	/// Calculates the slot lengths of the docked elements.
	/// </summary>
	/// <param name="availableSize">The available size.</param>
	/// <param name="isArrange">if set to <c>true</c> the splitters are also positioned.</param>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private void MeasureChildren(double availableSize, bool isArrange)
	{
		var splitterSize = this.GetSplitterSize();
		var children = this.GetDockedElements().ToArray();

		if (children.Length > 0)
		{
			// Splitters take a fixed length first. Slots share what is left, and this is never
			// negative.
			var autosizeAvailableSize = Math.Max(0, availableSize - (this.GetSplitterCount() * splitterSize));
			var slotItems = new List<SlotItem>();
			var naturalExtentTotal = 0.0;
			var minExtentTotal = 0.0;
			DockablePanel? workspacePanel = null;
			Control? workspaceElement = null;

			foreach (var child in children)
			{
				if (child is not DockablePanel dockablePanel)
					continue;

				if (dockablePanel.ContainsWorkspace)
				{
					// The workspace element gets the remaining length
					workspacePanel = dockablePanel;
					workspaceElement = child;
					continue;
				}

				var minExtent = Math.Ceiling(this.GetSizeExtent(dockablePanel.MinSize));
				var maxExtent = Math.Ceiling(this.GetSizeExtent(dockablePanel.MaxSize));
				// Natural length is the docked extent clamped into min..max, at least 1 and
				// rounded up. For example min 100, max 400 and docked 450.3 give 400; docked 0
				// with min 0 gives 1.
				var naturalExtent = Math.Ceiling(Math.Max(1, Math.Max(minExtent, Math.Min(maxExtent, this.GetSizeExtent(dockablePanel.DockedSize)))));

				naturalExtentTotal += naturalExtent;
				minExtentTotal += minExtent;

				var slotItem = new SlotItem(child);
				slotItem.SetMinLength(minExtent);
				slotItem.SetMaxLength(maxExtent);
				slotItem.SetNaturalLength(naturalExtent);
				// Offset holds the working length, starting at the natural length, and is adjusted
				// below.
				slotItem.SetOffset(naturalExtent);
				slotItems.Add(slotItem);
			}

			if (workspacePanel is not null && workspaceElement is not null)
			{
				var workspaceMinExtent = Math.Ceiling(this.GetSizeExtent(workspacePanel.MinSize));
				// Three cases follow. If everything fits at natural length, the workspace takes
				// the rest. If only the minimums fit, the workspace takes its minimum and the
				// others shrink. If neither fits, every slot gets an even split.
				if (naturalExtentTotal <= autosizeAvailableSize - workspaceMinExtent)
				{
					// All other elements keep their length
					SetSlotLength(workspaceElement, autosizeAvailableSize - naturalExtentTotal);
				}
				else if (minExtentTotal <= autosizeAvailableSize - workspaceMinExtent)
				{
					// Workspace gets its minimum length and the other elements shrink toward their minimum
					SetSlotLength(workspaceElement, workspaceMinExtent);
					if (slotItems.Count > 0)
					{
						// Overflow is the length the non-workspace slots must give up so the
						// workspace keeps its minimum. For example available 1000, workspace
						// minimum 200 and naturals 500 + 400 give an overflow of 100.
						var overflow = Math.Ceiling(Math.Max(0, naturalExtentTotal - (autosizeAvailableSize - workspaceMinExtent)));
						while (overflow > 0)
						{
							var shrinkable = slotItems.Where(x => x.GetOffset() > x.GetMinLength());
							var shrinkableCount = shrinkable.Count();
							if (shrinkableCount == 0) break;

							var shrunk = 0.0;
							// Each pass gives every shrinkable slot an equal share, rounded up. A
							// slot stopped by its minimum leaves the rest of its share to the next
							// pass, so the loop ends once the overflow is paid or nothing can
							// shrink.
							var share = Math.Ceiling(overflow / shrinkableCount);
							foreach (var slotItem in shrinkable)
							{
								var delta = Math.Min(Math.Max(0, slotItem.GetOffset() - slotItem.GetMinLength()), Math.Min(share, overflow));
								slotItem.SetOffset(slotItem.GetOffset() - delta);
								shrunk += delta;
								overflow -= delta;
							}

							// This guards against a pass that makes no progress, so the loop
							// cannot spin forever.
							if (shrunk == 0) break;
						}
					}
				}
				else
				{
					// Not enough room, so split evenly
					var evenLength = Math.Floor(autosizeAvailableSize / children.Length);
					SetSlotLength(workspaceElement, autosizeAvailableSize - slotItems.Count * evenLength);
					foreach (var slotItem in slotItems)
						slotItem.SetOffset(evenLength);
				}
			}
			else
			{
				foreach (var slotItem in slotItems)
					slotItem.SetWeight(Math.Max(slotItem.GetMinLength(), slotItem.GetNaturalLength()) / naturalExtentTotal);

				if (minExtentTotal <= autosizeAvailableSize)
				{
					if (slotItems.Count > 0)
					{
						SlotItem? lastAdjusted = null;
						var remaining = naturalExtentTotal - autosizeAvailableSize;
						if (remaining > 0)
						{
							// Given length is too short, so shrink by weight down to the minimum
							remaining = Math.Ceiling(remaining);
							while (remaining > 0)
							{
								var shrinkable = slotItems.Where(x => x.GetOffset() > x.GetMinLength());
								if (!shrinkable.Any()) break;

								var weightTotal = shrinkable.Sum(x => x.GetWeight());
								var shrunk = 0.0;
								foreach (var slotItem in shrinkable)
								{
									var delta = Math.Min(Math.Max(0, slotItem.GetOffset() - slotItem.GetMinLength()), Math.Max(1, Math.Round(slotItem.GetWeight() / weightTotal * remaining)));
									slotItem.SetOffset(slotItem.GetOffset() - delta);
									shrunk += delta;
									lastAdjusted = slotItem;
									// Stopping early keeps later slots from shrinking past what is
									// still owed. Because each delta is at least 1, the shrinking
									// can still overshoot by up to a pixel.
									if (remaining - shrunk <= 0) break;
								}

								if (shrunk == 0) break;
								remaining -= shrunk;
							}
						}
						else if (remaining < 0)
						{
							// Given length is too large, so grow by weight up to the maximum
							remaining = Math.Ceiling(Math.Abs(remaining));
							while (remaining > 0)
							{
								var growable = slotItems.Where(x => x.GetOffset() < x.GetMaxLength());
								if (!growable.Any()) break;

								var weightTotal = growable.Sum(x => x.GetWeight());
								var grown = 0.0;
								foreach (var slotItem in growable)
								{
									var delta = Math.Min(Math.Max(0, slotItem.GetMaxLength() - slotItem.GetOffset()), Math.Max(1, Math.Round(slotItem.GetWeight() / weightTotal * remaining)));
									slotItem.SetOffset(slotItem.GetOffset() + delta);
									grown += delta;
									lastAdjusted = slotItem;
								}

								if (grown == 0) break;
								remaining -= grown;
							}
						}

						// A negative remainder means the slots overshot the available length. The
						// excess comes off the last slot adjusted, but never below zero, even if
						// that slot falls under its minimum.
						if (remaining < 0 && lastAdjusted is not null)
							lastAdjusted.SetOffset(Math.Max(0, lastAdjusted.GetOffset() + remaining));
					}
				}
				else
				{
					// Not enough room for the minimum lengths, so split evenly and give the rest to the last
					var remaining = autosizeAvailableSize;
					// This divides by the number of docked elements, not by the number of slot
					// items. The last item takes whatever remains, so the lengths add up to
					// exactly the available length.
					var evenLength = Math.Floor(remaining / children.Length);
					for (var index = 0; index < slotItems.Count; index++)
					{
						if (index >= slotItems.Count - 1)
						{
							slotItems[index].SetOffset(remaining);
							remaining = 0;
						}
						else
						{
							slotItems[index].SetOffset(evenLength);
							remaining = Math.Max(0, remaining - evenLength);
						}
					}
				}
			}

			// Set length values from resulting fair-share calculation
			foreach (var slotItem in slotItems)
				SetSlotLength(slotItem.GetElement(), slotItem.GetOffset());
		}

		if (isArrange)
		{
			var offset = 0.0;
			for (var index = 0; index < this.workspaceSplitters.Count; index++)
			{
				var splitter = this.workspaceSplitters[index];
				// Splitter count follows all SlotElements while children holds only the docked
				// ones. Surplus splitters are hidden from hit testing, and ArrangeOverride
				// arranges them at an empty rect.
				if (index >= children.Length - 1)
				{
					splitter.IsHitTestVisible = false;
					continue;
				}

				// A splitter sits right after its preceding slot. The offset also moves past each
				// earlier splitter, matching the child positions in ArrangeOverride.
				offset += GetSlotLength(children[index]);
				splitter.SetPosition(offset);
				splitter.ElementBefore = children[index];
				splitter.ElementAfter = children[index + 1];
				splitter.IsHitTestVisible = true;
				offset += splitterSize;
			}
		}
	}

	/// <summary>
	/// When implemented in a derived class, returns class-specific arrangement by the parent of the derived class. This method is protected.
	/// </summary>
	/// <param name="finalSize">The computed element final size used during layout.</param>
	/// <returns>The actual ending size of the element</returns>
	protected override Size ArrangeOverride(Size finalSize)
	{
		// Extents are floored so the slot arithmetic stays in whole pixels.
		var availableSize = Math.Floor(this.GetSizeExtent(finalSize));
		var ascent = Math.Floor(this.GetSizeAscent(finalSize));
		this.MeasureChildren(availableSize, true);

		// Arrange child elements
		var offset = 0.0;
		var splitterSize = this.GetSplitterSize();
		var children = this.SlotElements.ToArray();

		// SlotElements is walked in order, so slot positions follow collection order and not the
		// order of Children.
		for (var index = 0; index < this.SlotElements.Count; index++)
		{
			var child = children[index];
			if (!IsValidChildContentElement(child))
			{
				// A panel left without content (one that keeps only breadcrumbs) takes no room
				child?.Arrange(default);
				continue;
			}

			var length = GetSlotLength(child);
			Rect rect;
			var orientation = Orientation;

			if (orientation == Orientation.Horizontal)
				rect = new Rect(offset, 0, length, ascent);
			else
				rect = new Rect(0, offset, ascent, length);

			// Every docked child is followed by a splitter's length, even the last one, whose
			// trailing offset is then unused.
			offset += length + splitterSize;

			child.Arrange(rect);
		}

		foreach (var splitter in this.workspaceSplitters)
		{
			if (!splitter.IsHitTestVisible)
			{
				splitter.Arrange(default);
				continue;
			}

			Rect rect;
			var orientation = Orientation;

			if (orientation == Orientation.Horizontal)
				rect = new Rect(splitter.GetPosition(), 0, splitterSize, ascent);
			else
				rect = new Rect(0, splitter.GetPosition(), ascent, splitterSize);

			splitter.Arrange(rect);
		}

		return finalSize;
	}

	/// <summary>
	/// Gets the size that this element computes during the layout process.
	/// </summary>
	/// <param name="availableSize">The available size that the parent element can give to the child.</param>
	/// <returns>The size that this element computes.</returns>
	protected override Size MeasureOverride(Size availableSize)
	{
		var splitterSize = this.GetSplitterSize();
		var extent = splitterSize * this.GetSplitterCount();
		var desiredSize = this.CreateSize(extent, 0);

		var availableExtent = Math.Floor(this.GetSizeExtent(availableSize));
		var availableAscent = Math.Floor(this.GetSizeAscent(availableSize));

		// Autosized containers are measured with the full size before the slot lengths are
		// computed.
		this.MeasureAutosize(availableSize);
		this.MeasureChildren(availableExtent, false);

		foreach (var child in this.SlotElements)
		{
			if (child is null) continue;

			var length = GetSlotLength(child);
			// Every non-null element is measured with its slot length, but only docked ones add to
			// the desired size.
			child.Measure(this.CreateSize(length, availableAscent));

			if (!IsValidChildContentElement(child)) continue;

			desiredSize = this.CreateSize(
				this.GetSizeExtent(desiredSize) + this.GetSizeExtent(child.DesiredSize),
				Math.Max(this.GetSizeAscent(desiredSize), this.GetSizeAscent(child.DesiredSize)));
		}

		foreach (var splitter in this.workspaceSplitters)
			splitter.Measure(this.CreateSize(splitterSize, availableAscent));

		return desiredSize;
	}

	/// <summary>
	/// Holds slot length information during layout.
	/// </summary>
	private class SlotItem
	{
		private double naturalLength;
		private double weight;
		private readonly Control element;
		private double offset;
		private double maxLength;
		private double minLength;

		/// <summary>
		/// Initializes a new instance of the <see cref="SlotItem"/> class.
		/// </summary>
		/// <param name="element">The element.</param>
		public SlotItem(Control element)
		{
			this.element = element ?? throw new ArgumentNullException(nameof(element));
		}

		/// <summary>
		/// Gets the natural length.
		/// </summary>
		public double GetNaturalLength() => this.naturalLength;

		/// <summary>
		/// Sets the natural length.
		/// </summary>
		public void SetNaturalLength(double value) => this.naturalLength = value;

		/// <summary>
		/// Gets the weight.
		/// </summary>
		public double GetWeight() => this.weight;

		/// <summary>
		/// Sets the weight.
		/// </summary>
		public void SetWeight(double value) => this.weight = value;

		/// <summary>
		/// Gets the element.
		/// </summary>
		public Control GetElement() => this.element;

		/// <summary>
		/// Gets the current length.
		/// </summary>
		public double GetOffset() => this.offset;

		/// <summary>
		/// Sets the current length.
		/// </summary>
		public void SetOffset(double value) => this.offset = value;

		/// <summary>
		/// Gets the maximum length.
		/// </summary>
		public double GetMaxLength() => this.maxLength;

		/// <summary>
		/// Sets the maximum length.
		/// </summary>
		public void SetMaxLength(double value) => this.maxLength = value;

		/// <summary>
		/// Gets the minimum length.
		/// </summary>
		public double GetMinLength() => this.minLength;

		/// <summary>
		/// Sets the minimum length.
		/// </summary>
		public void SetMinLength(double value) => this.minLength = value;
	}

	/// <summary>
	/// Gets or sets the <see cref="Orientation"/>.
	/// </summary>
	public Orientation Orientation
	{
		get => this.GetValue(OrientationProperty);
		set => this.SetValue(OrientationProperty, value);
	}

	/// <summary>
	/// Gets the slot <see cref="Control"/> collection.
	/// </summary>
	public DeferrableObservableCollection<Control> SlotElements => this.slotElements;

	/// <summary>
	/// Gets the value of the <see cref="SlotLengthProperty"/> attached property for a control.
	/// </summary>
	/// <param name="obj">The control.</param>
	/// <returns>The property value.</returns>
	public static double GetSlotLength(AvaloniaObject obj) =>
		obj.GetValue(SlotLengthProperty);

	/// <summary>
	/// Sets the value of the <see cref="SlotLengthProperty"/> attached property for a control.
	/// </summary>
	/// <param name="obj">The control.</param>
	/// <param name="value">The property value to set.</param>
	public static void SetSlotLength(AvaloniaObject obj, double value)
	{
		obj.SetValue(SlotLengthProperty, value);
	}
}
