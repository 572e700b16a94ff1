using System.Globalization;
using System.Xml.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;

/// <summary>
/// Saves the layout of a <see cref="DockSite"/> to XML and restores it: the dock hosts, split containers, tool window
/// containers, auto-hidden containers, MDI groups and the places the windows left.
/// </summary>
/// <remarks>
/// The workspace of the dock site and its MDI host are kept when a layout is restored; the windows are found by their
/// unique IDs, and <see cref="DeserializeWindow"/> lets handlers supply or replace them.
/// </remarks>
public class DockSiteLayoutSerializer {

	private const string BreadcrumbElement = "Breadcrumb";
	private const string DockHostElement = "DockHost";
	private const string LayoutElement = "DockSiteLayout";
	private const string SplitContainerElement = "SplitContainer";
	private const string StandardMdiHostElement = "StandardMdiHost";
	private const string TabbedMdiContainerElement = "TabbedMdiContainer";
	private const string TabbedMdiHostElement = "TabbedMdiHost";
	private const string ToolWindowContainerElement = "ToolWindowContainer";
	private const string WindowRefElement = "WindowRef";
	private const string WindowsElement = "Windows";
	private const string WorkspaceElement = "Workspace";

	/// <summary>
	/// Occurs when a window of a restored layout is looked up; a handler can supply the window, or replace it.
	/// </summary>
	public event EventHandler<DockingWindowDeserializingEventArgs>? DeserializeWindow;

	#region Save

	/// <summary>
	/// Saves the layout of a dock site.
	/// </summary>
	/// <param name="dockSite">The dock site.</param>
	/// <returns>The layout, as XML.</returns>
	public string SaveToString(DockSite dockSite) {
		ArgumentNullException.ThrowIfNull(dockSite);

		var windows = new XElement(WindowsElement);
		foreach (var window in dockSite.ToolWindows.Cast<DockingWindow>().Concat(dockSite.DocumentWindows).Distinct())
			windows.Add(XmlDockingWindow.FromWindow(window).ToXElement());

		var layout = new XElement(LayoutElement, new XAttribute("Version", 1), windows);
		foreach (var dockHost in dockSite.GetDockHosts().Where(x => !x.HasDeferredContent()))
			layout.Add(SaveDockHost(dockHost));
		return layout.ToString();
	}

	/// <summary>
	/// Saves a dock host.
	/// </summary>
	private static XElement SaveDockHost(DockHost dockHost) {
		var element = new XElement(DockHostElement, new XAttribute("IsPrimary", dockHost.IsPrimaryDockHost()));
		if (!dockHost.IsPrimaryDockHost()) {
			var size = dockHost.GetFloatingSize();
			element.Add(new XAttribute("Width", Format(size.Width)), new XAttribute("Height", Format(size.Height)));
			if (dockHost.GetFloatingLocation() is { } location)
				element.Add(new XAttribute("X", Format(location.X)), new XAttribute("Y", Format(location.Y)));
		}
		if (SaveNode(dockHost.Child) is { } child)
			element.Add(child);
		foreach (var side in new[] { Dock.Left, Dock.Top, Dock.Right, Dock.Bottom }) {
			foreach (var container in dockHost.GetAutoHideContainers(side)) {
				var containerElement = SaveContainer(ToolWindowContainerElement, container);
				containerElement.Add(new XAttribute("AutoHide", side));
				element.Add(containerElement);
			}
		}
		return element;
	}

	/// <summary>
	/// Saves a node of the layout tree.
	/// </summary>
	private static XElement? SaveNode(Control? node) {
		switch (node) {
			case SplitContainer splitContainer: {
				var element = new XElement(SplitContainerElement, new XAttribute("Orientation", splitContainer.Orientation), SaveSize(((DockablePanel)splitContainer).DockedSize));
				foreach (var child in splitContainer.Children)
					element.Add(SaveNode(child));
				return element;
			}
			case ToolWindowContainer toolWindowContainer:
				return SaveContainer(ToolWindowContainerElement, toolWindowContainer);
			case TabbedMdiContainer tabbedMdiContainer:
				return SaveContainer(TabbedMdiContainerElement, tabbedMdiContainer);
			case Workspace workspace:
				return new XElement(WorkspaceElement, SaveSize(workspace.DockedSize), SaveNode(workspace.Content as Control));
			case TabbedMdiHost tabbedMdiHost:
				return new XElement(TabbedMdiHostElement, SaveNode(tabbedMdiHost.Child));
			case StandardMdiHost standardMdiHost: {
				var element = new XElement(StandardMdiHostElement);
				foreach (var window in standardMdiHost.Windows.OrderBy(standardMdiHost.GetChildZIndex)) {
					var bounds = window.StandardMdiBounds;
					element.Add(new XElement(WindowRefElement, new XAttribute("Id", window.UniqueId),
						new XAttribute("X", Format(bounds.X)), new XAttribute("Y", Format(bounds.Y)),
						new XAttribute("Width", Format(bounds.Width)), new XAttribute("Height", Format(bounds.Height)),
						new XAttribute("WindowState", window.StandardMdiWindowState)));
				}
				return element;
			}
			default:
				return null;
		}
	}

