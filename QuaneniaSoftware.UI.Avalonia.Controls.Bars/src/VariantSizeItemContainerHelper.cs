namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using QuaneniaSoftware.Logging;
using global::Avalonia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

/// <summary>
/// Provides helper functionality when working with an <see cref="IVariantSizeItemContainer"/>.
/// </summary>
internal class VariantSizeItemContainerHelper {
	
	/// <summary>
	/// The logger to use.
	/// </summary>
	private static readonly Logger logger = LoggerFactory.DefaultInstance.CreateLogger<VariantSizeItemContainerHelper>();

	/// <summary>
	/// The available size of the <see cref="IVariantSizeItemContainer"/> during the first tab measure pass.
	/// </summary>
	private Double? availableSizeExtentForFirstTabMeasurePass;

	/// <summary>
	/// A value indicating whether this is the first tab measure pass.
	/// </summary>
	private Boolean isFirstTabMeasurePass = true;

	/// <summary>
	/// A cached read-only value indicating the result of <see cref="CreateVariantsInternal"/>, or <c>null</c>
	/// if not created.
	/// </summary>
	private ReadOnlyCollection<SizeVariantInternal>? variantsInternalResult;

	/// <summary>
	/// The currently-loaded variant index or -1 to indicate that no variant is active.
	/// </summary>
	private Int32 variantIndex = -1;

	/// <summary>
	/// Initializes a new instance of the <see cref="VariantSizeItemContainerHelper"/> class.
	/// </summary>
	/// <param name="container">The <see cref="IVariantSizeItemContainer"/> this instance will assist.</param>
	/// <exception cref="ArgumentNullException"><paramref name="container"/> is <c>null</c>.</exception>
	public VariantSizeItemContainerHelper(IVariantSizeItemContainer container) {
		this.Container = container ?? throw new ArgumentNullException(nameof(container));
	}

	/// <summary>
	/// Applies the resolved sizes to the items in the container.
	/// </summary>
	internal virtual void ApplyResolvedItemSizes() {
		using var _ = logger?.BeginScope();

		// Items are copied to an array so the loop and the overflow pass see one fixed snapshot,
		// indexed the same way as TargetItemIndex in the variant list.
		var items = this.Container.Items.ToArray();
		if (items.Length == 0) {
			return;
		}

		// Every variant with an index up to the current one stays in force, and the list is sorted
		// descending so FirstOrDefault picks the newest step for each item. With VariantIndex -1
		// no variant applies and every item reverts to its maximum.
		var effectiveVariantsInternal = (this.VariantIndex != -1)
			? this.VariantsInternal
				.Where(x => x.VariantIndex <= this.VariantIndex)
				.OrderByDescending(x => x.VariantIndex)
				.ToList()
			: null;

		// Items without a matching variant default to their maximum variant size and step index
		for (var index = items.Length - 1; index >= 0; index--) {
			// Several variants can target the same item, such as a built-in step, a user step and
			// a collapsed fallback. Only the one with the highest variant index counts.
			var variantMatch = effectiveVariantsInternal?.FirstOrDefault(x => x.TargetItemIndex == index);
			var item = items[index];
			if (variantMatch != null) {
				item.VariantSize = variantMatch.Size;
				item.VariantStepIndex = variantMatch.StepIndex;
			} else {
				item.VariantSize = GetMaxVariantSize(this.Container, item);
				// The last step index of the maximum size is the item's fullest state. Max(1, ...)
				// keeps the index at 0 or above when an item reports zero steps.
				item.VariantStepIndex = Math.Max(1, item.GetVariantStepCount(item.VariantSize)) - 1;
			}
		}

		// Overflow flags depend on which items ended up Collapsed, so they must be worked out
		// after every size has been assigned.
		this.ProcessOverflowStateOnMeasure(items);
	}

