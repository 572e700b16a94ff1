using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Provides helper methods for docking-related operations.
	/// </summary>
	internal abstract class NodeSearch
	{
		// Methods

		/// <summary>
		/// Recursive implementation of the <see cref="FindNodes{T}" /> method.
		/// </summary>
		/// <typeparam name="T">The type of node to return.</typeparam>
		/// <param name="results">The current enumeration of matched results.</param>
		/// <param name="condition">An optional filter predicate.</param>
		/// <param name="depth">The current depth from the root node.</param>
		/// <param name="node">The current node to process.</param>
		private static void EnumerateNodes<T>(List<NodeMatch<T>> results, Predicate<T>? condition, int depth, DockNode node)
			where T : class, DockNode
		{
			// Results are shared across the whole recursion, so every match from every level lands
			// in this one list.
			if (results is null)
				throw new ArgumentNullException(nameof(results));

			// A null node ends the recursion quietly, giving no matches rather than throwing.
			if (node != null)
			{
				// Matches are added pre-order: a child is recorded before its own descendants,
				// which keeps parents ahead of their children in the list.
				foreach (DockNode childNode in node.ChildNodes)
				{
					// Check for match (create a quick pass for performance)
					if (childNode is T tNode)
					{
						// If we are filtering results, make sure node matches
						if ((condition == null) || condition(tNode))
							results.Add(new NodeMatch<T>(depth, node, tNode));
					}

					// Recurse into descendant nodes
					EnumerateNodes(results, condition, depth + 1, childNode);
				}

				// Sort breadcrumb items by depth
				if (results.Count > 1)
				{
					// Only searches whose node type is a breadcrumb are reordered; all other
					// results keep their tree order.
					if (typeof(BreadcrumbItem).IsAssignableFrom(typeof(T)))
					{
						// Deeper breadcrumbs sort first, because the comparison is reversed. This
						// sort runs again at every recursion level that has more than one result,
						// not just once at the end.
						results.Sort((x, y) =>
						{
							if (x.GetNode() is BreadcrumbItem xNode)
							{
								if (y.GetNode() is BreadcrumbItem yNode)
									return yNode.Depth.CompareTo(xNode.Depth);
							}
							// Pairs that are not both breadcrumbs count as equal, so their
							// relative position is not defined by this comparison.
							return 0;
						});
					}
				}
			}
		}

		/// <summary>
		/// Recursive method to locate a dock target under the specified location.
		/// </summary>
		/// <param name="dockHost">The dock host.</param>
		/// <param name="point">The point in dock host coordinates.</param>
		/// <param name="node">The node on which to test.</param>
		/// <returns>The <see cref="DockTarget"/> that was hit; otherwise, <c>null</c> if none were hit.</returns>
		private static DockTarget? HitTestDockHostForCell(DockHost dockHost, Point point, DockablePanel? node)
		{
			if (node is null)
				return null;

			// Only nodes that are dock targets with dock guides and that are also controls can be
			// hit; others are merely walked through.
			if (node is DockTarget dockTarget && dockTarget.HasDockGuides && node is Control control)
			{
				// A hidden or detached target cannot be hit, and its whole subtree is skipped
				// because this returns before visiting the children.
				if (!control.IsVisible || control.GetVisualParent() == null)
					return null;

				var transformToVisual = dockHost.TransformToVisual(control);
				// When no transform exists the point falls back to (0,0), so such a target is hit
				// whenever its size is not empty.
				var localPosition = (transformToVisual != null)
					? transformToVisual.GetValueOrDefault().Transform(point)
					: new Point();
				var controlRectangle = new Rect(0, 0, control.Bounds.Width, control.Bounds.Height);
				// The parent is tested before its children, so an outer target that contains the
				// point wins over any nested target.
				if (controlRectangle.Contains(localPosition))
					return dockTarget;
			}

			foreach (DockNode childNode in node.ChildNodes)
			{
				// Children that are not dockable panels become null and return no hit, so their
				// subtrees are never searched.
				var result = HitTestDockHostForCell(dockHost, point, childNode as DockablePanel);
				if (result != null)
					return result;
			}

			return null;
		}

		/// <summary>
		/// Converts the specified structure into a detailed representative string.
		/// </summary>
		/// <param name="dockSite">The dock site to parse.</param>
		/// <returns>A detailed representative string for the specified structure.</returns>
		public static string DescribeStructure(DockSite dockSite)
		{
			if (dockSite is null)
				throw new ArgumentNullException("dockSite");

			// Every node is listed in pre-order with its depth, which lets the tab indentation
			// below mirror the tree.
			var results = FindNodes<DockNode>(dockSite);

			var result = new StringBuilder();
			result.AppendLine("DockSite");
			foreach (NodeMatch<DockNode> node in results)
			{
				switch (node.GetNode())
				{
					case DockHost dockHost:
						result.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}DockHost ({1})",
							new string('\t', node.GetDepth()),
							(dockHost == dockSite.PrimaryDockHost)
								? "primary"
								: string.Format(CultureInfo.InvariantCulture, (dockHost.IsFloating() ? "floating" : "hidden") + " at {0}", dockHost.GetLastKnownLocation())));
						break;

					case SplitContainer splitContainer:
						result.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}SplitContainer ({1}) - {2}x{3}",
							new string('\t', node.GetDepth()),
							splitContainer.Orientation.ToString().ToLowerInvariant(),
							splitContainer.Bounds.Width,
							splitContainer.Bounds.Height));
						break;

					case ToolWindowContainer toolWindowContainer:
					{
						Dock? autoHideSide = null;
						// The auto-hide side is shown only for auto-hidden containers that have a
						// dock host; all others print their size.
						if (toolWindowContainer.State == DockingWindowState.AutoHide)
						{
							var containerDockHost = toolWindowContainer.DockHost;
							if (containerDockHost != null)
								autoHideSide = containerDockHost.GetAutoHideSide(toolWindowContainer);
						}

						// The format string is picked at run time, so the unused arguments are
						// ignored: {1} without the size, or {2}x{3} without the side.
						result.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}ToolWindowContainer" + (autoHideSide.HasValue ? " (auto-hide {1})" : " - {2}x{3}"),
							new string('\t', node.GetDepth()),
							(autoHideSide.HasValue ? autoHideSide.Value.ToString().ToLowerInvariant() : null),
							toolWindowContainer.Bounds.Width,
							toolWindowContainer.Bounds.Height));
						break;
					}

					// This case comes before the interface cases below, so a docking window that
					// also implements them is described by its title.
					case DockingWindow dockingWindow:
						result.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}{1} ({2})",
							new string('\t', node.GetDepth()),
							dockingWindow.GetType().Name,
							dockingWindow.Title));
						break;

					case BreadcrumbItem breadcrumbItem:
					{
						// A breadcrumb whose window cannot be found is still listed, just without
						// a type and title.
						var breadcrumbWindow = dockSite.FindDockingWindow(breadcrumbItem.UniqueId);
						if (breadcrumbWindow != null)
						{
							result.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}Breadcrumb for {1} ({2})",
								new string('\t', node.GetDepth()),
								breadcrumbWindow.GetType().Name,
								breadcrumbWindow.Title));
						}
						else
						{
							result.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}Breadcrumb",
								new string('\t', node.GetDepth())));
						}
						break;
					}

					case Workspace workspace:
						result.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}Workspace - {1}x{2}",
							new string('\t', node.GetDepth()),
							workspace.Bounds.Width,
							workspace.Bounds.Height));
						break;

					// Case order matters: the concrete types above take priority, and a container
					// that is also a window node is printed only by the first matching case.
					case IWindowNode windowNode:
						result.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}{1}",
							new string('\t', node.GetDepth()),
							windowNode.GetType().Name));
						break;

					case TabbedMdiContainer tabbedMdiContainer:
						result.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}TabbedMdiContainer - {1}x{2}",
							new string('\t', node.GetDepth()),
							tabbedMdiContainer.Bounds.Width,
							tabbedMdiContainer.Bounds.Height));
						break;

					case IPanelNode panelNode:
						result.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}{1}",
							new string('\t', node.GetDepth()),
							panelNode.GetType().Name));
						break;
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// Returns a list of all descending nodes of the specified type.
		/// </summary>
		/// <typeparam name="T">The type of node to return.</typeparam>
		/// <param name="rootNode">The root node.</param>
		/// <param name="condition">An optional filter predicate.</param>
		/// <returns>A list of all descending nodes of the specified type.</returns>
		public static IList<NodeMatch<T>> FindNodes<T>(DockNode rootNode, Predicate<T>? condition = null)
			where T : class, DockNode
		{
			if (rootNode is null)
				throw new ArgumentNullException(nameof(rootNode));

			var results = new List<NodeMatch<T>>();
			// The search starts at depth 1, so the root is never a result itself and its direct
			// children report depth 1.
			EnumerateNodes(results, condition, 1, rootNode);
			return results;
		}

		/// <summary>
		/// Returns a list of all descending nodes of the specified type from a list of nodes.
		/// </summary>
		/// <typeparam name="T">The type of node to return.</typeparam>
		/// <param name="rootNodes">The root nodes to search.</param>
		/// <param name="condition">An optional filter predicate.</param>
		/// <returns>A list of all descending nodes of the specified type.</returns>
		public static IList<NodeMatch<T>> FindNodesInRoots<T>(IEnumerable<DockNode> rootNodes, Predicate<T>? condition = null)
			where T : class, DockNode
		{
			if (rootNodes is null)
				throw new ArgumentNullException(nameof(rootNodes));

			var results = new List<NodeMatch<T>>();
			foreach (var node in rootNodes)
				EnumerateNodes(results, condition, 1, node);
			return results;
		}

		/// <summary>
		/// Hit tests the specified dock host for dock targets.
		/// </summary>
		/// <param name="dockHost">The dock host on which to hit test.</param>
		/// <param name="point">The point within the dock host.</param>
		/// <returns>
		/// The dock target that was hit; otherwise, <c>null</c>.
		/// </returns>
		public static DockTarget? HitTest(DockHost dockHost, Point point)
			=> HitTestDockHostForCell(dockHost, point, dockHost.Child as DockablePanel);

	}
}