	/// <summary>
	/// Saves a container, with its windows and breadcrumbs.
	/// </summary>
	private static XElement SaveContainer(string name, DockingWindowContainerBase container) {
		var element = new XElement(name, SaveSize(container.DockedSize));
		if (container.SelectedWindow is { } selectedWindow)
			element.Add(new XAttribute("SelectedId", selectedWindow.UniqueId));
		foreach (var window in container.Windows)
			element.Add(new XElement(WindowRefElement, new XAttribute("Id", window.UniqueId)));
		foreach (var breadcrumb in container.Breadcrumbs)
			element.Add(new XElement(BreadcrumbElement, new XAttribute("Id", breadcrumb.UniqueId), new XAttribute("Index", breadcrumb.Index), new XAttribute("Depth", breadcrumb.Depth)));
		return element;
	}

	/// <summary>
	/// Saves a docked size.
	/// </summary>
	private static XAttribute[] SaveSize(Size size) => new[] { new XAttribute("DockedWidth", Format(size.Width)), new XAttribute("DockedHeight", Format(size.Height)) };

	/// <summary>
	/// Formats a number for XML.
	/// </summary>
	private static string Format(double value) => value.ToString("R", CultureInfo.InvariantCulture);

	#endregion

	#region Load

	/// <summary>
	/// Restores the layout of a dock site.
	/// </summary>
	/// <param name="dockSite">The dock site.</param>
	/// <param name="xml">The layout, as saved by <see cref="SaveToString"/>.</param>
	public void LoadFromString(DockSite dockSite, string xml) {
		ArgumentNullException.ThrowIfNull(dockSite);
		var layout = XElement.Parse(xml ?? throw new ArgumentNullException(nameof(xml)));
		if (layout.Name != LayoutElement)
			throw new ArgumentException("The XML is not a dock site layout.", nameof(xml));
		if (dockSite.PrimaryDockHost is not { } primaryDockHost)
			throw new InvalidOperationException("The layout of a dock site can only be restored once its template has been applied.");

		// The windows of the layout, found by their IDs or supplied by the handlers
		var windows = new Dictionary<Guid, DockingWindow>();
		foreach (var element in layout.Element(WindowsElement)?.Elements(XmlDockingWindow.ElementName) ?? Enumerable.Empty<XElement>()) {
			var node = XmlDockingWindow.FromXElement(element);
			var args = new DockingWindowDeserializingEventArgs(dockSite.FindDockingWindow(node.UniqueId)!, node);
			this.DeserializeWindow?.Invoke(this, args);
			if (args.Window is { } window) {
				window.UniqueId = node.UniqueId;
				windows[node.UniqueId] = window;
				dockSite.SetWindowKind(node.UniqueId, node.Kind);
			}
		}

		// The current layout is taken apart; its workspace is kept
		var wasOpen = NodeSearch.FindNodes<DockingWindow>(dockSite).Select(x => x.GetNode()).ToArray();
		var workspace = primaryDockHost.Workspace;
		var mdiHost = workspace?.Content as IWindowNode;
		dockSite.CloseAutoHidePopup(true);
		foreach (var window in wasOpen) {
			window.ParentDockContainer?.RemoveWindow(window);
			window.SetCurrentValue(DockingWindow.IsHostedProperty, false);
		}
		foreach (var dockHost in dockSite.GetDockHosts().Where(x => !x.IsPrimaryDockHost()).ToArray())
			dockSite.RemoveFloatingDockHost(dockHost);
		Detach(workspace);
		if (mdiHost is TabbedMdiHost tabbedMdiHost)
			tabbedMdiHost.Child = null;
		primaryDockHost.Child = null;
		foreach (var side in new[] { Dock.Left, Dock.Top, Dock.Right, Dock.Bottom })
			primaryDockHost.GetAutoHideContainers(side).Clear();

		// The dock hosts are built again
		var context = new LoadContext(dockSite, windows, workspace);
		foreach (var element in layout.Elements(DockHostElement)) {
			if ((bool?)element.Attribute("IsPrimary") ?? false) {
				LoadDockHost(context, primaryDockHost, element);
			}
			else {
				var dockHost = dockSite.CreateFloatingDockHost();
				dockHost.SetFloatingSize(new Size(ReadDouble(element, "Width", 300), ReadDouble(element, "Height", 200)));
				if ((element.Attribute("X") is not null) && (element.Attribute("Y") is not null))
					dockHost.SetFloatingLocation(new Point(ReadDouble(element, "X", 0), ReadDouble(element, "Y", 0)));
				LoadDockHost(context, dockHost, element);
				dockSite.AddWindowHost(dockHost, null, default, false).SetDockState(false, false, false);
			}
		}

		// The workspace stays in the primary dock host even when the layout had none
		if ((workspace is not null) && (workspace.Parent is null) && !context.IsWorkspaceUsed) {
			if (primaryDockHost.Child is SplitContainer rootSplitContainer)
				rootSplitContainer.Children.Add(workspace);
			else if (primaryDockHost.Child is { } child)
				primaryDockHost.Child = WrapInSplitContainer(primaryDockHost, child, workspace);
			else
				primaryDockHost.Child = workspace;
		}

		// The windows learn their new places
		var isOpen = NodeSearch.FindNodes<DockingWindow>(dockSite).Select(x => x.GetNode()).ToArray();
		foreach (var window in isOpen)
			dockSite.PrepareWindowForOpening(window);
		foreach (var dockHost in dockSite.GetDockHosts()) {
			dockHost.UpdateChildren();
			dockHost.UpdateIsEmpty();
			dockHost.UpdateVisualState();
			dockHost.GetMdiHost()?.NotifyDockHostInvalidated();
		}
		var closed = wasOpen.Except(isOpen).ToArray();
		if (closed.Length != 0)
			dockSite.RaiseWindowsClosed(closed);
		var opened = isOpen.Except(wasOpen).ToArray();
		if (opened.Length != 0)
			dockSite.RaiseWindowsOpened(opened);
		if ((dockSite.ActiveWindow is { } activeWindow) && !activeWindow.IsCurrentlyOpen)
			dockSite.ActiveWindow = null;
	}

