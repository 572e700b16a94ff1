namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using System.Collections.Generic;
using System.Linq;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Input;

/// <summary>
/// An automation peer for a <see cref="RibbonQuickAccessToolBar"/>.
/// </summary>
public class RibbonQuickAccessToolBarAutomationPeer : ItemsControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonQuickAccessToolBarAutomationPeer"/> class.
	/// </summary>
	public RibbonQuickAccessToolBarAutomationPeer(RibbonQuickAccessToolBar owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the <see cref="AutomationControlType"/> for the element associated with this <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The <see cref="AutomationControlType"/>.
	/// </returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.ToolBar;

	/// <summary>
	/// Gets the collection of child elements of the <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// A list of child elements.
	/// </returns>
	protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
	{
		// The children are copied to a list so entries can be removed without changing the base
		// collection.
		var children = base.GetChildrenCore()?.ToList();

		if (children != null && this.Owner is RibbonQuickAccessToolBar quickAccessToolBar)
		{
			// The loop runs backwards so a removal does not shift the children that are still to
			// be visited.
			for (var index = children.Count - 1; index >= 0; index--)
			{
				var child = children[index];
				if (child is RibbonQuickAccessToolBarCustomizeButtonAutomationPeer)
				{
					// The customize button is hidden when its inline button is disabled or the
					// customize button is turned off; a null inline button alone does not remove
					// it.
					if (quickAccessToolBar.InlineCustomizeButton?.IsEnabled == false || !quickAccessToolBar.IsCustomizeButtonVisible)
						children.Remove(child);
				}

				if (child is RibbonQuickAccessToolBarOverflowButtonAutomationPeer)
				{
					// The overflow button is hidden only when its inline button exists and is
					// disabled; a null inline button keeps the child.
					if (quickAccessToolBar.InlineOverflowButton?.IsEnabled == false)
						children.Remove(child);
				}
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
	/// By default, the value of JSON key 'ribbonQuickAccessToolBarAutomationPeerControlType'.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "ribbon quick-access toolbar";
}
