using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="SegmentedBarItem" /> types to UI automation.
/// </summary>
public class SegmentedBarItemAutomationPeer : ContentControlAutomationPeer, ISelectionItemProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SegmentedBarItemAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="Control" />.</param>
	public SegmentedBarItemAutomationPeer(SegmentedBarItem owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets a value indicating whether the element that is associated with this automation peer is selected.
	/// </summary>
	public bool IsSelected
		=> Owner.GetValue(SegmentedBarItem.IsSelectedProperty);

	/// <inheritdoc />
	ISelectionProvider? ISelectionItemProvider.SelectionContainer
	{
		get
		{
			// The selection container is the peer of the direct parent control, so an item placed
			// deeper in the tree reports no container.
			return Owner.Parent is Control ownerParent ? GetOrCreate(ownerParent)?.GetProvider<ISelectionProvider>() : null;
		}
	}

	/// <inheritdoc />
	void ISelectionItemProvider.AddToSelection()
	{
		// An item can only be added by already being selected, so a request for an unselected item
		// fails instead of selecting it.
		if (!IsSelected)
			throw new InvalidOperationException();
	}

	/// <inheritdoc />
	void ISelectionItemProvider.RemoveFromSelection()
	{
		// Selection cannot be cleared through this peer, so removing a selected item throws and an
		// unselected one is a no-op.
		if (IsSelected)
			throw new InvalidOperationException();
	}

	/// <inheritdoc />
	void ISelectionItemProvider.Select()
	{
		// Throws before touching the parent when the item is disabled.
		EnsureEnabled();

		var selector = Owner.Parent as SelectingItemsControl;
		if (selector is not null)
		{
			var index = selector.IndexFromContainer(Owner);
			// An index of -1 means the parent does not own this item as a container, so selection
			// is left unchanged.
			if (index != -1)
				selector.SelectedIndex = index;
		}
	}

	/// <inheritdoc />
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.ListItem;

	/// <inheritdoc />
	protected override string GetClassNameCore()
		=> Owner.GetType().Name;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore()
		=> "segmented bar item";

	/// <inheritdoc />
	protected override bool IsContentElementCore()
		=> true;

	/// <inheritdoc />
	protected override bool IsControlElementCore()
		=> true;
}