	/// <summary>
	/// Fills a dock host from its element.
	/// </summary>
	private static void LoadDockHost(LoadContext context, DockHost dockHost, XElement element) {
		context.DockHost = dockHost;
		var childElement = element.Elements().FirstOrDefault(x => (x.Name != ToolWindowContainerElement) || (x.Attribute("AutoHide") is null));
		dockHost.Child = (childElement is null) ? null : LoadNode(context, childElement);
		foreach (var containerElement in element.Elements(ToolWindowContainerElement).Where(x => x.Attribute("AutoHide") is not null)) {
			if (!Enum.TryParse<Dock>((string?)containerElement.Attribute("AutoHide"), out var side))
				continue;
			var container = context.DockSite.CreateToolWindowContainer(dockHost);
			container.State = DockingWindowState.AutoHide;
			LoadContainer(context, container, containerElement);
			dockHost.GetAutoHideContainers(side).Add(container);
		}
	}

	/// <summary>
	/// Builds a node of the layout tree from its element.
	/// </summary>
	private static Control? LoadNode(LoadContext context, XElement element) {
		var dockHost = context.DockHost!;
		switch (element.Name.LocalName) {
			case SplitContainerElement: {
				var orientation = Enum.TryParse<Orientation>((string?)element.Attribute("Orientation"), out var value) ? value : Orientation.Horizontal;
				var splitContainer = DockSite.CreateSplitContainer(dockHost, orientation);
				((DockablePanel)splitContainer).DockedSize = ReadSize(element);
				foreach (var childElement in element.Elements()) {
					if (LoadNode(context, childElement) is { } child)
						splitContainer.Children.Add(child);
				}
				return splitContainer;
			}
			case ToolWindowContainerElement: {
				var container = context.DockSite.CreateToolWindowContainer(dockHost);
				LoadContainer(context, container, element);
				return container;
			}
			case TabbedMdiContainerElement: {
				var container = context.DockSite.CreateTabbedMdiContainer(dockHost);
				LoadContainer(context, container, element);
				return container;
			}
			case WorkspaceElement: {
				// The primary dock host keeps its workspace, and a floating one gets a copy of its MDI host
				Workspace workspace;
				if (dockHost.IsPrimaryDockHost() && (context.Workspace is not null) && !context.IsWorkspaceUsed) {
					workspace = context.Workspace;
					context.IsWorkspaceUsed = true;
				}
				else {
					workspace = context.DockSite.CreateWorkspace();
					if (context.Workspace?.Content is IWindowNode mdiHost)
						workspace.Content = mdiHost.CloneForFloatingDockHost();
				}
				workspace.DockedSize = ReadSize(element);
				var contentElement = element.Elements().FirstOrDefault();
				if ((workspace.Content is TabbedMdiHost tabbedMdiHost) && (contentElement?.Name == TabbedMdiHostElement)) {
					var childElement = contentElement.Elements().FirstOrDefault();
					tabbedMdiHost.Child = (childElement is null) ? null : LoadNode(context, childElement);
				}
				else if ((workspace.Content is StandardMdiHost standardMdiHost) && (contentElement?.Name == StandardMdiHostElement)) {
					foreach (var windowElement in contentElement.Elements(WindowRefElement)) {
						if (!context.TryTakeWindow(windowElement, out var window))
							continue;
						window.StandardMdiBounds = new Rect(ReadDouble(windowElement, "X", 0), ReadDouble(windowElement, "Y", 0), ReadDouble(windowElement, "Width", 300), ReadDouble(windowElement, "Height", 200));
						window.StandardMdiWindowState = Enum.TryParse<WindowState>((string?)windowElement.Attribute("WindowState"), out var state) ? state : WindowState.Normal;
						((IWindowNode)standardMdiHost).RestoreToDefaultLocation(window);
					}
				}
				return workspace;
			}
			default:
				return null;
		}
	}

