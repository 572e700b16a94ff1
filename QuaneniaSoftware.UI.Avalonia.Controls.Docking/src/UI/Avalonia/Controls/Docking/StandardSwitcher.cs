using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a switcher that shows the windows of a dock site over it, while Ctrl is held, and activates the selected
/// one when Ctrl is released.
/// </summary>
[TemplatePart("PART_InnerPanel", typeof(Panel))]
public class StandardSwitcher : SwitcherBase {

	private DragAdorner? adorner;

	/// <summary>
	/// Initializes a new instance of the <see cref="StandardSwitcher"/> class.
	/// </summary>
	public StandardSwitcher() : base(true) {
		this.HorizontalAlignment = HorizontalAlignment.Center;
		this.VerticalAlignment = VerticalAlignment.Center;
	}

	/// <summary>
	/// Gets the panel that holds the items of the windows.
	/// </summary>
	internal Panel? InnerPanel { get; private set; }

	/// <summary>
	/// Selects the window of an item that the pointer pressed.
	/// </summary>
	/// <param name="item">The item.</param>
	internal void OnSwitcherItemPointerPressed(StandardSwitcherItem item) {
		if (item.HostWindow is { } window)
			this.SelectedWindow = window;
	}

	/// <summary>
	/// Fills the inner panel with an item for each window.
	/// </summary>
	private void UpdateItems() {
		var panel = this.InnerPanel;
		if (panel is null)
			return;

		panel.Children.Clear();
		foreach (var window in this.Windows)
			panel.Children.Add(new StandardSwitcherItem { DataContext = window, Content = window.Title, IsSelected = window == this.SelectedWindow });
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);
		this.InnerPanel = e.NameScope.Find<Panel>("PART_InnerPanel");
		this.UpdateItems();
	}

	/// <inheritdoc/>
	protected override void OnClosed() {
		if (this.adorner is not null) {
			this.adorner.Close();
			this.adorner.Child = null;
			this.adorner = null;
		}
		this.InnerPanel?.Children.Clear();
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new StandardSwitcherAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnOpened() {
		if (this.DockSite is not { } dockSite)
			return;

		// The switcher shows in the middle of the dock site, over it
		this.adorner = new DragAdorner(dockSite, this, true, true, false);
		this.adorner.Activate();
		this.UpdateItems();
	}

	/// <inheritdoc/>
	protected override void OnSelectedWindowChanged(DockingWindow oldValue, DockingWindow newValue) {
		base.OnSelectedWindowChanged(oldValue, newValue);
		if (this.InnerPanel is { } panel) {
			foreach (var item in panel.Children.OfType<StandardSwitcherItem>())
				item.IsSelected = item.HostWindow == newValue;
		}
		(ControlAutomationPeer.FromElement(this) as StandardSwitcherAutomationPeer)?.RaiseSelectionChanged();
	}

}
