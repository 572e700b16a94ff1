using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a tool window, which docks at the sides of a dock host, auto-hides, floats and can become a document.
/// </summary>
public class ToolWindow : DockingWindow {

	/// <summary>Identifies the <see cref="CanBecomeDocument"/> property.</summary>
	public static readonly StyledProperty<bool> CanBecomeDocumentProperty = AvaloniaProperty.Register<ToolWindow, bool>(nameof(CanBecomeDocument), true);

	/// <summary>Identifies the <see cref="DefaultDockSide"/> property.</summary>
	public static readonly StyledProperty<Dock> DefaultDockSideProperty = AvaloniaProperty.Register<ToolWindow, Dock>(nameof(DefaultDockSide), global::Avalonia.Controls.Dock.Right);

	/// <summary>Identifies the <see cref="IsAutoHidePopupOpen"/> property.</summary>
	public static readonly StyledProperty<bool> IsAutoHidePopupOpenProperty = AvaloniaProperty.Register<ToolWindow, bool>(nameof(IsAutoHidePopupOpen));

	/// <summary>Identifies the <see cref="ToolWindowContainerTabContextContentTemplate"/> property.</summary>
	public static readonly StyledProperty<IDataTemplate?> ToolWindowContainerTabContextContentTemplateProperty = AvaloniaProperty.Register<ToolWindow, IDataTemplate?>(nameof(ToolWindowContainerTabContextContentTemplate));

	/// <summary>
	/// Initializes a new instance of the <see cref="ToolWindow"/> class.
	/// </summary>
	public ToolWindow() : base(DockingWindowState.Docked) {
	}

	/// <summary>Gets or sets a value indicating whether the tool window can become a document.</summary>
	public bool CanBecomeDocument { get => GetValue(CanBecomeDocumentProperty); set => SetValue(CanBecomeDocumentProperty, value); }

	/// <summary>Gets or sets the side of the dock host where the tool window docks when it has no previous location.</summary>
	public Dock DefaultDockSide { get => GetValue(DefaultDockSideProperty); set => SetValue(DefaultDockSideProperty, value); }

	/// <summary>Gets a value indicating whether the tool window is shown in the auto-hide popup.</summary>
	public bool IsAutoHidePopupOpen => GetValue(IsAutoHidePopupOpenProperty);

	/// <summary>Gets the tool window container of the tool window, if any.</summary>
	public ToolWindowContainer? ParentToolWindowContainer => this.ParentContainer as ToolWindowContainer;

	/// <summary>Gets or sets the template of the context content of the tab in a tool window container.</summary>
	public IDataTemplate? ToolWindowContainerTabContextContentTemplate { get => GetValue(ToolWindowContainerTabContextContentTemplateProperty); set => SetValue(ToolWindowContainerTabContextContentTemplateProperty, value); }

	/// <summary>
	/// Auto-hides the tool window at the side where it is docked.
	/// </summary>
	public void AutoHide() => this.DockSite?.DockingManager.AutoHideToolWindow(this, null);

	/// <summary>
	/// Floats the tool window.
	/// </summary>
	public void Float() => this.DockSite?.DockingManager.OpenWindowGroup(new SetterCollection<DockingWindow>(this), null, null);

	/// <summary>
	/// Returns the side of its dock host where the tool window is docked or auto-hidden.
	/// </summary>
	/// <returns>The side, or <see langword="null"/> when the tool window isn't docked or auto-hidden beside other content.</returns>
	public Dock? GetCurrentSide() {
		var container = this.ParentToolWindowContainer;
		if (container is null)
			return null;
		if (container.State == DockingWindowState.AutoHide)
			return container.GetSide();

		// A docked container is on the side of the workspace where its branch of the split containers lies; without a
		// workspace, on the side of the outermost split container where it lies
		if (container.DockHost is not { } dockHost)
			return null;
		var parents = NodeSearch.FindNodes<DockNode>(dockHost).ToDictionary(x => x.GetNode(), x => x.GetParentNode());
		Dock? side = null;
		for (DockNode node = container; parents.TryGetValue(node, out var parent) && (parent is SplitContainer split); node = parent) {
			var index = split.Children.IndexOf((Control)node);
			var workspaceIndex = split.Children.ToList().FindIndex(x => (x != node) && (x is DockablePanel { ContainsWorkspace: true }));
			var isBefore = (workspaceIndex >= 0) ? (index < workspaceIndex) : (index * 2 < split.Children.Count - 1);
			side = (split.Orientation == Orientation.Horizontal)
				? (isBefore ? global::Avalonia.Controls.Dock.Left : global::Avalonia.Controls.Dock.Right)
				: (isBefore ? global::Avalonia.Controls.Dock.Top : global::Avalonia.Controls.Dock.Bottom);
			if (workspaceIndex >= 0)
				break;
		}
		return side;
	}

	/// <summary>
	/// Returns the side where the tool window prefers to go when its state changes: its current side, else its default side.
	/// </summary>
	/// <returns>The side.</returns>
	public Dock? GetPreferredSide() => this.GetCurrentSide() ?? this.DefaultDockSide;

	/// <inheritdoc/>
	private protected override bool GetCanBecomeDocument() => this.CanBecomeDocument;

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new ToolWindowAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
		base.OnPropertyChanged(change);
		if (change.Property == CanBecomeDocumentProperty)
			this.UpdateResolvedValues();
	}

}
