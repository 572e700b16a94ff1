namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Automation.Provider;
using global::Avalonia.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// An automation peer for a <see cref="RibbonTabHeader"/>.
/// </summary>
public class RibbonTabHeaderAutomationPeer : ControlAutomationPeer, ISelectionItemProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonTabHeaderAutomationPeer"/> class.
	/// </summary>
	public RibbonTabHeaderAutomationPeer(RibbonTabHeader owner)
		: base(owner)
	{
	}

	/// <inheritdoc />
	public bool IsSelected
		=> (this.Owner as RibbonTabHeader)?.IsSelected ?? false;

	/// <inheritdoc />
	ISelectionProvider? ISelectionItemProvider.SelectionContainer
	{
		// The selection container is looked up through the owner's parent control, which is
		// expected to expose ISelectionProvider.
		get
		{
			// If the parent is not a Control, or its peer has no selection pattern, the container
			// is null.
			if (this.Owner.Parent is Control parent)
				return this.GetOrCreate(parent)?.GetProvider<ISelectionProvider>();

			return null;
		}
	}

	/// <summary>
	/// Only one tab can be selected, so adding to the selection is the same as selecting this tab.
	/// </summary>
	void ISelectionItemProvider.AddToSelection()
		=> ((ISelectionItemProvider)this).Select();

	/// <summary>
	/// A selected tab cannot be deselected, because a selection is always required; removing an
	/// unselected tab does nothing.
	/// </summary>
	void ISelectionItemProvider.RemoveFromSelection()
	{
		if (this.IsSelected)
			throw new InvalidOperationException();
	}

	/// <summary>
	/// Select checks that the owner is enabled before setting IsSelected on the header.
	/// </summary>
	void ISelectionItemProvider.Select()
	{
		this.EnsureEnabled();

		if (this.Owner is RibbonTabHeader header)
			header.IsSelected = true;
	}

	/// <summary>
	/// Gets the <see cref="AutomationControlType"/> for the element associated with this <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The <see cref="AutomationControlType"/>.
	/// </returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.TabItem;

	/// <summary>
	/// Gets the automation ID for the element associated with this <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The string containing the automation ID.
	/// </returns>
	protected override string GetAutomationIdCore()
		=> this.ResolveAutomationId(base.GetAutomationIdCore);

	/// <summary>
	/// Gets the collection of child elements of the <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// A list of child elements.
	/// </returns>
	protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
	{
		// The header's own children are copied to a list so the selected tab content can be
		// appended to them.
		var children = base.GetChildrenCore()?.ToList();

		// Only the header whose data context is the selected tab item takes on that item's
		// children, so the tab content appears under the selected tab in the automation tree.
		if (this.Owner is RibbonTabHeader header &&
			header.DataContext is RibbonTabItem selectedTabItem &&
			selectedTabItem.IsSelected &&
			CreatePeerForElement(selectedTabItem) is RibbonTabItemAutomationPeer peer)
		{
			// When the header has no children of its own, the content children become the whole
			// list.
			var selectedTabItemChildren = peer.GetChildren()?.ToList();
			if (selectedTabItemChildren != null)
			{
				if (children == null)
					children = selectedTabItemChildren;
				else
					children.AddRange(selectedTabItemChildren);
			}
		}

		return children;
	}

	/// <summary>
	/// Gets the class name for this <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The class name.
	/// </returns>
	protected override string GetClassNameCore()
		=> this.Owner.GetType().Name;

	/// <summary>
	/// Gets the localized name for the control type that is associated with this automation peer.
	/// </summary>
	/// <returns>
	/// By default, the value of JSON key 'ribbonTabHeaderAutomationPeerControlType'.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "ribbon tab";

	/// <summary>
	/// Gets the name of the element associated with this <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The name.
	/// </returns>
	protected override string GetNameCore()
		=> this.ResolveName(base.GetNameCore);
}