	/// <summary>
	/// Applies a basic measure on the container using the maximum possible size for each item and returns the
	/// desired size given the specified available size.
	/// </summary>
	/// <param name="availableSize">The available size that can be given to the container. Potentially infinity.</param>
	/// <returns>
	/// A <see cref="Size"/> value indicating the desired size of the container taking the <paramref name="availableSize"/>
	/// into account; or <paramref name="availableSize"/> if the size is infinite.
	/// </returns>
	internal Size BasicMeasure(Size availableSize) {
		// Items are laid end to end along the extent axis, so extents add up while the ascent
		// takes the tallest item. For example, three items of extent 40, 60 and 30 with ascents
		// 20, 50 and 20 give an extent of 130 and an ascent of 50.
		Double measureOffset = 0, measureAscent = 0;
		foreach (var item in this.Container.Items) {
			var itemSize = item.MeasureDesiredSize(this.Container, availableSize);
			measureOffset += this.Container.GetSizeExtent(itemSize);
			measureAscent = Math.Max(measureAscent, this.Container.GetSizeAscent(itemSize));
		}

		return this.Container.CreateSize(measureOffset, measureAscent);
	}

	/// <summary>
	/// Gets a value indicating whether the variant can be moved to the next larger item group.
	/// </summary>
	internal Boolean CanMoveToNextLargerVariantItem
		=> (this.VariantsInternal.Any() && this.VariantIndex != -1);

	/// <summary>
	/// Gets a value indicating whether the variant can be moved to the next smaller item group.
	/// </summary>
	internal Boolean CanMoveToNextSmallerVariantItem {
		get {
			if (!this.VariantsInternal.Any()) {
				return false;
			}

			var current = this.VariantIndex;
			if (current == -1) {
				return true;
			}

			// Only -1 is a valid negative value, and the VariantIndex setter rejects every other
			// negative, so this guard never fires for values set through it.
			if (current < 0) {
				return false;
			}

			// Each step down raises the index by one until it reaches the largest variant index in
			// the list.
			return current < this.MaxVariantIndex;
		}
	}

	/// <summary>
	/// Gets or sets the <see cref="IVariantSizeItemContainer"/> this instance will assist.
	/// </summary>
	internal virtual IVariantSizeItemContainer Container { get; private set; }

