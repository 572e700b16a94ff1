using System.Collections.Specialized;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents the base class of an items host panel that realizes a container for every item, keeps those that fit and
/// moves the others into the <see cref="IOverflowingItemsControl.OverflowPanel"/> of its items control.
/// </summary>
/// <remarks>
/// A derived panel realizes the containers with <see cref="RealizeAllContainers"/> in its measure pass, places each one
/// with <see cref="MoveChildToThisPanel"/> or <see cref="MoveChildToOverflowPanel"/>, and reports the number overflowed
/// through <see cref="SetOverflowedItemCount"/>.
/// </remarks>
public abstract class OverflowingItemsControlPanelBase : VirtualizingPanel {

	/// <summary>
	/// Identifies the <c>OverflowedItemCount</c> attached property, the number of items an items control shows in its
	/// overflow panel.
	/// </summary>
	public static readonly AttachedProperty<int> OverflowedItemCountProperty = AvaloniaProperty.RegisterAttached<OverflowingItemsControlPanelBase, AvaloniaObject, int>(
		"OverflowedItemCount");

	/// <summary>
	/// The containers by item index; an item without a realized container has <c>null</c>.
	/// </summary>
	private readonly List<Control?> containers = new();

	/// <summary>
	/// The items that are their own containers.
	/// </summary>
	private readonly HashSet<Control> ownContainers = new();

	/// <summary>
	/// Gets whether the items control supports overflow and has an overflow panel.
	/// </summary>
	protected bool IsOverflowSupported => this.ItemsControl is IOverflowingItemsControl { CanOverflow: true, OverflowPanel: not null };

	private Panel? OverflowPanel => (this.ItemsControl as IOverflowingItemsControl)?.OverflowPanel;

	/// <summary>
	/// Gets the number of items that the specified items control shows in its overflow panel.
	/// </summary>
	/// <param name="itemsControl">The items control.</param>
	/// <returns>The number of overflowed items.</returns>
	public static int GetOverflowedItemCount(AvaloniaObject itemsControl) => itemsControl.GetValue(OverflowedItemCountProperty);

	/// <summary>
	/// Sets the number of items that the specified items control shows in its overflow panel.
	/// </summary>
	/// <param name="itemsControl">The items control.</param>
	/// <param name="value">The number of overflowed items.</param>
	public static void SetOverflowedItemCount(AvaloniaObject itemsControl, int value) => itemsControl.SetValue(OverflowedItemCountProperty, value);

	/// <inheritdoc/>
	protected override Control? ContainerFromIndex(int index)
		=> ((index >= 0) && (index < this.containers.Count)) ? this.containers[index] : null;

	/// <inheritdoc/>
	protected override IEnumerable<Control>? GetRealizedContainers() => this.containers.OfType<Control>();

	/// <inheritdoc/>
	protected override int IndexFromContainer(Control container) => this.containers.IndexOf(container);

	/// <summary>
	/// Moves a container into the overflow panel, at the specified index there.
	/// </summary>
	/// <param name="index">The index within the overflow panel.</param>
	/// <param name="child">The container.</param>
	protected void MoveChildToOverflowPanel(int index, Control child) {
		if (this.OverflowPanel is not { } overflowPanel)
			return;

		if (child.GetVisualParent() == this)
			this.RemoveInternalChild(child);
		MoveWithin(overflowPanel.Children, index, child);
	}

	/// <summary>
	/// Moves a container into this panel, at the specified index.
	/// </summary>
	/// <param name="index">The index within this panel.</param>
	/// <param name="child">The container.</param>
	protected void MoveChildToThisPanel(int index, Control child) {
		if ((child.GetVisualParent() is Panel otherPanel) && (otherPanel != this))
			otherPanel.Children.Remove(child);

		if (this.Children.Contains(child))
			MoveWithin(this.Children, index, child);
		else
			this.InsertInternalChild(Math.Clamp(index, 0, this.Children.Count), child);
	}