	/// <summary>
	/// Fills a container with its windows and breadcrumbs.
	/// </summary>
	private static void LoadContainer(LoadContext context, DockingWindowContainerBase container, XElement element) {
		container.DockedSize = ReadSize(element);
		foreach (var childElement in element.Elements()) {
			if (childElement.Name == WindowRefElement) {
				if (context.TryTakeWindow(childElement, out var window)) {
					window.ContainerDockedSize = container.DockedSize;
					container.Windows.Add(window);
				}
			}
			else if ((childElement.Name == BreadcrumbElement) && Guid.TryParse((string?)childElement.Attribute("Id"), out var uniqueId)) {
				container.AddBreadcrumbNode(new BreadcrumbItem(uniqueId, (int?)childElement.Attribute("Index") ?? 0) { Depth = (int?)childElement.Attribute("Depth") ?? 0 });
			}
		}
		if (Guid.TryParse((string?)element.Attribute("SelectedId"), out var selectedId) && context.Windows.TryGetValue(selectedId, out var selectedWindow))
			container.SelectedWindow = selectedWindow;
	}

	/// <summary>
	/// Detaches a control from the layout node that holds it.
	/// </summary>
	private static void Detach(Control? control) {
		if (control?.Parent is DockHost dockHost)
			dockHost.Child = null;
		else if ((control is not null) && (SplitContainer.FindParentSplitContainer(control) is { } info) && (info.Item2 == control))
			info.Item1.Children.Remove(control);
	}

	/// <summary>
	/// Puts two children side by side in a new split container.
	/// </summary>
	private static SplitContainer WrapInSplitContainer(DockHost dockHost, Control first, Control second) {
		dockHost.Child = null;
		var splitContainer = DockSite.CreateSplitContainer(dockHost, Orientation.Horizontal);
		splitContainer.Children.Add(first);
		splitContainer.Children.Add(second);
		return splitContainer;
	}

	/// <summary>
	/// Reads a number attribute.
	/// </summary>
	private static double ReadDouble(XElement element, string name, double defaultValue)
		=> double.TryParse((string?)element.Attribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

	/// <summary>
	/// Reads a docked size.
	/// </summary>
	private static Size ReadSize(XElement element) => new Size(ReadDouble(element, "DockedWidth", 300), ReadDouble(element, "DockedHeight", 200));

	/// <summary>
	/// Holds the state of a restore.
	/// </summary>
	private sealed class LoadContext {

		private readonly HashSet<Guid> placedWindows = new HashSet<Guid>();

		/// <summary>
		/// Initializes a new instance of the <see cref="LoadContext"/> class.
		/// </summary>
		public LoadContext(DockSite dockSite, Dictionary<Guid, DockingWindow> windows, Workspace? workspace) {
			this.DockSite = dockSite;
			this.Windows = windows;
			this.Workspace = workspace;
		}

		/// <summary>Gets or sets the dock host being filled.</summary>
		public DockHost? DockHost { get; set; }

		/// <summary>Gets the dock site.</summary>
		public DockSite DockSite { get; }

		/// <summary>Gets or sets a value indicating whether the workspace of the dock site has found its place.</summary>
		public bool IsWorkspaceUsed { get; set; }

		/// <summary>Gets the windows of the layout by their IDs.</summary>
		public Dictionary<Guid, DockingWindow> Windows { get; }

		/// <summary>Gets the workspace of the dock site, if any.</summary>
		public Workspace? Workspace { get; }

		/// <summary>
		/// Returns the window that an element refers to, once: a window has only one place.
		/// </summary>
		public bool TryTakeWindow(XElement element, out DockingWindow window) {
			window = null!;
			return Guid.TryParse((string?)element.Attribute("Id"), out var uniqueId) && this.Windows.TryGetValue(uniqueId, out window!) && this.placedWindows.Add(uniqueId);
		}

	}

	#endregion

}
