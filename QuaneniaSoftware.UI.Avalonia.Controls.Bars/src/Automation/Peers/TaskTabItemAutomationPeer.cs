namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation.Peers;
using System.Collections.Generic;

/// <summary>
/// An automation peer for a <see cref="TaskTabItem"/>.
/// </summary>
public class TaskTabItemAutomationPeer : ListItemAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TaskTabItemAutomationPeer"/> class.
	/// </summary>
	public TaskTabItemAutomationPeer(TaskTabItem owner)
		: base(owner)
	{
	}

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
		=> null;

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
	/// By default, the value of JSON key 'taskTabItemAutomationPeerControlType'.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "task tab";

	/// <summary>
	/// Gets the name of the element associated with this <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The name.
	/// </returns>
	protected override string GetNameCore()
		=> this.ResolveName(base.GetNameCore);
}