	private static void MoveWithin(global::Avalonia.Controls.Controls children, int index, Control child) {
		var currentIndex = children.IndexOf(child);
		if (currentIndex < 0)
			children.Insert(Math.Clamp(index, 0, children.Count), child);
		else if (currentIndex != (index = Math.Clamp(index, 0, children.Count - 1)))
			children.Move(currentIndex, index);
	}

	/// <inheritdoc/>
	protected override void OnItemsChanged(IReadOnlyList<object?> items, NotifyCollectionChangedEventArgs e) {
		base.OnItemsChanged(items, e);

		// Until the first realization there are no containers to keep in step; that realization takes every item
		if (this.containers.Count == 0) {
			this.InvalidateMeasure();
			return;
		}

		switch (e.Action) {
			case NotifyCollectionChangedAction.Add:
				this.containers.InsertRange(e.NewStartingIndex, new Control?[e.NewItems!.Count]);
				break;
			case NotifyCollectionChangedAction.Remove:
				this.ReleaseContainers(e.OldStartingIndex, e.OldItems!.Count);
				break;
			case NotifyCollectionChangedAction.Replace:
				this.ReleaseContainers(e.OldStartingIndex, e.OldItems!.Count);
				this.containers.InsertRange(e.NewStartingIndex, new Control?[e.NewItems!.Count]);
				break;
			case NotifyCollectionChangedAction.Move:
				var moved = this.containers.GetRange(e.OldStartingIndex, e.OldItems!.Count);
				this.containers.RemoveRange(e.OldStartingIndex, moved.Count);
				this.containers.InsertRange(e.NewStartingIndex, moved);
				break;
			default:
				this.ReleaseContainers(0, this.containers.Count);
				break;
		}
		this.InvalidateMeasure();
	}

	/// <inheritdoc/>
	protected override void OnItemsControlChanged(ItemsControl? oldValue) {
		base.OnItemsControlChanged(oldValue);

		// The containers of the old items control go; those in this panel are cleared by the detach itself
		foreach (var container in this.containers)
			if ((container?.GetVisualParent() is Panel panel) && (panel != this))
				panel.Children.Remove(container);
		this.containers.Clear();
		this.ownContainers.Clear();
	}

	/// <summary>
	/// Realizes a container for every item that has none, adding it to this panel.
	/// </summary>
	protected void RealizeAllContainers() {
		var items = this.Items;
		if ((this.ItemContainerGenerator is not { } generator) || (this.ItemsControl is null))
			return;

		if (this.containers.Count > items.Count)
			this.ReleaseContainers(items.Count, this.containers.Count - items.Count);
		while (this.containers.Count < items.Count)
			this.containers.Add(null);

		for (var index = 0; index < items.Count; index++) {
			if (this.containers[index] is not null)
				continue;

			var item = items[index];
			Control container;
			if (generator.NeedsContainer(item, index, out var recycleKey))
				container = generator.CreateContainer(item, index, recycleKey);
			else {
				container = (Control)item!;
				this.ownContainers.Add(container);
			}

			this.containers[index] = container;
			generator.PrepareItemContainer(container, item, index);
			this.AddInternalChild(container);
			generator.ItemContainerPrepared(container, item, index);
		}
	}

	private void ReleaseContainers(int index, int count) {
		for (var i = index; i < index + count; i++) {
			if (this.containers[i] is not { } container)
				continue;

			if (container.GetVisualParent() == this)
				this.RemoveInternalChild(container);
			else if (container.GetVisualParent() is Panel panel)
				panel.Children.Remove(container);

			if (!this.ownContainers.Remove(container))
				this.ItemContainerGenerator?.ClearItemContainer(container);
		}
		this.containers.RemoveRange(index, count);
	}

	/// <inheritdoc/>
	protected override Control? ScrollIntoView(int index) {
		this.RealizeAllContainers();
		var container = this.ContainerFromIndex(index);
		container?.BringIntoView();
		return container;
	}

}