	/// <summary>
	/// Creates the list of internal sizing variants based on both the built-in stepping and the
	/// <see cref="IVariantSizeItemContainer.Variants"/> property.
	/// </summary>
	internal virtual ReadOnlyCollection<SizeVariantInternal> CreateVariantsInternal() {
		var result = new List<SizeVariantInternal>();

		var containerItems = this.Container.Items.ToList();

		var variantIndex = 0;

		// The maximum size per item is cached for the fallback pass below, which compares each
		// fallback size against it.
		var itemMaximumVariantSizeCache = new Dictionary<Int32, VariantSize>();
		var cachedTargetItemKeysForSubContainersWithVisibleHeads = new Dictionary<Int32, HashSet<String>>();
		// Keys of the plain items seen since the last sub-container, walking right to left. When a
		// sub-container is reached, this set is the group of items to its right that its head
		// owns.
		var cachedTargetItemKeysForItemsUntilNextSubContainerWithVisibleHead = new HashSet<String>();

		// Generate the built-in sizing variants in their default order
		for (var itemIndex = containerItems.Count - 1; itemIndex >= 0; itemIndex--) {
			var item = containerItems[itemIndex];

			// The step counting process overrides number of steps to assume 1 step for items that do not
			//   support the given maximum size.  In other words, an item that natively supports 3 steps for
			//   large, medium, and small sizes will be forced to 1 step at the small size if large and medium
			//   sizes are specified as unsupported in the container.
			var maximumVariantSize = GetMaxVariantSize(this.Container, item);
			// Max(1, ...) treats an item that reports no steps as having a single step. That
			// single step is its full-size state, so no built-in variant is produced for it.
			var steps = Math.Max(1, item.GetVariantStepCount(maximumVariantSize));
			itemMaximumVariantSizeCache[itemIndex] = maximumVariantSize;

			// Go by child step index first
			for (var stepIndex = steps - 2; stepIndex >= 0; stepIndex--) {
				result.Add(new SizeVariantInternal(variantIndex++, maximumVariantSize, stepIndex, itemIndex, item.Key));
			}
			
			if (item is ISubContainerVariantSizeItem subContainerItem) {
				// If the parent sub-container offers a head, all items until the next head need to be marked
				// so that they can disappear when the head size is collapsed.
				if (item.IsVariantSizeSupported(this.Container, VariantSize.Collapsed)) {
					// The set object is stored as it stands and then replaced, not cleared,
					// because ProcessBreadcrumbHints later removes keys from this same instance.
					cachedTargetItemKeysForSubContainersWithVisibleHeads[itemIndex] = cachedTargetItemKeysForItemsUntilNextSubContainerWithVisibleHead;
				}
				cachedTargetItemKeysForItemsUntilNextSubContainerWithVisibleHead = new HashSet<String>();
			} else if (maximumVariantSize > VariantSize.Collapsed && item.Key != null) {
				cachedTargetItemKeysForItemsUntilNextSubContainerWithVisibleHead.Add(item.Key);
			}
		}

		// This count marks where the built-in variants end. A larger count later means user
		// variants were added, and that choice drives which fallback sizes get generated.
		var initialCount = result.Count;

		// Now generate the sizing variants as explicitly defined by the user
		var variants = this.Container.Variants?.ToArray();
		if (variants != null) {
			foreach (var variant in variants) {
				if (variant is ISizeVariant explicitSizeVariant &&
					explicitSizeVariant.TargetKey != null
				) {
					// A variant whose key matches no item is skipped without any warning. When
					// several items share a key, only the first one is targeted.
					var targetItemIndex = containerItems.FindIndex(x => x.Key == explicitSizeVariant.TargetKey);
					if (targetItemIndex < 0) {
						continue;
					}

					var targetItem = containerItems[targetItemIndex];
					var stepCount = Math.Max(1, targetItem.GetVariantStepCount(explicitSizeVariant.Size));
					for (var index = stepCount - 1; index >= 0; index--) {
						result.Add(new SizeVariantInternal(variantIndex++, explicitSizeVariant.Size, index, targetItemIndex, explicitSizeVariant.TargetKey));
					}

				} else if (variant is IVariantSet variantSet) {
					Int32? firstNonZeroStepVariantIndex = null;
					List<ISizeVariant>? hiddenButVisibleChildren = null;
					foreach (var child in variantSet.SizeVariants) {
						if (child != null) {
							var targetItemIndex = containerItems.FindIndex(x => x.Key == child.TargetKey);
							if (targetItemIndex >= 0) {
								var targetItem = containerItems[targetItemIndex];
								var stepCount = Math.Max(1, targetItem.GetVariantStepCount(child.Size));
								var preferredStepIndex = Math.Max(0, stepCount - 1);
								if (stepCount > 1) {
									hiddenButVisibleChildren ??= new List<ISizeVariant>();
									hiddenButVisibleChildren.Add(child);
								}

								// Every child of one set shares a single variant index, taken from
								// the counter only once. The whole set therefore applies, or
								// reverts, in a single step.
								firstNonZeroStepVariantIndex ??= variantIndex++;

								// Hidden items share common variant index as the preceding or following visible items
								//   for naturally breadcrumb stepping paths
								result.Add(new SizeVariantInternal(firstNonZeroStepVariantIndex.Value, child.Size, preferredStepIndex, targetItemIndex, child.TargetKey));

							}
						} else {
							// Within this branch child is null, so no type name is available and
							// the warning names it as null.
							logger?.LogWarning("{0} defines unsupported child {1} and will be ignored.", variantSet.GetType().Name, "null");
						}
					}

					if (hiddenButVisibleChildren != null) {
						foreach (var child in hiddenButVisibleChildren) {
							var targetItemIndex = containerItems.FindIndex(x => x.Key == child.TargetKey);
							var targetItem = containerItems[targetItemIndex];
							// Second step of the series will overlap with the first step of the first full-sized variant
							var preferredStepIndex = Math.Max(1, targetItem.GetVariantStepCount(child.Size)) - 2;	
							for (var index = preferredStepIndex; index >= 0; index--) {
								result.Add(new SizeVariantInternal(variantIndex++, child.Size, index, targetItemIndex, child.TargetKey));
							}
						}
					}
					
				}
			}
		}

		VariantSize[] variantSizes;
		bool generateBreadcrumbVariant;
		// If the count was modified by one or more built-in variants were added, then there is no need to generate any
		//   additional fallback states.
		if (result.Count > initialCount) {
			variantSizes = [VariantSize.Collapsed];
			generateBreadcrumbVariant = true;
		} else {
			variantSizes = [VariantSize.Medium, VariantSize.Small, VariantSize.Collapsed];
			generateBreadcrumbVariant = false;
		}
		
		// Generate size-constrained variants that are not already defined
		foreach (var sizeConstrainedVariantSize in variantSizes) {
			// Generate all variants for each item by descending item index.  For built-in variant generation above,
			//   the breadcrumb needs to operate from left to right, so it makes the most sense to start from the right-most
			//   item and move towards the left also meaning to add all of an item's variants as a group before moving to the next item.
			for (var itemIndex = containerItems.Count - 1; itemIndex >= 0;) {
				// Expandable sub-container items are skipped, all other items get the standard maximum size and step checks
				if (!(containerItems[itemIndex] is ISubContainerVariantSizeItem subContainerItem &&
					subContainerItem.IsSubContainer)) {
					var variantSize = sizeConstrainedVariantSize;
					if (
						containerItems[itemIndex].IsVariantSizeSupported(this.Container, variantSize) &&
						variantSize < itemMaximumVariantSizeCache[itemIndex] &&	// Only consider explicit sizing if the item's preferred size is larger than its actual
						// When evaluating fallback "collapsed" or "medium" sizes, only do so if the item isn't mentioned in the
						//   breadcrumb steps to avoid unnecessary "collapsed" steps above an item in the breadcrumb path
						(!generateBreadcrumbVariant || !result.Any(x => x.TargetItemIndex == itemIndex && x.Size == variantSize))
					) {
						var stepCount = Math.Max(1, containerItems[itemIndex].GetVariantStepCount(variantSize));
						for (var stepIndex = stepCount - 1; stepIndex >= 0; stepIndex--) {
							result.Add(new SizeVariantInternal(variantIndex++, variantSize, stepIndex, itemIndex, containerItems[itemIndex].Key));
						}
					}
				}
				itemIndex--;	// Traverse the items in reverse order in this loop
			}
		}

		// This has to run last, once all Collapsed variants exist, so the head-hiding entries come
		// after the final collapse of each group.
		ProcessBreadcrumbHints(result, containerItems, cachedTargetItemKeysForSubContainersWithVisibleHeads);

		return result.AsReadOnly();
	}

