using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Exposes <see cref="StandardSwitcherItem"/> types to UI automation.
/// </summary>
public class StandardSwitcherItemAutomationPeer : global::Avalonia.Automation.Peers.ControlAutomationPeer, global::Avalonia.Automation.Provider.IInvokeProvider, global::Avalonia.Automation.Provider.ISelectionItemProvider {

	/// <summary>
	/// Initializes a new instance of the <see cref="StandardSwitcherItemAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner of the automation peer.</param>
	public StandardSwitcherItemAutomationPeer(StandardSwitcherItem owner) : base(owner) { }

	/// <summary>
	/// Gets a value indicating whether the element is selected.
	/// </summary>
	public bool IsSelected {
		get => this.Owner.GetValue(StandardSwitcherItem.IsSelectedProperty);
	}

	/// <summary>
	/// Gets an <see cref="global::Avalonia.Automation.Provider.ISelectionProvider"/> that acts as the container for the calling object, which is used in multiple-selection environments.
	/// </summary>
	global::Avalonia.Automation.Provider.ISelectionProvider global::Avalonia.Automation.Provider.ISelectionItemProvider.SelectionContainer {
		get {
			// Null when the owner has no Control parent; otherwise the parent's peer supplies the
			// provider.
			if ((this.Owner as global::Avalonia.Controls.Control)?.Parent is global::Avalonia.Controls.Control parent)
				return this.GetOrCreate(parent).GetProvider<global::Avalonia.Automation.Provider.ISelectionProvider>();
			return null;
		}
	}

	/// <summary>
	/// Adds the current element to the selection.
	/// This pattern does not support partial selection or multiple selection unless overridden by a derived class.
	/// </summary>
	void global::Avalonia.Automation.Provider.ISelectionItemProvider.AddToSelection() {
		// Only single selection is supported. Adding an item that is already selected does
		// nothing, and adding an unselected one throws.
		if (!this.IsSelected)
			throw new InvalidOperationException();
	}

	/// <summary>
	/// Removes the current element from the selection.
	/// This pattern does not support partial selection or multiple selection unless overridden by a derived class.
	/// </summary>
	void global::Avalonia.Automation.Provider.ISelectionItemProvider.RemoveFromSelection() {
		// The selected item can't be deselected on its own, so this throws for it; for an
		// unselected item it does nothing.
		if (this.IsSelected)
			throw new InvalidOperationException();
	}

	/// <summary>
	/// Clears any selection and then selects the current element.
	/// </summary>
	void global::Avalonia.Automation.Provider.ISelectionItemProvider.Select() {
		// Rejects the call when the owner is disabled.
		this.EnsureEnabled();
		// Selection goes through the parent's SelectedIndex, so the parent's own selection logic
		// runs. An item the parent doesn't know (index -1) changes nothing.
		if (this.Owner.Parent is global::Avalonia.Controls.Primitives.SelectingItemsControl parent) {
			var index = parent.IndexFromContainer(this.Owner);
			if (index != -1)
				parent.SelectedIndex = index;
		}
	}

	/// <summary>
	/// Gets the control type for the element that is associated with the UI Automation peer.
	/// </summary>
	/// <returns>
	/// The control type.
	/// </returns>
	protected override global::Avalonia.Automation.Peers.AutomationControlType GetAutomationControlTypeCore() {
		return global::Avalonia.Automation.Peers.AutomationControlType.ListItem;
	}

	/// <summary>
	/// Gets the child automation peers, of which this peer reports none.
	/// </summary>
	protected override IReadOnlyList<global::Avalonia.Automation.Peers.AutomationPeer>? GetChildrenCore() {
		// Content inside the item is not exposed as separate automation elements.
		return null;
	}

	/// <summary>
	/// Gets the class name for this <see cref="global::Avalonia.Automation.Peers.AutomationPeer"/>.
	/// </summary>
	/// <returns>The class name.</returns>
	protected override string GetClassNameCore() {
		return this.Owner.GetType().Name;
	}

	/// <summary>
	/// Gets the help text for the control item.
	/// </summary>
	/// <returns>The text.</returns>
	protected override string GetHelpTextCore() {
		// The file name is given only when it differs from the title, so the same text isn't read
		// twice.
		return this.Owner is StandardSwitcherItem item && item.HostWindow is DocumentWindow documentWindow && !string.IsNullOrEmpty(documentWindow.FileName) && documentWindow.Title != documentWindow.FileName ? documentWindow.FileName : base.GetHelpTextCore();
	}

	/// <summary>
	/// Gets the control type for the element that is associated with the UI Automation peer.
	/// </summary>
	/// <returns>The control type.</returns>
	protected override string GetLocalizedControlTypeCore() {
		return "standard switcher item";
	}

	/// <summary>
	/// Gets the text label of the element that is associated with the UI Automation peer.
	/// </summary>
	/// <returns>The text label.</returns>
	protected override string? GetNameCore() {
		// Uses the host window title, falling back to the base name when there is no host or the
		// title is null.
		return (this.Owner is StandardSwitcherItem item ? (item.HostWindow == null ? null : item.HostWindow.Title) : null) ?? base.GetNameCore();
	}

	/// <summary>
	/// Invokes the control.
	/// </summary>
	public void Invoke() {
		// Does nothing when the host is not a DockingWindow.
		if (this.Owner is StandardSwitcherItem item && item.HostWindow is DockingWindow dockingWindow)
			dockingWindow.Activate(true);
	}
}