	/// <summary>
	/// Gets the maximum variant size for the specified <see cref="IVariantSizeItem"/>.
	/// </summary>
	/// <param name="container">The container to which the item belongs.</param>
	/// <param name="item">The item measure.</param>
	internal static VariantSize GetMaxVariantSize(IVariantSizeItemContainer container, IVariantSizeItem item) {
		// Sizes are tried from largest to smallest. A null item, or one that supports none of
		// them, falls back to Collapsed.
		if (item?.IsVariantSizeSupported(container, VariantSize.Large) ?? false) {
			return VariantSize.Large;
		} else if (item?.IsVariantSizeSupported(container, VariantSize.Medium) ?? false) {
			return VariantSize.Medium;
		} else if (item?.IsVariantSizeSupported(container, VariantSize.Small) ?? false) {
			return VariantSize.Small;
		}

		return VariantSize.Collapsed;
	}

	/// <summary>
	/// Hides a sub-container's head once every item it owns has collapsed. The new entry reuses the
	/// variant index of that last collapse, so the head disappears in the same step.
	/// </summary>
	private static void ProcessBreadcrumbHints(IList<SizeVariantInternal> result, IList<IVariantSizeItem> containerItems, Dictionary<int, HashSet<string>> cachedTargetItemKeysForSubContainersWithVisibleHeads) {
		if (cachedTargetItemKeysForSubContainersWithVisibleHeads.Any()) {
			for (var index = 0; index < result.Count; index++) {
				var variant = result[index];
				if (variant.Size == VariantSize.Collapsed) {
					foreach (var kvp in cachedTargetItemKeysForSubContainersWithVisibleHeads) {
						var targetItemKeys = kvp.Value;
						if (variant.TargetKey != null && targetItemKeys.Contains(variant.TargetKey)) {
							// Removing the key changes the cached set, so each head can be
							// inserted only once per call. Because the sets come from a fresh
							// CreateVariantsInternal run, the cache must be rebuilt before this
							// can run again.
							targetItemKeys.Remove(variant.TargetKey);
							// More items before this subcontainer's head has a chance to operate so break out
							if (targetItemKeys.Any()) {
								break;
							}
							var headItemIndex = kvp.Key;
							// All target items have been processed so insert duplicate variant to hide this head after all of the targetted items collapse
							result.Insert(++index, new SizeVariantInternal(variant.VariantIndex, VariantSize.Collapsed, 0, headItemIndex, containerItems[headItemIndex].Key));
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Gets the maximum variant index.
	/// </summary>
	internal virtual Int32 MaxVariantIndex
		=> (this.VariantsInternal.Any())
			? this.VariantsInternal.Max(x => x.VariantIndex)
			: -1;

	/// <summary>
	/// Moves to the next larger item group.
	/// </summary>
	internal Boolean MoveToNextLargerGroupVariant() {
		if (this.CanMoveToNextLargerVariantItem) {
			var existingIndex = this.VariantIndex;
			// Dropping from 0 to -1 is allowed, and it restores every item to its maximum size.
			this.VariantIndex = existingIndex - 1;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Moves to the next smaller item group.
	/// </summary>
	internal Boolean MoveToNextSmallerGroupVariant() {
		if (this.CanMoveToNextSmallerVariantItem) {
			var existingIndex = this.VariantIndex;
			this.VariantIndex = existingIndex + 1;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Occurs when the variant index changes.
	/// </summary>
	private void OnVariantIndexChanged() {
		this.ApplyResolvedItemSizes();
	}

	/// <summary>
	/// Resets the variant index so that no variant is active, applying the resolved item sizes.
	/// </summary>
	private void ResetVariantIndex() {
		if (this.VariantIndex == -1) {
			this.ApplyResolvedItemSizes();
		} else {
			// Setting the property triggers ApplyResolvedItemSizes through OnVariantIndexChanged,
			// so the branch above only has to apply sizes itself when the index already equals -1.
			this.VariantIndex = -1;
		}
	}

	/// <summary>
	/// Processes on the overflowed state on measure.
	/// </summary>
	/// <param name="items">The items.</param>
	private void ProcessOverflowStateOnMeasure(IList<IVariantSizeItem> items) {
		var hasOverflow = false;
		var hasCollapsedChildren = false;

		if (items != null) {
			// The scan runs right to left, so collapsed plain items are credited to the nearest
			// sub-container on their left, which is the one that owns them.
			for (var index = items.Count - 1; index >= 0; index--) {
				var item = items[index];

				if (item is ISubContainerVariantSizeItem subContainerItem) {
					if (hasCollapsedChildren) {
						if (subContainerItem.OverflowsToSelf) {
							subContainerItem.HasOverflowedItems = true;
						} else {
							// A sub-container that does not overflow into itself passes its hidden
							// items up to the container's overflow flag.
							subContainerItem.HasOverflowedItems = false;
							hasOverflow = true;
						}
						hasCollapsedChildren = false;
					} else {
						subContainerItem.HasOverflowedItems = false;
					}
				} else if (item.VariantSize == VariantSize.Collapsed) {
					hasCollapsedChildren = true;
				}
			}
		}

		this.Container.HasOverflowedItems = hasOverflow;
	}

	/// <summary>
	/// Gets a read-only list of <see cref="SizeVariantInternal"/> instances.
	/// </summary>
	internal virtual ReadOnlyCollection<SizeVariantInternal> VariantsInternal
		=> this.variantsInternalResult ?? (this.variantsInternalResult = this.CreateVariantsInternal());

	/// <summary>
	/// Applies the variant sizing to the specified available size, thus updating the size of each of the items.
	/// </summary>
	/// <param name="availableSize">The available size.</param>
	/// <returns>The measured size of the container.</returns>
	public Size ApplyVariantSizing(Size availableSize) {
		// Only a size where both dimensions are zero or less is rejected. A size with one positive
		// dimension gets through.
		if (availableSize.Height <= 0 && availableSize.Width <= 0) {
			throw new ArgumentException("Available size must define a positive non-zero height and width.", nameof(availableSize));
		}

		// See if this is the first pass at measuring the tabs within a tab measure pass
		if (this.isFirstTabMeasurePass) {
			// Don't attempt to resolve different sizes on subsequent passes within a single measure
			//   pass as this could introduce a non-trivial performance hit.
			this.isFirstTabMeasurePass = false;
			// Every measure pass starts again from full size, and later calls until
			// InvalidateCache continue from the current variant.
			this.ResetVariantIndex();
		}

		var result = this.BasicMeasure(availableSize);

		// If the available size is too small, do a series of deterministic compressions that will handle step-down
		//   tab content state changes while compressing
		if (this.Container.GetSizeExtent(result) > this.Container.GetSizeExtent(availableSize)) {
			while (this.Container.GetSizeExtent(result) > this.Container.GetSizeExtent(availableSize)) {
				using (logger?.BeginScope()) {
					if (!this.MoveToNextSmallerGroupVariant()) {
						break;
					}
					// The least overflowing extent is remembered, so a later call does not try to
					// grow again unless the available extent is at least that value.
					this.availableSizeExtentForFirstTabMeasurePass = Math.Min(this.availableSizeExtentForFirstTabMeasurePass ?? double.MaxValue, this.Container.GetSizeExtent(result));
					result = this.BasicMeasure(availableSize);
				}
			}

			return result;
		}

		// Check if there is more room to try larger variants
		if (this.Container.GetSizeExtent(result) < this.Container.GetSizeExtent(availableSize) &&
			(!this.availableSizeExtentForFirstTabMeasurePass.HasValue ||
			this.availableSizeExtentForFirstTabMeasurePass.Value <= this.Container.GetSizeExtent(availableSize))
		) {
			// Larger states are tried from full size down, since a smaller variant is not always narrower
			// (a medium button beside its neighbours is wider than a large one), so stepping up one at a
			// time could stop short. Stepping back until the content is within bounds again records the
			// least extent that overflowed.
			this.VariantIndex = -1;
			this.availableSizeExtentForFirstTabMeasurePass = null;
			result = this.BasicMeasure(availableSize);
			while (this.Container.GetSizeExtent(result) > this.Container.GetSizeExtent(availableSize)) {
				using (logger?.BeginScope()) {
					if (this.MoveToNextSmallerGroupVariant()) {
						this.availableSizeExtentForFirstTabMeasurePass = Math.Min(this.availableSizeExtentForFirstTabMeasurePass ?? double.MaxValue, this.Container.GetSizeExtent(result));
						result = this.BasicMeasure(availableSize);
					}
					else
						break;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Invalidates the cached result of <see cref="VariantsInternal"/>, so that it will be recreated the next time it is needed.
	/// </summary>
	public virtual void InvalidateCache() {
		// Clearing the variant index last, with the variant cache already null, means the re-apply
		// rebuilds the variants from the current items and keys.
		this.isFirstTabMeasurePass = true;
		this.availableSizeExtentForFirstTabMeasurePass = null;
		this.variantsInternalResult = null;
		this.VariantIndex = -1;
	}

	/// <summary>
	/// Gets or sets the currently-loaded variant index or -1 to indicate that no variant is active.
	/// </summary>
	public virtual Int32 VariantIndex {
		get => variantIndex;
		set {
			if (value == this.variantIndex) {
				return;
			}

			// When the value is not -1, checking it against MaxVariantIndex builds the variant
			// cache if it has not been built yet.
			if (value != -1 && (0 > value || value > MaxVariantIndex)) {
				throw new ArgumentOutOfRangeException(nameof(value));
			}

			variantIndex = value;
			// Every accepted change resizes all items at once.
			this.OnVariantIndexChanged();
		}
	}

	/// <summary>
	/// Represents a <see cref="ISizeVariant"/> instance with the addition of state necessary to perform step-based
	/// variant sizing throughout all child items of the <see cref="IVariantSizeItemContainer"/>.
	/// </summary>
	internal class SizeVariantInternal : ISizeVariant {

		/// <summary>
		/// The size category of the item.
		/// </summary>
		private readonly VariantSize variantSize;

		/// <summary>
		/// The variant internal step index within the <see cref="Size"/> category.
		/// </summary>
		private readonly Int32 stepIndex;
		
		/// <summary>
		/// The variant resolved absolute target item index within the <see cref="VariantSizeItemContainerHelper"/> item set.
		/// </summary>
		/// <remarks>
		/// This value cannot be made public as it could change over time as items are added to or removed from the
		/// container, so it is only valid for use from within the parent <see cref="VariantSizeItemContainerHelper"/>
		/// instance.
		/// </remarks>
		private readonly Int32 targetItemIndex;

		/// <summary>
		/// The target item key.
		/// </summary>
		private readonly String? targetItemKey;

		/// <summary>
		/// The state group this variant belongs to.
		/// </summary>
		private readonly Int32 variantIndex;

		/// <summary>
		/// Initializes a new instance of the <see cref="SizeVariantInternal"/> class.
		/// </summary>
		/// <param name="variantIndex">The state group this variant belongs to.</param>
		/// <param name="size">The variant size.</param>
		/// <param name="stepIndex">The variant internal step index within the <see cref="Size"/> category.</param>
		/// <param name="targetItemIndex">The variant resolved absolute target item index within the <see cref="VariantSizeItemContainerHelper"/> item set.</param>
		/// <param name="targetKey">The target item key for the variant.</param>
		public SizeVariantInternal(Int32 variantIndex, VariantSize size, Int32 stepIndex, Int32 targetItemIndex, String? targetKey = null) {
			this.variantSize = size;
			this.stepIndex = stepIndex;
			this.variantIndex = variantIndex;
			this.targetItemIndex = targetItemIndex;
			this.targetItemKey = targetKey;
		}

		/// <summary>
		/// Gets the size category of the item.
		/// </summary>
		public VariantSize Size
			=> this.variantSize;

		/// <summary>
		/// Gets the variant internal step index within the <see cref="Size"/> category.
		/// </summary>
		public Int32 StepIndex
			=> this.stepIndex;

		/// <summary>
		/// The variant resolved absolute target item index within the <see cref="VariantSizeItemContainerHelper"/> item set.
		/// </summary>
		/// <remarks>
		/// This value cannot be made public as it could change over time as items are added to or removed from the
		/// container, so it is only valid for use from within the parent <see cref="VariantSizeItemContainerHelper"/>
		/// instance.
		/// </remarks>
		public Int32 TargetItemIndex => this.targetItemIndex;

		/// <summary>
		/// Gets the key identifying the size state target item.
		/// </summary>
		public String? TargetKey => this.targetItemKey;

		/// <summary>
		/// Gets an <see cref="Int32"/> identifying the item group this variant belongs to.
		/// </summary>
		public Int32 VariantIndex
			=> variantIndex;

	}
}
