using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Manages lower level operations for a <see cref="DockSite"/>.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal class DockingManager
	{
		private readonly DockSite dockSite;
		private readonly HashSet<DockHost> invalidatedDockHosts = new HashSet<DockHost>();
		private readonly Dictionary<DockingWindow, WindowSnapshot> invalidatedWindowStates = new Dictionary<DockingWindow, WindowSnapshot>();

		/// <summary>
		/// Initializes a new instance of the <see cref="DockingManager"/> class.
		/// </summary>
		/// <param name="dockSite">The <see cref="DockSite"/> to manage.</param>
		/// <exception cref="ArgumentNullException">
		/// The <paramref name="dockSite"/> argument is <see langword="null"/>.
		/// </exception>
		public DockingManager(DockSite dockSite)
		{
			this.dockSite = dockSite ?? throw new ArgumentNullException(nameof(dockSite));
		}

		/// <summary>
		/// Inserts a window next to the specified target.
		/// </summary>
		/// <param name="window">The window to insert.</param>
		/// <param name="target">The target that represents the destination for the window.</param>
		/// <param name="windowIndex">The window index within the destination container.</param>
		/// <returns>
		/// <see langword="true" /> if the window was inserted; otherwise <see langword="false" />.
		/// </returns>
		private bool HandleInsertWindow(DockingWindow window, DockTarget target, int windowIndex)
		{
			if ((window == null) || (target == null))
				return false;

			// MDI hosts handle the insertion themselves
			if (target is IWindowNode windowNode)
				return windowNode.RestoreToDefaultLocation(window);

			// Get the sibling window
			DockingWindow siblingWindow = target as DockingWindow;
			// A tabbed MDI container target stands in for its first window. An empty container
			// gives no sibling and falls through to the tool window checks.
			if ((siblingWindow == null) && (target is TabbedMdiContainer targetTabbedMdiContainer))
				siblingWindow = targetTabbedMdiContainer.Windows.FirstOrDefault();

			// Are the windows siblings within an MDI container?
			if ((siblingWindow != null) && siblingWindow.IsCurrentlyOpen && (siblingWindow.ParentDockContainer is TabbedMdiContainer tabbedMdiContainer))
			{
				window.ContainerDockedSize = tabbedMdiContainer.GetContainerDockedSize();

				// Add as the first or last tab taking the AreNewTabsInsertedBeforeExistingTabs property into account
				if ((windowIndex == 0) && !this.dockSite.AreNewTabsInsertedBeforeExistingTabs)
					windowIndex = tabbedMdiContainer.Windows.Count;
				windowIndex = Math.Max(0, Math.Min(tabbedMdiContainer.Windows.Count, windowIndex));
				tabbedMdiContainer.Windows.Insert(windowIndex, window);

				var mdiDockHost = tabbedMdiContainer.DockHost;
				// The window now lives in this host, so its breadcrumbs for the same state in this
				// host are dropped. This keeps a later restore from sending it back to a stale
				// spot.
				this.RemoveBreadcrumbs(window.UniqueId, window.GetCurrentState(), mdiDockHost);
				if (mdiDockHost != null)
					this.InvalidateDockHost(mdiDockHost);
				return true;
			}

			// Only tool windows can be inserted into tool window containers
			if (!(window is ToolWindow toolWindow))
				return false;

			// A tool window container target is likewise represented by its first window. The
			// sibling must be open, or the window is not inserted.
			var siblingToolWindow = (target as ToolWindow) ?? ((target as ToolWindowContainer)?.Windows.FirstOrDefault() as ToolWindow);
			if ((siblingToolWindow == null) || !siblingToolWindow.IsCurrentlyOpen)
				return false;

			var toolWindowContainer = siblingToolWindow.ParentToolWindowContainer;
			if (toolWindowContainer == null)
				return false;

			// Set the container's docked size
			window.ContainerDockedSize = toolWindowContainer.GetContainerDockedSize();

			// Add as the first or last tab taking the AreNewTabsInsertedBeforeExistingTabs property into account
			if ((windowIndex == 0) && !this.dockSite.AreNewTabsInsertedBeforeExistingTabs)
				windowIndex = toolWindowContainer.Windows.Count;
			windowIndex = Math.Max(0, Math.Min(toolWindowContainer.Windows.Count, windowIndex));
			toolWindowContainer.Windows.Insert(windowIndex, toolWindow);

			var dockHost = toolWindowContainer.DockHost;
			this.RemoveBreadcrumbs(window.UniqueId, window.GetCurrentState(), dockHost);
			if (dockHost != null)
				this.InvalidateDockHost(dockHost);
			return true;
		}

		/// <summary>
		/// Selects the specified window within its container and optionally activates it.
		/// </summary>
		/// <param name="window">The window to select.</param>
		/// <param name="activate">A value indicating whether to activate the window.</param>
		private static void ActivateSelectedWindowAndFocus(DockingWindow window, bool activate)
		{
			if (window == null)
				return;

			if (window.ParentDockContainer is IPanelNode panelNode)
			{
				// Bring the window to the front of its MDI host
				panelNode.MdiHost?.BringToFront(window);
			}
			else if (window is ToolWindow toolWindow)
			{
				var toolWindowContainer = toolWindow.ParentToolWindowContainer;
				if (toolWindowContainer != null)
				{
					var dockHost = toolWindowContainer.DockHost;

					// Select the tool window after everything has had a chance to finish loading
					if (toolWindowContainer.SelectedWindow != toolWindow)
						Dispatcher.UIThread.Post(() => toolWindowContainer.SelectedWindow = toolWindow);

					// Show the auto-hide popup if the window isn't already displayed in it
					if ((toolWindowContainer.State == DockingWindowState.AutoHide) && (dockHost != null)
						&& (!dockHost.IsAutoHidePopupOpen || (dockHost.AutoHidePopupToolWindow != window)))
					{
						dockHost.ShowAutoHidePopup(toolWindow);
					}
				}
			}

			if (!activate)
				return;

			if (!window.IsActive)
			{
				var dockSite = window.DockSite;
				if (dockSite != null)
					dockSite.ActiveWindow = window;
			}

			// Activate the top level window
			if (OperatingSystem.IsWindows())
				Dispatcher.UIThread.Post(() => (TopLevel.GetTopLevel(window) as WindowBase)?.Activate());

			FocusNavigation.FocusInto(window);
		}

		/// <summary>
		/// Removes the specified windows from the layout.
		/// </summary>
		/// <param name="windows">The windows.</param>
		/// <param name="closeReason">The reason for closing.</param>
		/// <param name="force">A value indicating whether to close the windows even if the closing was canceled.</param>
		/// <param name="allowDocumentDestroy">A value indicating whether to permanently close the documents.</param>
		/// <returns>
		/// <see langword="true" /> if the windows were closed; otherwise, <see langword="false" /> if the close operation was canceled.
		/// </returns>
		private bool HandleRemoveWindows(IEnumerable<DockingWindow> windows, CloseReason closeReason, bool force, bool allowDocumentDestroy)
		{
			bool result = true;
			if (windows != null)
			{
				// Insulate from changes made while processing
				DockingWindow[] windowArray = windows.Where(this.IsOpenInDockSite).ToArray();

				// Remove windows
				if (windowArray.Length > 0)
				{
					// The non-short-circuit '|' makes sure the closing event is always raised,
					// even when force is set. Force only decides whether a cancellation is
					// ignored.
					if (!this.dockSite.RaiseWindowsClosing(windowArray) | force)
					{
						// Documents are only destroyed when both the caller and the dock site
						// allow it.
						allowDocumentDestroy &= this.dockSite.AreDocumentWindowsDestroyedOnClose;
						foreach (var window in windowArray)
						{
							// Set the reason
							window.SetCurrentValue(DockingWindow.CloseReasonProperty, closeReason);

							// Activation moves away before each removal. The whole batch is passed
							// as the ignore list so focus never lands on a window that is about to
							// close in the same loop.
							this.ActivateAlternateWindow(window, windowArray);
							this.RemoveWindowFromContainer(window);

							// If the closed window was the primary document, select another
							if (this.dockSite.PrimaryDocument == window)
							{
								// Windows from the batch that are still listed are excluded, so
								// the primary document never points at a window closing in this
								// call. If nothing is left, the primary document becomes null and
								// nothing is selected.
								var newDocument = this.dockSite.GetOpenDocumentWindows().Where(x => !windowArray.Contains(x)).OrderByDescending(x => x.LastActiveDateTime).FirstOrDefault();
								this.dockSite.PrimaryDocument = newDocument;
								newDocument?.SetCurrentValue(DockingWindow.IsSelectedProperty, true);
							}

							// If the closed window was the active one, unset the property
							if (this.dockSite.ActiveWindow == window)
								this.dockSite.ActiveWindow = null;
						}
						this.dockSite.RaiseWindowsClosed(windowArray);

						// Destroy documents if defined to do so
						if (allowDocumentDestroy)
						{
							foreach (var document in windowArray.OfType<DocumentWindow>())
							{
								// Clearing the dock site reference also drops every breadcrumb of
								// the document, so it can never be restored to a remembered spot.
								this.ClearDockSiteReference(document);
							}
						}
					}
					else
					{
						// Restore the windows that were closed
						foreach (var window in windowArray)
						{
							if (!window.IsOpen)
								window.SetIsOpen(true);
						}

						return false;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Activates another window when the specified window is active.
		/// </summary>
		/// <param name="window">The window that is losing activation.</param>
		/// <param name="windowsToIgnore">The windows that may not be activated.</param>
		private void ActivateAlternateWindow(DockingWindow window, IEnumerable<DockingWindow> windowsToIgnore)
		{
			// Nothing happens unless the window is currently active.
			if (!(window?.IsActive ?? false))
				return;

			var dockHost = window.DockHost;
			if (dockHost == null)
				return;

			var ignoredWindows = windowsToIgnore?.ToArray() ?? Array.Empty<DockingWindow>();
			bool IsEligible(DockingWindow x) => (x != window) && !ignoredWindows.Contains(x) && (x.GetCurrentState() != DockingWindowState.AutoHide);

			// Look for a window in the same dock host first, then anywhere in the dock site
			IOrderedEnumerable<DockingWindow> candidates = NodeSearch.FindNodes<DockingWindow>(dockHost, IsEligible).Select(x => x.GetNode()).OrderByDescending(x => x.LastActiveDateTime);
			var nextWindow = candidates.FirstOrDefault();
			if (nextWindow == null)
			{
				candidates = NodeSearch.FindNodes<DockingWindow>(this.dockSite, IsEligible).Select(x => x.GetNode()).OrderByDescending(x => x.LastActiveDateTime);
				nextWindow = candidates.FirstOrDefault();
			}

			if (nextWindow != null)
			{
				// When several windows were activated at the same time, prefer a sibling or the primary MDI window
				var lastActiveDateTime = nextWindow.LastActiveDateTime;
				// When the most recent activation time is shared by more than one window, a
				// sibling in the same container wins. Otherwise the MDI primary window wins if it
				// is among the candidates.
				if (candidates.TakeWhile(x => x.LastActiveDateTime == lastActiveDateTime).ToArray().Length > 1)
				{
					var siblingWindows = candidates.Where(x => x.ParentDockContainer == window.ParentDockContainer);
					if (siblingWindows.Any())
					{
						nextWindow = siblingWindows.FirstOrDefault();
					}
					else
					{
						var mdiHost = dockHost.GetMdiHost() ?? this.dockSite.PrimaryDockHost?.GetMdiHost();
						if (mdiHost != null)
						{
							var primaryWindow = mdiHost.PrimaryWindow;
							if ((primaryWindow != null) && candidates.Contains(primaryWindow))
								nextWindow = primaryWindow;
						}
					}
				}

				ActivateSelectedWindowAndFocus(nextWindow, true);
				return;
			}

			// Move focus to the primary dock host when leaving an empty floating dock host
			if (dockHost.IsFloatingDockHost() && !candidates.Any() && (this.dockSite.PrimaryDockHost != null))
				dockHost = this.dockSite.PrimaryDockHost;
			dockHost.Focus(NavigationMethod.Unspecified, KeyModifiers.None);
		}

		/// <summary>
		/// Ensures the <see cref="DockSite"/> reference has been removed from the specified window.
		/// </summary>
		/// <param name="window">The window.</param>
		private void ClearDockSiteReference(DockingWindow window)
		{
			if (window == null)
				return;

			this.RemoveBreadcrumbs(window.UniqueId, null, null);
			window.DockSite = null;
		}

		/// <summary>
		/// Wraps a window in a new container and docks it at the specified side of a target.
		/// </summary>
		/// <param name="window">The window.</param>
		/// <param name="target">The target.</param>
		/// <param name="side">The side of the target.</param>
		/// <returns>
		/// <see langword="true" /> if the window was inserted; otherwise <see langword="false" />.
		/// </returns>
		private bool InsertWindowAtDockSiteTarget(DockingWindow window, DockTarget target, Dock side)
		{
			if (window == null)
				return false;

			var dockHost = target?.DockHost;
			if (dockHost == null)
				return false;

			if ((window is ToolWindow toolWindow) && !(target is TabbedMdiContainer))
			{
				var toolWindowContainer = this.dockSite.CreateToolWindowContainer(dockHost);
				toolWindowContainer.Windows.Add(toolWindow);
				this.InsertNodeAtDockTarget(toolWindowContainer, target, side);
			}
			else
			{
				var tabbedMdiContainer = this.dockSite.CreateTabbedMdiContainer(dockHost);
				tabbedMdiContainer.Windows.Add(window);
				this.InsertNodeAtDockTarget(tabbedMdiContainer, target, side);
			}
			return true;
		}

		/// <summary>
		/// Inserts a node at the specified side of a target.
		/// </summary>
		/// <param name="node">The node to insert.</param>
		/// <param name="target">The target.</param>
		/// <param name="side">The side of the target.</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void InsertNodeAtDockTarget(DockNode node, DockTarget target, Dock side)
		{
			var control = node as Control;
			if (control == null)
				return;

			var orientation = ((side == Dock.Left) || (side == Dock.Right) ? Orientation.Horizontal : Orientation.Vertical);
			bool isInserted = false;
			var dockHost = target as DockHost;
			if (dockHost == null)
			{
				var targetPanel = (target as DockablePanel) ?? ((target as DockingWindow)?.ParentDockContainer as DockablePanel);
				if (targetPanel == null)
				{
					dockHost = target?.DockHost;
				}
				else
				{
					dockHost = targetPanel.DockHost;
					if (dockHost != null)
					{
						bool isTargetInMdi = (targetPanel is TabbedMdiContainer);
						if (isTargetInMdi)
						{
							// Documents can only be placed in tabbed MDI containers, so move the windows into a new one
							var tabbedMdiContainer = this.dockSite.CreateTabbedMdiContainer(dockHost);
							// When a node is moved into an MDI container, a dockable panel keeps
							// its own docked size and other nodes use the container's size.
							var dockedSize = ((node is DockablePanel panel) ? panel.DockedSize : tabbedMdiContainer.GetContainerDockedSize());
							var windows = NodeSearch.FindNodes<DockingWindow>(node, null).Select(x => x.GetNode()).ToArray();
							foreach (var window in windows)
							{
								// Only windows that their old container actually gave up are
								// added, so no window ends up in two containers.
								if ((window != null) && (window.ParentDockContainer?.RemoveWindow(window) ?? false))
								{
									window.ContainerDockedSize = dockedSize;
									tabbedMdiContainer.Windows.Add(window);
								}
							}
							control = tabbedMdiContainer;
						}

						var parentInfo = SplitContainer.FindParentSplitContainer(targetPanel as Control);
						if (parentInfo != null)
						{
							var parentSplitContainer = parentInfo.Item1;
							var childControl = parentInfo.Item2;
							if ((parentSplitContainer != null) && (childControl != null))
							{
								this.InvalidateDockHost(dockHost);
								int index = parentSplitContainer.Children.IndexOf(childControl);

								// Wrap the target in a new split container when the orientation doesn't match the side
								if (parentSplitContainer.Orientation != orientation)
								{
									var newSplitContainer = DockSite.CreateSplitContainer(dockHost, orientation);
									parentSplitContainer.ReplaceChild(index, newSplitContainer);
									newSplitContainer.Children.Add(childControl);
									newSplitContainer.ApplyTemplate();
									parentSplitContainer = newSplitContainer;
									index = 0;
								}

								// Right and bottom place the node after the target, and left and
								// top place it before.
								if ((side == Dock.Right) || (side == Dock.Bottom))
									index++;
								parentSplitContainer.InsertChild(index, control);
								isInserted = true;
							}
						}
						else if (isTargetInMdi)
						{
							var panelMatch = NodeSearch.FindNodes<DockablePanel>(dockHost, x => x == targetPanel).FirstOrDefault();
							if ((panelMatch != null) && (panelMatch.GetParentNode() is TabbedMdiHost tabbedMdiHost))
							{
								this.InvalidateDockHost(dockHost);
								var existingChild = tabbedMdiHost.Child;
								if (existingChild == null)
								{
									tabbedMdiHost.Child = control;
								}
								else
								{
									var newSplitContainer = DockSite.CreateSplitContainer(dockHost, orientation);
									try
									{
										tabbedMdiHost.SetIsChildChanging(true);
										tabbedMdiHost.Child = newSplitContainer;
									}
									finally
									{
										tabbedMdiHost.SetIsChildChanging(false);
									}
									newSplitContainer.Children.Add(existingChild);
									int index = ((side == Dock.Right) || (side == Dock.Bottom) ? 1 : 0);
									newSplitContainer.InsertChild(index, control);
									newSplitContainer.ApplyTemplate();
								}
								isInserted = true;
							}
						}
					}
				}
			}

			if (dockHost == null)
				return;

			this.InvalidateDockHost(dockHost);
			RequestDockHostLayout(dockHost);
			// If no neighbor placement happened, the node is added at the edge of the host. When
			// the root isn't a split with the right orientation, the existing child is wrapped
			// first.
			if (isInserted)
				return;

			// Insert the node at the edge of the dock host
			var child = dockHost.Child;
			var rootSplitContainer = child as SplitContainer;
			if ((rootSplitContainer == null) || (rootSplitContainer.Orientation != orientation))
			{
				var newSplitContainer = DockSite.CreateSplitContainer(dockHost, orientation);
				try
				{
					dockHost.SetIsChildChanging(true);
					dockHost.Child = newSplitContainer;
				}
				finally
				{
					dockHost.SetIsChildChanging(false);
				}
				if (child != null)
					newSplitContainer.Children.Add(child);
				newSplitContainer.ApplyTemplate();
				rootSplitContainer = newSplitContainer;
			}

			// Left and top insert at 0, and right and bottom append.
			int insertIndex = ((side == Dock.Left) || (side == Dock.Top) ? 0 : rootSplitContainer.Children.Count);
			rootSplitContainer.InsertChild(insertIndex, control);
		}

		/// <summary>
		/// Completes a docking operation by cleaning up the layout and raising the related events.
		/// </summary>
		private void CompleteOperation()
		{
			// The order matters. Empty containers are removed first, so the later steps see the
			// final tree. State changes are raised from the snapshots before the hosts are
			// refreshed. Active and primary windows are checked only after the dock site state is
			// refreshed. The snapshots are cleared last, because both change notifications read
			// them.
			this.CleanUpDockHosts();
			this.UpdateTrackedWindows();
			this.RaiseWindowStateChanges();
			this.VerifyInvalidatedDockHosts();
			this.dockSite.RefreshState();
			this.VerifyIntegrityOfActiveWindow();
			this.VerifyIntegrityOfPrimaryDocument();
			this.RaiseWindowDockHostChanges();
			// Clearing here starts the next operation with fresh snapshots, so a window is never
			// reported twice for one change.
			this.invalidatedWindowStates.Clear();
		}

		/// <summary>
		/// Verifies the integrity of the active window.
		/// </summary>
		private void VerifyIntegrityOfActiveWindow()
		{
			var activeWindow = this.dockSite.ActiveWindow;
			// An active window that no longer belongs to this dock site is replaced. The most
			// recent open document is chosen first when the active window was the primary
			// document, otherwise the most recent open tool window.
			if ((activeWindow == null) || (activeWindow.DockSite == this.dockSite))
				return;

			DockingWindow newActiveWindow = null;
			if (activeWindow == this.dockSite.PrimaryDocument)
			{
				newActiveWindow = this.dockSite.GetOpenDocumentWindows().OrderByDescending(x => x.LastActiveDateTime).FirstOrDefault();
				this.dockSite.PrimaryDocument = newActiveWindow;
			}

			if (newActiveWindow == null)
				newActiveWindow = this.dockSite.GetOpenToolWindows().OrderByDescending(x => x.LastActiveDateTime).FirstOrDefault();

			this.dockSite.ActiveWindow = newActiveWindow;
			if (newActiveWindow != null)
				ActivateSelectedWindowAndFocus(newActiveWindow, false);
		}

		/// <summary>
		/// Requests a layout update for the specified <see cref="DockHost"/>.
		/// </summary>
		/// <param name="dockHost">The dock host.</param>
		private static void RequestDockHostLayout(DockHost dockHost)
		{
			dockHost?.SetIsLayoutPending(true);
		}

		/// <summary>
		/// Floats the specified windows in a new floating dock host.
		/// </summary>
		/// <param name="windows">The windows.</param>
		/// <param name="location">The floating location, if known.</param>
		/// <param name="size">The floating size, if known.</param>
		/// <param name="isToolWindowGroup">A value indicating whether the windows are placed in a tool window container instead of MDI.</param>
		/// <returns>A value indicating whether the windows were floated.</returns>
		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private bool FloatWindows(IEnumerable<DockingWindow> windows, Point? location, Size? size, bool isToolWindowGroup)
		{
			if (windows != null)
			{
				var windowArray = windows.ToArray();
				var firstWindow = windowArray.FirstOrDefault();
				var primaryWindow = windowArray.FirstOrDefault(x => x.IsSelected) ?? firstWindow;
				if (primaryWindow != null)
				{
					// A previous floating location is only reused when the caller gave neither a
					// location nor a size. It is keyed on the first window's breadcrumb whose
					// state matches the group kind.
					if (!location.HasValue && !size.HasValue)
					{
						// Try to restore to a previous floating location
						var uniqueId = firstWindow.UniqueId;
						var state = (isToolWindowGroup ? DockingWindowState.Docked : DockingWindowState.Document);
						foreach (var match in NodeSearch.FindNodesInRoots<BreadcrumbItem>(this.dockSite.FloatingDockHosts, x => x.UniqueId == uniqueId))
						{
							if ((match.GetParentNode() is DockHostItem item) && (item.State == state))
							{
								var previousDockHost = item.DockHost;
								if (previousDockHost != null)
								{
									// The first window must leave its current container before it
									// is restored from its breadcrumb. Otherwise it would still be
									// in the old place while it is being placed in the new one.
									this.RemoveWindowFromContainer(firstWindow);
									if (this.RestoreWindowFromBreadcrumbs(firstWindow, previousDockHost, state, null))
									{
										this.RemoveBreadcrumbs(firstWindow.UniqueId, null, firstWindow.DockHost);

										// Add the other windows next to the first one
										int windowIndex = 0;
										foreach (var window in windowArray)
										{
											if (window != firstWindow)
											{
												this.InsertWindowAtTarget(window, firstWindow, null, null, windowIndex);
												this.RemoveBreadcrumbs(window.UniqueId, null, window.DockHost);
											}
											windowIndex++;
										}
										return true;
									}
								}
							}
						}
					}

					// Make the sizing more accurate by considering the parent container
					var floatingSize = size;
					if (!floatingSize.HasValue)
					{
						var container = primaryWindow.ParentContainer;
						if ((container != null) && (container.Bounds.Width > 0) && (container.Bounds.Height > 0))
						{
							// A size is derived from the current container, but each side is at
							// least 100 unless the window's resolved maximum is smaller. A
							// container 80 wide with a maximum of 300 floats at 100 wide. With a
							// maximum of 60 it floats at 80, because the container width wins.
							floatingSize = new Size(
								Math.Max(Math.Min(100, primaryWindow.ContainerMaxSizeResolved.Width), container.Bounds.Width),
								Math.Max(Math.Min(100, primaryWindow.ContainerMaxSizeResolved.Height), container.Bounds.Height));
						}

						if (!floatingSize.HasValue)
							floatingSize = primaryWindow.GetDefaultFloatingSize();

						// Make sure there's always an extra frame
						if (isToolWindowGroup)
						{
							// Tool window groups get one extra unit of frame on every edge, so
							// 400x300 becomes 402x302. This only happens when the caller gave no
							// size.
							const double extraFrameSize = 1;
							floatingSize = new Size(floatingSize.Value.Width + (2 * extraFrameSize), floatingSize.Value.Height + (2 * extraFrameSize));
						}
					}

					// Create a floating dock host for the windows
					var floatingDockHost = this.dockSite.CreateFloatingDockHost();
					floatingDockHost.SetFloatingSize(floatingSize.Value);
					if (location.HasValue)
						floatingDockHost.SetFloatingLocation(location);
					this.InvalidateDockHost(floatingDockHost);
					var windowHost = this.dockSite.AddWindowHost(floatingDockHost, null, default, false);

					// Insert the windows
					if (isToolWindowGroup)
					{
						var toolWindowContainer = this.dockSite.CreateToolWindowContainer(floatingDockHost);
						floatingDockHost.Child = toolWindowContainer;
						foreach (var window in windowArray)
						{
							this.RemoveWindowFromContainer(window);
							toolWindowContainer.Windows.Add(window);
							this.RemoveBreadcrumbs(window.UniqueId, window.GetCurrentState(), floatingDockHost);
						}
					}
					else
					{
						var mdiHost = this.dockSite.MdiHost;
						// The MDI path needs a dock site MDI host, a workspace and a tabbed clone.
						// If any is missing, false is returned, but the floating dock host and
						// window host created above remain.
						if (mdiHost == null)
							return false;

						var workspace = this.dockSite.CreateWorkspace();
						if (workspace == null)
							return false;

						var tabbedMdiHost = mdiHost.CloneForFloatingDockHost() as TabbedMdiHost;
						if (tabbedMdiHost == null)
							return false;

						workspace.Content = tabbedMdiHost;
						floatingDockHost.Child = workspace;
						var tabbedMdiContainer = this.dockSite.CreateTabbedMdiContainer(floatingDockHost);
						tabbedMdiHost.Child = tabbedMdiContainer;
						foreach (var window in windowArray)
						{
							this.RemoveWindowFromContainer(window);
							tabbedMdiContainer.Windows.Add(window);
							this.RemoveBreadcrumbs(window.UniqueId, window.GetCurrentState(), floatingDockHost);
						}
					}

					// Show the window host
					bool sizeToContent = !size.HasValue && primaryWindow.SizeToContentModes.HasFlag(SizeToContentModes.Floating);
					windowHost.SetDockState(true, true, sizeToContent);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Outputs the resolved side of a tool window.
		/// </summary>
		/// <param name="toolWindow">The tool window to check the resolved side for.</param>
		/// <returns>
		/// The resolved side.
		/// </returns>
		private static Dock GetResolvedSideOfToolWindow(ToolWindow toolWindow)
		{
			return toolWindow.GetCurrentSide() ?? Dock.Right;
		}

		/// <summary>
		/// Gets the tool window container at the specified edge of a dock host.
		/// </summary>
		/// <param name="dockHost">The dock host.</param>
		/// <param name="side">The edge.</param>
		/// <returns>The <see cref="ToolWindowContainer"/> that was found, if any.</returns>
		private static ToolWindowContainer GetToolWindowContainerFor(DockHost dockHost, Dock side)
		{
			ToolWindowContainer result = null;
			if (dockHost == null)
				return result;

			var splitContainer = dockHost.Child as SplitContainer;
			if ((splitContainer != null) && splitContainer.CanHostToolWindows())
			{
				var orientation = ((side == Dock.Left) || (side == Dock.Right) ? Orientation.Horizontal : Orientation.Vertical);
				// When the root split runs the other way, the first nested split with the matching
				// orientation that can host tool windows is used. If there is none, the result is
				// null.
				if (splitContainer.Orientation != orientation)
					splitContainer = splitContainer.Children.OfType<SplitContainer>().FirstOrDefault(x => (x.Orientation == orientation) && x.CanHostToolWindows());
			}

			if (splitContainer == null)
				return result;

			if ((side == Dock.Left) || (side == Dock.Top))
			{
				// The scan walks from the requested edge through consecutive tool window
				// containers and stops at the first one with windows. If all of them are empty,
				// the innermost empty one is returned. The first non-container child ends the
				// scan, so containers beyond a document area are never picked.
				for (int index = 0; index < splitContainer.Children.Count; index++)
				{
					var toolWindowContainer = splitContainer.Children[index] as ToolWindowContainer;
					if (toolWindowContainer == null)
						break;

					result = toolWindowContainer;
					if (toolWindowContainer.Windows.Count != 0)
						break;
				}
			}
			else
			{
				for (int index = splitContainer.Children.Count - 1; index >= 0; index--)
				{
					var toolWindowContainer = splitContainer.Children[index] as ToolWindowContainer;
					if (toolWindowContainer == null)
						break;

					result = toolWindowContainer;
					if (toolWindowContainer.Windows.Count != 0)
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the unique IDs of the windows and breadcrumbs within a dock host.
		/// </summary>
		/// <param name="dockHost">The dock host.</param>
		/// <returns>The unique IDs.</returns>
		private static IEnumerable<Guid> GetWindowUniqueIds(DockHost dockHost)
		{
			if (dockHost == null)
				yield break;

			DockNode rootNode = null;
			if (dockHost.HasDeferredContent())
				rootNode = dockHost.GetDeferredContent();
			if (rootNode == null)
				rootNode = dockHost;

			if (rootNode is DockingWindow rootWindow)
			{
				yield return rootWindow.UniqueId;
				yield break;
			}

			foreach (var match in NodeSearch.FindNodes<DockingWindowContainerBase>(dockHost, null))
			{
				if (match == null)
					continue;

				DockNode containerNode = match.GetNode();
				var childNodes = containerNode?.ChildNodes;
				if (childNodes == null)
					continue;

				foreach (var childNode in childNodes)
				{
					if (childNode is DockingWindow window)
						yield return window.UniqueId;
					else if (childNode is BreadcrumbItem breadcrumb)
						yield return breadcrumb.UniqueId;
				}
			}
		}

		/// <summary>
		/// Flags the specified <see cref="DockHost"/> for verification when the operation completes.
		/// </summary>
		/// <param name="dockHost">The dock host.</param>
		private void InvalidateDockHost(DockHost dockHost)
		{
			if (dockHost == null)
				return;

			// Each host is flagged once per operation. VerifyInvalidatedDockHosts resets the flag
			// and empties the set.
			if (!this.invalidatedDockHosts.Contains(dockHost))
			{
				this.invalidatedDockHosts.Add(dockHost);
				dockHost.SetIsInvalidated(true);
			}
		}

		/// <summary>
		/// Remembers the state of a window before it is changed.
		/// </summary>
		/// <param name="window">The window.</param>
		private void TrackWindow(DockingWindow window)
		{
			if (window == null)
				return;

			// The first snapshot wins. Repeated tracking in one operation, for example in a nested
			// Close, keeps the state from before the whole operation, and the notifications
			// compare against that.
			if (!this.invalidatedWindowStates.ContainsKey(window))
				this.invalidatedWindowStates[window] = new WindowSnapshot(window);
		}

		/// <summary>
		/// Remembers the states of windows before they are changed.
		/// </summary>
		/// <param name="windows">The windows.</param>
		private void TrackWindows(IEnumerable<DockingWindow> windows)
		{
			if (windows == null)
				return;

			foreach (var window in windows)
			{
				this.TrackWindow(window);
			}
		}

		/// <summary>
		/// Moves a window to the specified target, falling back to its previous or default location.
		/// </summary>
		/// <param name="window">The window.</param>
		/// <param name="target">The target, if any.</param>
		/// <param name="state">The desired state, if any.</param>
		/// <param name="side">The desired side, if any.</param>
		/// <param name="windowIndex">The index within the target container.</param>
		private void InsertWindowAtTarget(DockingWindow window, DockTarget target, DockingWindowState? state, Dock? side, int windowIndex)
		{
			if (window == null)
				return;

			var resolvedState = state ?? window.GetCurrentState();
			var dockHostTarget = target as DockHost;

			if (window.IsCurrentlyOpen)
			{
				// When the state changes, keep the window in its current dock host
				if ((dockHostTarget == null) && (window.GetCurrentState() != resolvedState))
				{
					var currentDockHost = window.DockHost;
					if (currentDockHost != null)
					{
						if ((resolvedState == DockingWindowState.Document) && (currentDockHost.GetMdiHost() == null))
							dockHostTarget = this.dockSite.PrimaryDockHost;
						else
							dockHostTarget = currentDockHost;
					}
				}

				this.RemoveWindowFromContainer(window);
			}

			// Try inserting the window, then restoring it, and finally opening it at a default location
			if ((target == null) || !this.HandleInsertWindow(window, target, windowIndex))
			{
				if (!this.RestoreWindowFromBreadcrumbs(window, dockHostTarget, resolvedState, side))
					this.OpenWindow(window, dockHostTarget, resolvedState, side);
			}

			this.InvalidateDockHost(window.DockHost);
		}

		/// <summary>
		/// Cleans up the layout of all dock hosts.
		/// </summary>
		private void CleanUpDockHosts()
		{
			foreach (var dockHost in this.dockSite.GetDockHosts())
			{
				if (dockHost != null)
					this.CleanUpDockHost(dockHost);
			}
		}

		/// <summary>
		/// Removes empty containers from a dock host and collapses unnecessary split containers.
		/// </summary>
		/// <param name="dockHost">The dock host.</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void CleanUpDockHost(DockHost dockHost)
		{
			if (dockHost == null)
				return;

			// Left
			for (int index = dockHost.AutoHideLeftContainers.Count - 1; index >= 0; index--)
			{
				if (!dockHost.AutoHideLeftContainers[index].HasContent())
					dockHost.AutoHideLeftContainers.RemoveAt(index);
			}

			// Top
			for (int index = dockHost.AutoHideTopContainers.Count - 1; index >= 0; index--)
			{
				if (!dockHost.AutoHideTopContainers[index].HasContent())
					dockHost.AutoHideTopContainers.RemoveAt(index);
			}

			// Right
			for (int index = dockHost.AutoHideRightContainers.Count - 1; index >= 0; index--)
			{
				if (!dockHost.AutoHideRightContainers[index].HasContent())
					dockHost.AutoHideRightContainers.RemoveAt(index);
			}

			// Bottom
			for (int index = dockHost.AutoHideBottomContainers.Count - 1; index >= 0; index--)
			{
				if (!dockHost.AutoHideBottomContainers[index].HasContent())
					dockHost.AutoHideBottomContainers.RemoveAt(index);
			}

			var splitContainer = dockHost.Child as SplitContainer;
			if (splitContainer != null)
			{
				this.CleanUpSplitContainer(splitContainer);

				int childCount = splitContainer.Children.Count;
				// If cleaning leaves the root split empty, the host loses its child. A single
				// remaining child replaces the split directly.
				if (childCount == 0)
				{
					dockHost.Child = null;
				}
				else if (childCount == 1)
				{
					// Replace the split container with its only child
					var singleChild = splitContainer.Children[0];
					if (singleChild is DockablePanel panel)
					{
						if (splitContainer.Orientation == Orientation.Horizontal)
							panel.DockedSize = new Size(splitContainer.Bounds.Width, panel.DockedSize.Height);
						else
							panel.DockedSize = new Size(panel.DockedSize.Width, splitContainer.Bounds.Height);
					}

					// The child is detached from the split before it becomes the host child,
					// because a control can't have two parents.
					try
					{
						splitContainer.SetIsChangingChildren(true);
						splitContainer.Children.RemoveAt(0);
					}
					finally
					{
						splitContainer.SetIsChangingChildren(false);
					}
					dockHost.Child = singleChild;
				}
				return;
			}

			var toolWindowContainer = dockHost.Child as ToolWindowContainer;
			if (toolWindowContainer != null)
			{
				if (!toolWindowContainer.HasContent())
					dockHost.Child = null;
				return;
			}

			if (dockHost.Child is Workspace workspace)
				this.VerifyIntegrityOfWorkspace(workspace);
		}

		/// <summary>
		/// Removes empty containers from a split container and flattens nested split containers.
		/// </summary>
		/// <param name="splitContainer">The split container.</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void CleanUpSplitContainer(SplitContainer splitContainer)
		{
			if (splitContainer == null)
				return;

			// The loop walks backwards, so removing or inserting at the current index never shifts
			// a child that is still to be visited. Children spliced in at the current index sit
			// past the cursor and are not cleaned again.
			for (int index = splitContainer.Children.Count - 1; index >= 0; index--)
			{
				var child = splitContainer.Children[index];
				if (child is SplitContainer childSplitContainer)
				{
					this.CleanUpSplitContainer(childSplitContainer);

					int childCount = childSplitContainer.Children.Count;
					if (childCount == 0)
					{
						splitContainer.Children.RemoveAt(index);
					}
					else if (childCount == 1)
					{
						// Replace the nested split container with its only child
						var singleChild = childSplitContainer.Children[0];
						// A lone panel takes over the nested container's extent along the split
						// direction, so collapsing the container keeps the space it had.
						if (singleChild is DockablePanel panel)
						{
							if (childSplitContainer.Orientation == Orientation.Horizontal)
								panel.DockedSize = new Size(childSplitContainer.Bounds.Width, panel.DockedSize.Height);
							else
								panel.DockedSize = new Size(panel.DockedSize.Width, childSplitContainer.Bounds.Height);
						}

						// Each collection change is wrapped in the changing-children flag, and
						// try/finally clears the flag even if the removal throws.
						try
						{
							splitContainer.SetIsChangingChildren(true);
							splitContainer.Children.RemoveAt(index);
						}
						finally
						{
							splitContainer.SetIsChangingChildren(false);
						}

						try
						{
							childSplitContainer.SetIsChangingChildren(true);
							childSplitContainer.Children.RemoveAt(0);
						}
						finally
						{
							childSplitContainer.SetIsChangingChildren(false);
						}

						splitContainer.Children.Insert(index, singleChild);
					}
					else if (splitContainer.Orientation == childSplitContainer.Orientation)
					{
						// Move the children of a nested split container with the same orientation into the parent
						var grandChildren = childSplitContainer.Children.ToArray();
						try
						{
							splitContainer.SetIsChangingChildren(true);
							splitContainer.Children.RemoveAt(index);
						}
						finally
						{
							splitContainer.SetIsChangingChildren(false);
						}

						// Grandchildren go in at consecutive indexes from the removed container's
						// slot, keeping their order inside the parent.
						foreach (var grandChild in grandChildren)
						{
							try
							{
								childSplitContainer.SetIsChangingChildren(true);
								childSplitContainer.Children.Remove(grandChild);
							}
							finally
							{
								childSplitContainer.SetIsChangingChildren(false);
							}
							splitContainer.Children.Insert(index++, grandChild);
						}
					}
				}
				else if (child is ToolWindowContainer toolWindowContainer)
				{
					if (!toolWindowContainer.HasContent())
						splitContainer.Children.RemoveAt(index);
				}
				else if (child is TabbedMdiContainer tabbedMdiContainer)
				{
					if (!tabbedMdiContainer.HasContent())
						splitContainer.Children.RemoveAt(index);
				}
				else if (child is Workspace workspace)
				{
					this.VerifyIntegrityOfWorkspace(workspace);
				}
			}
		}

		/// <summary>
		/// Handles cleaning up empty tabbed MDI containers.
		/// </summary>
		/// <param name="tabbedMdiHost">The tabbed MDI host.</param>
		private void VerifyIntegrityOfTabbedMdiHost(TabbedMdiHost tabbedMdiHost)
		{
			if (tabbedMdiHost == null)
				return;

			var splitContainer = tabbedMdiHost.Child as SplitContainer;
			if (splitContainer == null)
			{
				var tabbedMdiContainer = tabbedMdiHost.Child as TabbedMdiContainer;
				if ((tabbedMdiContainer != null) && !tabbedMdiContainer.HasContent())
					tabbedMdiHost.Child = null;
				return;
			}

			this.CleanUpSplitContainer(splitContainer);

			int childCount = splitContainer.Children.Count;
			if (childCount == 0)
			{
				tabbedMdiHost.Child = null;
			}
			else if (childCount == 1)
			{
				// Replace the split container with its only child
				var singleChild = splitContainer.Children[0];
				if (singleChild is DockablePanel panel)
				{
					if (splitContainer.Orientation == Orientation.Horizontal)
						panel.DockedSize = new Size(splitContainer.Bounds.Width, panel.DockedSize.Height);
					else
						panel.DockedSize = new Size(panel.DockedSize.Width, splitContainer.Bounds.Height);
				}

				splitContainer.SetIsChangingChildren(true);
				splitContainer.Children.RemoveAt(0);
				splitContainer.SetIsChangingChildren(false);
				tabbedMdiHost.Child = singleChild;
			}
		}

		/// <summary>
		/// Verifies the integrity of the tabbed MDI host within a workspace.
		/// </summary>
		/// <param name="workspace">The workspace.</param>
		private void VerifyIntegrityOfWorkspace(Workspace workspace)
		{
			var mdiHost = workspace?.Content as TabbedMdiHost;
			if (mdiHost != null)
				this.VerifyIntegrityOfTabbedMdiHost(mdiHost);
		}

		/// <summary>
		/// Prepares the specified windows for opening.
		/// </summary>
		/// <param name="windows">The windows.</param>
		private void PrepareWindowsForOpening(IEnumerable<DockingWindow> windows)
		{
			if (windows != null)
			{
				foreach (var window in windows)
				{
					if (window != null)
						this.dockSite.PrepareWindowForOpening(window);
				}
			}

			this.dockSite.RaiseWindowsOpening(windows);
		}

		/// <summary>
		/// Raises notifications for tracked windows whose dock host changed.
		/// </summary>
		private void RaiseWindowDockHostChanges()
		{
			// A window is reported when its dock host differs from the one captured before the
			// operation.
			var windows = this.invalidatedWindowStates.Where(x => x.Key.DockHost != x.Value.GetDockHost()).Select(x => x.Key).ToArray();
			if (windows.Length != 0)
				this.dockSite.RaiseWindowsDockHostChanged(windows);
		}

		/// <summary>
		/// Raises notifications for tracked windows whose state changed.
		/// </summary>
		private void RaiseWindowStateChanges()
		{
			// A window is reported when its state differs from the one captured before the
			// operation.
			var windows = this.invalidatedWindowStates.Where(x => x.Key.GetCurrentState() != x.Value.GetState()).Select(x => x.Key).ToArray();
			if (windows.Length != 0)
				this.dockSite.RaiseWindowsStateChanged(windows);
		}

		/// <summary>
		/// Removes the breadcrumbs of tool windows, and optionally documents, from the layout.
		/// </summary>
		/// <param name="includeDocuments">A value indicating whether to include document breadcrumbs.</param>
		private void ClearBreadcrumbs(bool includeDocuments)
		{
			foreach (var match in NodeSearch.FindNodes<BreadcrumbItem>(this.dockSite, null))
			{
				var breadcrumb = match.GetNode();
				if (breadcrumb == null)
					continue;

				var window = this.dockSite.FindDockingWindow(breadcrumb.UniqueId);
				// When the window itself can't be found, the kind recorded for the ID decides
				// whether a tool breadcrumb is removed.
				bool isEligible = includeDocuments
					|| ((window != null) ? (window is ToolWindow) : this.dockSite.HasWindowOfKind(breadcrumb.UniqueId, DockingWindowItemKind.Tool));
				if (!isEligible)
					continue;

				if (match.GetParentNode() is DockHostItem item)
				{
					var itemDockHost = item.DockHost;
					if (itemDockHost != null)
						this.InvalidateDockHost(itemDockHost);
					item.RemoveBreadcrumbNode(breadcrumb);
				}
			}
		}

		/// <summary>
		/// Removes the breadcrumbs of a window from the layout.
		/// </summary>
		/// <param name="uniqueId">The unique ID of the window.</param>
		/// <param name="state">The state of the breadcrumbs to remove; otherwise, <see langword="null" /> to not filter the results by state.</param>
		/// <param name="dockHost">The dock host whose breadcrumbs are searched; otherwise, <see langword="null" /> to search the whole dock site.</param>
		private void RemoveBreadcrumbs(Guid uniqueId, DockingWindowState? state, DockHost dockHost)
		{
			IList<NodeMatch<BreadcrumbItem>> matches;
			if (dockHost != null)
			{
				// Breadcrumbs in the primary host are searched only there. Any other host searches
				// all floating hosts, so a window that reaches one floating host forgets its spots
				// in the others as well.
				if (dockHost.IsPrimaryDockHost())
					matches = NodeSearch.FindNodes<BreadcrumbItem>(dockHost, x => x.UniqueId == uniqueId);
				else
					matches = NodeSearch.FindNodesInRoots<BreadcrumbItem>(this.dockSite.FloatingDockHosts, x => x.UniqueId == uniqueId);
			}
			else
			{
				matches = NodeSearch.FindNodes<BreadcrumbItem>(this.dockSite, x => x.UniqueId == uniqueId);
			}

			foreach (var match in matches)
			{
				if (match.GetParentNode() is DockHostItem item)
				{
					// A null state matches every breadcrumb of the window. A given state removes
					// only the breadcrumbs of that state.
					if (state.HasValue && (item.State != state.Value))
						continue;

					var itemDockHost = item.DockHost;
					if (itemDockHost != null)
						this.InvalidateDockHost(itemDockHost);
					item.RemoveBreadcrumbNode(match.GetNode());
				}
			}
		}

		/// <summary>
		/// Removes a window from its parent container.
		/// </summary>
		/// <param name="window">The window.</param>
		private void RemoveWindowFromContainer(DockingWindow window)
		{
			if (window == null)
				return;

			var dockHost = window.DockHost;
			this.InvalidateDockHost(dockHost);

			switch (window.GetCurrentState())
			{
				case DockingWindowState.Docked:
				case DockingWindowState.AutoHide:
					if (window is ToolWindow toolWindow)
					{
						this.RemoveBreadcrumbs(window.UniqueId, window.GetCurrentState(), dockHost);

						// Close the auto-hide popup if it displays the window
						if ((window.GetCurrentState() == DockingWindowState.AutoHide) && (this.dockSite.AutoHidePopupToolWindow == window))
							this.dockSite.CloseAutoHidePopup(true);

						var toolWindowContainer = toolWindow.ParentToolWindowContainer;
						if (toolWindowContainer != null)
						{
							toolWindowContainer.RemoveToolWindow(toolWindow);
							toolWindowContainer.UpdateLayout();
						}
					}
					break;
				case DockingWindowState.Document:
					if (window.ParentDockContainer is IPanelNode panelNode)
					{
						var mdiHost = panelNode.MdiHost;
						if (mdiHost != null)
						{
							this.RemoveBreadcrumbs(window.UniqueId, window.GetCurrentState(), dockHost);
							mdiHost.Remove(window, true);
							(mdiHost as Layoutable)?.UpdateLayout();
						}
					}
					break;
			}

			window.SetCurrentValue(DockingWindow.IsHostedProperty, false);
		}

		/// <summary>
		/// Opens a window at its default location.
		/// </summary>
		/// <param name="window">The window to open.</param>
		/// <param name="targetDockHost">The target dock host, if any.</param>
		/// <param name="state">The state.</param>
		/// <param name="side">The side, if any.</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		private void OpenWindow(DockingWindow window, DockHost targetDockHost, DockingWindowState state, Dock? side)
		{
			bool hasTargetDockHost = (targetDockHost != null);

			// Before we get the default location for the opening window, we must be prepared in case there isn't a valid target DockHost
			if (targetDockHost == null)
			{
				// Try to find a primary DockHost
				targetDockHost = (state == DockingWindowState.Document ? this.dockSite.MdiDockHost : null) ?? this.dockSite.PrimaryDockHost;
			}

			if (targetDockHost == null)
			{
				// Force template application so that the primary DockHost can be retrieved
				this.dockSite.ApplyTemplate();
				targetDockHost = (state == DockingWindowState.Document ? this.dockSite.MdiDockHost : null) ?? this.dockSite.PrimaryDockHost;
			}

			// Ensure that a DockHost is available
			if (targetDockHost == null)
				throw new InvalidOperationException($"Cannot open windows since no target {nameof(DockHost)} was found.  This scenario could occur if the {nameof(DockSite)} hasn't yet been loaded, since a primary {nameof(DockHost)} is injected in its template.  Make sure all docking operations occur after the {nameof(DockSite)} has loaded.");

			// Get the default target
			var args = new DockingWindowDefaultLocationEventArgs(window, state);

			// Try to use grouping to locate other windows in same grouping name
			var windowGroupName = window.WindowGroupName;
			if (!string.IsNullOrEmpty(windowGroupName))
			{
				// A window with a group name opens next to the most recently active open window of
				// the same group and state.
				args.Target = NodeSearch.FindNodes<DockingWindow>(this.dockSite, x => (x != window) && x.IsCurrentlyOpen && (x.GetCurrentState() == state) && (x.WindowGroupName == windowGroupName))
					.OrderByDescending(x => x.GetNode().LastActiveDateTime)
					.Select(x => x.GetNode())
					.FirstOrDefault();
			}

			// A window that was floating floats again only when no explicit target host was given.
			args.ShouldFloat = !hasTargetDockHost && window.IsFloating;
			window.HandleOpeningDefaultLocation(args);

			// The arguments are rebuilt so the dock site handler sees the window, state, target
			// and side as changed by the window's own handler.
			args = new DockingWindowDefaultLocationEventArgs(args.Window ?? window, args.State) { ShouldFloat = args.ShouldFloat, Side = args.Side, Target = args.Target };
			this.dockSite.OnOpeningWindowsDefaultLocation(args);

			// Floating takes priority over target and side
			if (args.ShouldFloat)
			{
				if (window is ToolWindow)
				{
					var resolvedState = args.State;
					if ((resolvedState == DockingWindowState.Docked) || (resolvedState == DockingWindowState.AutoHide))
					{
						if (this.FloatWindows(new SetterCollection<DockingWindow>(window), args.FloatingLocation, null, true))
							return;
					}
				}

				// Float if a tabbed MDI host is available
				if (this.dockSite.MdiHost is TabbedMdiHost)
				{
					if (this.FloatWindows(new SetterCollection<DockingWindow>(window), args.FloatingLocation, null, false))
						return;
				}
			}

			// Open the window at the target if it has a matching state
			var windowTarget = args.Target;
			// A target is used only when its state for the side matches the requested state.
			// Otherwise the default placement below applies.
			if ((windowTarget != null) && (windowTarget.GetState(args.Side) == state))
			{
				if (args.Side.HasValue)
				{
					if (this.InsertWindowAtDockSiteTarget(window, windowTarget, args.Side.Value))
						return;
				}
				else if (this.HandleInsertWindow(window, windowTarget, 0))
				{
					return;
				}
			}

			if (state == DockingWindowState.Document)
			{
				// Get the best spot to open it in
				var mdiHost = targetDockHost.GetMdiHost() ?? this.dockSite.PrimaryDockHost?.GetMdiHost();
				if (mdiHost != null)
				{
					RequestDockHostLayout(mdiHost.DockHost);
					if (mdiHost.RestoreToDefaultLocation(window))
					{
						this.InvalidateDockHost(mdiHost.DockHost);
						return;
					}
				}
				else
				{
					throw new InvalidOperationException("Cannot place windows in MDI since no MDI host (TabbedMdiHost, StandardMdiHost, etc.) was located as the direct child of the DockSite's Workspace.");
				}
			}
			else if (window is ToolWindow toolWindow)
			{
				// Figure out the edge of the dock host
				var resolvedSide = side ?? args.Side ?? toolWindow.DefaultDockSide;
				RequestDockHostLayout(targetDockHost);

				if (state == DockingWindowState.AutoHide)
				{
					var autoHideContainers = targetDockHost.GetAutoHideContainers(resolvedSide);
					if (autoHideContainers != null)
					{
						// Create an auto-hide container at the target edge with the window in it
						var newToolWindowContainer = this.dockSite.CreateToolWindowContainer(targetDockHost);
						newToolWindowContainer.State = DockingWindowState.AutoHide;
						newToolWindowContainer.Windows.Add(toolWindow);
						autoHideContainers.Add(newToolWindowContainer);
						this.InvalidateDockHost(targetDockHost);
						return;
					}
				}
				else
				{
					// Attach it as a tab to an existing container if possible
					if (toolWindow.CanAttachResolved)
					{
						var toolWindowContainer = GetToolWindowContainerFor(targetDockHost, resolvedSide);
						if ((toolWindowContainer != null) && this.HandleInsertWindow(window, toolWindowContainer, 0))
							return;
					}

					// Otherwise, insert it alone at the edge
					this.InsertWindowAtDockSiteTarget(toolWindow, targetDockHost, resolvedSide);
				}
			}
		}

		/// <summary>
		/// Restores a window to a location that is remembered by a breadcrumb.
		/// </summary>
		/// <param name="window">The window.</param>
		/// <param name="dockHost">The dock host whose breadcrumbs are used; otherwise, <see langword="null" /> to use any.</param>
		/// <param name="state">The state.</param>
		/// <param name="side">The side, if any.</param>
		/// <returns>A value indicating whether the window was restored.</returns>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private bool RestoreWindowFromBreadcrumbs(DockingWindow window, DockHost dockHost, DockingWindowState state, Dock? side)
		{
			bool result = false;
			if (window != null)
			{
				var uniqueId = window.UniqueId;
				var matches = NodeSearch.FindNodes<BreadcrumbItem>(this.dockSite, x => x.UniqueId == uniqueId);

				// Only use the breadcrumbs within the dock host
				if ((dockHost != null) && matches.Any())
				{
					// Breadcrumbs owned by panels in other dock hosts are dropped when a host is
					// given. The loop runs backwards so RemoveAt keeps the remaining indexes
					// valid.
					for (int index = matches.Count - 1; index >= 0; index--)
					{
						if ((matches[index].GetParentNode() is DockablePanel panel) && (panel.DockHost != dockHost))
							matches.RemoveAt(index);
					}
				}

				foreach (var match in matches)
				{
					if (match.GetParentNode() is ToolWindowContainer toolWindowContainer)
					{
						if (toolWindowContainer.State == state)
						{
							var containerDockHost = toolWindowContainer.DockHost;
							if (containerDockHost != null)
								this.InvalidateDockHost(containerDockHost);

							// Only the first matching breadcrumb restores the window. For
							// auto-hide, a requested side must also match the container's side.
							if (!result && (window is ToolWindow toolWindow)
								&& (!side.HasValue || (state != DockingWindowState.AutoHide) || (toolWindowContainer.GetSide() == side)))
							{
								result = toolWindowContainer.RestoreWindow(match.GetNode(), toolWindow);
								RequestDockHostLayout(containerDockHost);
								continue;
							}

							// Remove the other breadcrumbs
							if ((state != DockingWindowState.Docked) || (containerDockHost == null) || containerDockHost.IsFloatingDockHost())
								toolWindowContainer.RemoveBreadcrumbNode(match.GetNode());
						}
					}
					else if (state == DockingWindowState.Document)
					{
						if (match.GetParentNode() is TabbedMdiContainer tabbedMdiContainer)
						{
							var mdiContainerDockHost = tabbedMdiContainer.DockHost;
							// Document breadcrumbs follow the same rule: the first one in a hosted
							// container restores the window and the others are removed.
							if (!result && (mdiContainerDockHost != null))
							{
								this.InvalidateDockHost(mdiContainerDockHost);
								result = tabbedMdiContainer.RestoreWindow(match.GetNode(), window);
								RequestDockHostLayout(mdiContainerDockHost);
							}
							else
							{
								tabbedMdiContainer.RemoveBreadcrumbNode(match.GetNode());
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Verifies the dock hosts that were invalidated during the operation.
		/// </summary>
		private void VerifyInvalidatedDockHosts()
		{
			// Every host touched during the operation is refreshed once here. Hosts with deferred
			// content keep their children as they are, because that content is still held for a
			// drag.
			foreach (var dockHost in this.invalidatedDockHosts)
			{
				dockHost.SetIsInvalidated(false);
				if (!dockHost.IsUpdateSuppressed())
					dockHost.UpdateIsEmpty();

				dockHost.GetMdiHost()?.NotifyDockHostInvalidated();

				if (!dockHost.HasDeferredContent())
					dockHost.UpdateChildren();
				dockHost.UpdateVisualState();

				if (dockHost.IsHostedInWindow())
					dockHost.SetIsMeasureInvalid(true);
			}
			this.invalidatedDockHosts.Clear();
		}

		/// <summary>
		/// Updates the resolved properties of the tracked windows.
		/// </summary>
		private void UpdateTrackedWindows()
		{
			foreach (var pair in this.invalidatedWindowStates)
			{
				var window = pair.Key;
				window.UpdateCanAttachResolved();
				window.UpdateCanDockResolved();
				window.UpdateCanDragTabResolved();
				window.UpdateResolvedValues();

				// Closed windows can't be active
				if (!window.IsCurrentlyOpen && window.IsActive)
					window.SetCurrentValue(DockingWindow.IsActiveProperty, false);
			}
		}

		/// <summary>
		/// Makes the active window the primary document when it is an open document.
		/// </summary>
		private void VerifyIntegrityOfPrimaryDocument()
		{
			var activeWindow = this.dockSite.ActiveWindow;
			// An open active document always becomes the primary document.
			if ((activeWindow != null) && (this.dockSite.PrimaryDocument != activeWindow) && activeWindow.IsCurrentlyOpen && (activeWindow.GetCurrentState() == DockingWindowState.Document))
				this.dockSite.PrimaryDocument = activeWindow;
		}

		/// <summary>
		/// Shows the specified window, opening it if necessary.
		/// </summary>
		/// <param name="window">The window.</param>
		/// <param name="activate">A value indicating whether to activate the window.</param>
		public void ShowWindow(DockingWindow window, bool activate)
		{
			if (window == null)
				return;

			this.TrackWindow(window);

			bool wasOpen = window.IsCurrentlyOpen;
			if (wasOpen)
			{
				if (window.DockHost?.IsHostedInWindow() ?? false)
					RequestDockHostLayout(window.DockHost);
			}
			else
			{
				this.PrepareWindowsForOpening(new SetterCollection<DockingWindow>(window));
				this.InsertWindowAtTarget(window, null, null, null, 0);
				this.dockSite.RaiseWindowsOpened(new SetterCollection<DockingWindow>(window));
			}

			if (activate)
				this.dockSite.ActiveWindow = window;
			ActivateSelectedWindowAndFocus(window, activate);

			// Completing is skipped when the window was already open, because only activation
			// changed.
			if (!wasOpen)
				this.CompleteOperation();
		}

		/// <summary>
		/// Auto-hides the specified tool windows.
		/// </summary>
		/// <param name="windows">The tool windows.</param>
		/// <param name="side">The side, if any.</param>
		public void AutoHideToolWindows(IEnumerable<ToolWindow> windows, Dock? side)
		{
			if (windows == null)
				return;

			var windowArray = windows.ToArray();
			var firstWindow = windowArray.FirstOrDefault();
			if (firstWindow == null)
				return;

			var args = new DockingWindowsAutoHidingEventArgs(windowArray) { Side = side ?? GetResolvedSideOfToolWindow(firstWindow) };
			this.dockSite.RaiseWindowsAutoHiding(args);
			var resolvedSide = args.Side;
			if (args.Cancel)
				return;

			this.TrackWindows(windowArray);

			var closedWindows = windowArray.Where(x => !x.IsCurrentlyOpen).ToArray();
			if (closedWindows.Length != 0)
				this.PrepareWindowsForOpening(closedWindows);

			ToolWindow lastInsertedWindow = null;
			int windowIndex = 0;
			foreach (var window in windowArray)
			{
				// Skip windows already auto-hidden at the side
				var toolWindowContainer = window.ParentToolWindowContainer;
				// Windows already in a container at the resolved side are skipped.
				if ((toolWindowContainer != null) && (toolWindowContainer.GetSide() == resolvedSide))
					continue;

				if (window.IsActive)
					this.ActivateAlternateWindow(window, windowArray);

				if (lastInsertedWindow == null)
				{
					this.InsertWindowAtTarget(window, null, DockingWindowState.AutoHide, resolvedSide, 0);
					// Windows after the first are auto-hidden beside it in the same container and
					// order.
					windowIndex = window.GetIndexInContainer() + 1;
					lastInsertedWindow = window;
				}
				else
				{
					this.InsertWindowAtTarget(window, lastInsertedWindow, DockingWindowState.AutoHide, resolvedSide, windowIndex++);
				}
			}

			if (closedWindows.Length != 0)
				this.dockSite.RaiseWindowsOpened(closedWindows);

			this.CompleteOperation();
		}

		/// <summary>
		/// Auto-hides the specified tool window.
		/// </summary>
		/// <param name="window">The tool window.</param>
		/// <param name="side">The side, if any.</param>
		public void AutoHideToolWindow(ToolWindow window, Dock? side)
		{
			if (window == null)
				return;

			var args = new DockingWindowsAutoHidingEventArgs(new SetterCollection<DockingWindow>(window)) { Side = side ?? GetResolvedSideOfToolWindow(window) };
			this.dockSite.RaiseWindowsAutoHiding(args);
			var resolvedSide = args.Side;
			if (args.Cancel)
				return;

			// Quit if already auto-hidden at the side
			var toolWindowContainer = window.ParentToolWindowContainer;
			if ((toolWindowContainer != null) && (toolWindowContainer.GetSide() == resolvedSide))
				return;

			this.TrackWindow(window);

			bool wasOpen = window.IsCurrentlyOpen;
			if (!wasOpen)
				this.PrepareWindowsForOpening(new SetterCollection<DockingWindow>(window));

			if (window.IsActive)
				this.ActivateWindowIfActive(window);

			this.InsertWindowAtTarget(window, null, DockingWindowState.AutoHide, resolvedSide, 0);

			if (!wasOpen)
				this.dockSite.RaiseWindowsOpened(new SetterCollection<DockingWindow>(window));

			this.CompleteOperation();
		}

		/// <summary>
		/// Moves all documents of each tabbed MDI host into a single tabbed container.
		/// </summary>
		public void ArrangeDocumentsInMdi()
		{
			foreach (var dockHost in this.dockSite.GetDockHosts())
			{
				var tabbedMdiHost = dockHost?.GetMdiHost() as TabbedMdiHost;
				if (tabbedMdiHost == null)
					continue;

				var documents = tabbedMdiHost.GetDocuments().OrderByDescending(x => x.LastActiveDateTime).ToArray();
				if (documents.Length > 1)
				{
					var primaryWindow = tabbedMdiHost.PrimaryWindow;
					bool activate = (primaryWindow != null) && ((this.dockSite.ActiveWindow == primaryWindow) || QuaneniaSoftware.UI.Avalonia.Controls.VisualExtensions.IsFocusWithin(primaryWindow));

					foreach (var document in documents)
					{
						this.ActivateAlternateWindow(document, documents);
						this.RemoveWindowFromContainer(document);
					}

					var tabbedMdiContainer = tabbedMdiHost.Child as TabbedMdiContainer;
					if (tabbedMdiContainer == null)
					{
						tabbedMdiContainer = this.dockSite.CreateTabbedMdiContainer(dockHost);
						tabbedMdiHost.Child = tabbedMdiContainer;
					}

					foreach (var document in documents)
					{
						tabbedMdiContainer.Windows.Add(document);
					}

					if (primaryWindow != null)
						ActivateSelectedWindowAndFocus(primaryWindow, activate);

					this.CompleteOperation();
				}
			}
		}

		/// <summary>
		/// Moves the windows of an MDI host to another MDI host, or closes them when there is none.
		/// </summary>
		/// <param name="dockHost">The dock host of the new MDI host.</param>
		/// <param name="sourceMdiHost">The MDI host whose windows are moved.</param>
		/// <param name="targetMdiHost">The MDI host that receives the windows.</param>
		public void MoveWindowsToHost(DockHost dockHost, IWindowNode sourceMdiHost, IWindowNode targetMdiHost)
		{
			// The target MDI host is bound to the given host, or else to the source's host, before
			// any windows move.
			if (targetMdiHost != null)
				targetMdiHost.DockHost = dockHost ?? sourceMdiHost?.DockHost;

			if (sourceMdiHost == null)
				return;

			var windows = NodeSearch.FindNodes<DockingWindow>(sourceMdiHost, null).Select(x => x.GetNode()).OrderByDescending(x => x.LastActiveDateTime).ToArray();
			this.TrackWindows(windows);

			var primaryWindow = sourceMdiHost.PrimaryWindow;
			bool activate = (primaryWindow != null) && ((this.dockSite.ActiveWindow == primaryWindow) || QuaneniaSoftware.UI.Avalonia.Controls.VisualExtensions.IsFocusWithin(primaryWindow));
			if (activate)
				sourceMdiHost.DockHost?.Focus(NavigationMethod.Unspecified, KeyModifiers.None);

			if (targetMdiHost != null)
			{
				foreach (var window in windows)
				{
					sourceMdiHost.Remove(window, false);
				}
				targetMdiHost.AddRange(windows);

				if (primaryWindow != null)
					ActivateSelectedWindowAndFocus(primaryWindow, activate);
			}
			else
			{
				// Without a target, the windows are force-closed and documents may be destroyed.
				this.Close(windows, CloseReason.Reset, true, true);
			}

			sourceMdiHost.DockHost = null;
			this.CompleteOperation();
		}

		/// <summary>
		/// Closes all tool windows, and optionally all documents.
		/// </summary>
		/// <param name="includeDocuments">A value indicating whether to close documents too.</param>
		/// <param name="allowDocumentDestroy">A value indicating whether to permanently close the documents.</param>
		public void CloseAllWindows(bool includeDocuments, bool allowDocumentDestroy)
		{
			// The lists are copied so closing can't change the collection being iterated.
			var windows = new List<DockingWindow>(this.dockSite.ToolWindows);
			if (includeDocuments)
				windows.AddRange(this.dockSite.DocumentWindows);

			this.TrackWindows(windows);
			this.Close(windows, CloseReason.Reset, true, allowDocumentDestroy);
			this.ClearBreadcrumbs(includeDocuments);
			this.CompleteOperation();
		}

		/// <summary>
		/// Closes the specified windows.
		/// </summary>
		/// <param name="windows">The windows.</param>
		/// <param name="closeReason">The reason for closing.</param>
		/// <param name="force">A value indicating whether to close the windows even if the closing was canceled.</param>
		/// <param name="allowDocumentDestroy">A value indicating whether to permanently close the documents.</param>
		/// <returns>A value indicating whether the windows were closed.</returns>
		public bool Close(IEnumerable<DockingWindow> windows, CloseReason closeReason, bool force, bool allowDocumentDestroy)
		{
			bool result = true;
			if (windows != null)
			{
				this.TrackWindows(windows);
				result = this.HandleRemoveWindows(windows, closeReason, force, allowDocumentDestroy);
				if (result)
				{
					// Move the focus away from an empty floating dock host
					var focusedDockHost = FocusNavigation.GetFocusedElement(this.dockSite) as DockHost;
					if ((focusedDockHost != null) && focusedDockHost.IsFloatingDockHost() && focusedDockHost.IsEmpty)
					{
						var primaryDockHost = this.dockSite.PrimaryDockHost;
						if (primaryDockHost != null)
							FocusNavigation.FocusInto(primaryDockHost);
					}
				}

				this.CompleteOperation();
			}
			return result;
		}

		/// <summary>
		/// Closes the specified window.
		/// </summary>
		/// <param name="window">The window.</param>
		/// <param name="closeReason">The reason for closing.</param>
		/// <param name="force">A value indicating whether to close the window even if the closing was canceled.</param>
		/// <param name="allowDocumentDestroy">A value indicating whether to permanently close the document.</param>
		/// <returns>A value indicating whether the window was closed.</returns>
		public bool Close(DockingWindow window, CloseReason closeReason, bool force, bool allowDocumentDestroy)
		{
			bool result = false;
			if (window != null)
			{
				this.TrackWindow(window);
				result = this.HandleRemoveWindows(new SetterCollection<DockingWindow>(window), closeReason, force, allowDocumentDestroy);
				this.CompleteOperation();
			}
			return result;
		}

		/// <summary>
		/// Moves the activation to another window when the specified window is active.
		/// </summary>
		/// <param name="window">The window.</param>
		public void ActivateWindowIfActive(DockingWindow window)
		{
			if (window == null)
				return;

			this.ActivateAlternateWindow(window, null);
		}

		/// <summary>
		/// Closes the specified window and removes it from the dock site.
		/// </summary>
		/// <param name="window">The window.</param>
		public void CloseWindowAndNotify(DockingWindow window)
		{
			if (window == null)
				return;

			this.TrackWindow(window);
			this.HandleRemoveWindows(new SetterCollection<DockingWindow>(window), CloseReason.Destroyed, true, false);
			this.ClearDockSiteReference(window);
			this.CompleteOperation();
		}

		/// <summary>
		/// Moves the windows of a dock host to the specified target.
		/// </summary>
		/// <param name="dockHost">The source dock host.</param>
		/// <param name="target">The target.</param>
		/// <param name="side">The side of the target; otherwise, <see langword="null" /> to attach the windows to the target.</param>
		/// <returns>A value indicating whether the windows were moved.</returns>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public bool DockWindowsToTarget(DockHost dockHost, DockTarget target, Dock? side)
		{
			if ((dockHost == null) || (target == null))
				return false;

			DockNode rootNode = dockHost.GetDeferredContent();
			if (rootNode == null)
				rootNode = dockHost.Child as DockablePanel;
			if (rootNode == null)
				return false;

			if (!side.HasValue)
			{
				var matches = NodeSearch.FindNodes<DockingWindow>(dockHost, null);
				if ((matches != null) && matches.Any())
				{
					var windows = matches.Select(x => x.GetNode());
					this.TrackWindows(windows);
					// Attaching drops any deferred content first, so the factory can't move the
					// windows a second time.
					if (dockHost.HasDeferredContent())
					{
						dockHost.SetDeferredContent(null);
						dockHost.DeferredContentFactory = null;
					}
					this.InvalidateDockHost(dockHost);
					this.FloatOrDockWindowGroup(windows, target.GetState(side), target);
					return true;
				}
			}
			else
			{
				var targetDockHost = target.DockHost;
				if ((targetDockHost != null) && (targetDockHost != dockHost))
				{
					var windows = NodeSearch.FindNodes<DockingWindow>(dockHost, null).Select(x => x.GetNode());
					this.TrackWindows(windows);

					var closedWindows = windows.Where(x => !x.IsCurrentlyOpen).ToArray();
					if (closedWindows.Length != 0)
						this.PrepareWindowsForOpening(closedWindows);

					var activeWindow = this.dockSite.ActiveWindow;
					bool isActiveWindowMoved = (activeWindow != null) && windows.Any(x => x == activeWindow);
					if (isActiveWindowMoved)
						FocusNavigation.TryFocus(targetDockHost);

					var state = target.GetState(side);
					// The IDs are read before anything moves, because the source host is empty
					// afterwards. They are used to clear stale breadcrumbs at the target.
					var uniqueIds = GetWindowUniqueIds(dockHost).ToArray();

					var toolWindowContainer = rootNode as ToolWindowContainer;
					if ((toolWindowContainer != null) && !dockHost.HasDeferredContent())
					{
						// Move the windows and breadcrumbs into a new tool window container
						var newToolWindowContainer = this.dockSite.CreateToolWindowContainer(targetDockHost);
						foreach (var childNode in ((DockNode)toolWindowContainer).ChildNodes.ToArray())
						{
							if (childNode is DockingWindow childWindow)
							{
								this.TrackWindow(childWindow);
								this.RemoveWindowFromContainer(childWindow);
								newToolWindowContainer.Windows.Add(childWindow);
								childWindow.UpdateResolvedValues();
							}
							else if (childNode is BreadcrumbItem breadcrumb)
							{
								toolWindowContainer.RemoveBreadcrumbNode(breadcrumb);
								// Breadcrumbs are copied into the new container so the moved
								// windows can still return to positions within the group.
								newToolWindowContainer.AddBreadcrumbNode(new BreadcrumbItem(breadcrumb));
							}
						}
						rootNode = newToolWindowContainer;
					}
					else
					{
						dockHost.SetIsChildChanging(true);
						dockHost.Child = null;
						dockHost.SetIsChildChanging(false);

						if (dockHost.HasDeferredContent())
						{
							dockHost.SetDeferredContent(null);
							if (dockHost.DeferredContentFactory != null)
							{
								// Deferred content is built by its factory directly for the target
								// host, since it was never placed in the source host.
								rootNode = dockHost.DeferredContentFactory(this, targetDockHost, true);
								dockHost.DeferredContentFactory = null;
							}
						}
					}

					foreach (var uniqueId in uniqueIds)
					{
						this.RemoveBreadcrumbs(uniqueId, state, targetDockHost);
					}

					this.InvalidateDockHost(dockHost);

					if (rootNode is DockingWindow rootWindow)
						this.InsertWindowAtDockSiteTarget(rootWindow, target, side.Value);
					else
						this.InsertNodeAtDockTarget(rootNode, target, side.Value);

					if (closedWindows.Length != 0)
						this.dockSite.RaiseWindowsOpened(closedWindows);

					if (isActiveWindowMoved)
						ActivateSelectedWindowAndFocus(activeWindow, true);

					this.CompleteOperation();
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Moves a group of windows to the specified state and target.
		/// </summary>
		/// <param name="windows">The windows.</param>
		/// <param name="state">The state.</param>
		/// <param name="target">The target, if any.</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public void FloatOrDockWindowGroup(IEnumerable<DockingWindow> windows, DockingWindowState state, DockTarget target)
		{
			if (windows == null)
				return;

			var windowArray = windows.ToArray();
			if (windowArray.Length == 0)
				return;

			this.TrackWindows(windowArray);

			// We need to add the windows in reverse order if the target requires it
			if ((target is DockTarget dockTarget) && dockTarget.RequiresReverseOrderInsertion)
				Array.Reverse(windowArray);

			var closedWindows = windowArray.Where(x => !x.IsCurrentlyOpen).ToArray();
			if (closedWindows.Length != 0)
				this.PrepareWindowsForOpening(closedWindows);

			// Determine the window to select afterward
			var activeWindow = this.dockSite.ActiveWindow;
			var selectedWindow = ((activeWindow != null) && windowArray.Contains(activeWindow) ? activeWindow : null);
			if (selectedWindow == null)
			{
				selectedWindow = windowArray.FirstOrDefault(x => x.IsSelected)
					?? windowArray.OrderByDescending(x => x.LastActiveDateTime).FirstOrDefault();
			}

			bool activate = false;
			if (selectedWindow != null)
			{
				activate = selectedWindow.IsActive;
				if (activate)
					this.ActivateAlternateWindow(selectedWindow, windowArray);
			}

			DockingWindow lastInsertedWindow = null;
			int windowIndex = 0;
			foreach (var window in windowArray)
			{
				if (window.IsCurrentlyOpen && (window.GetCurrentState() == state))
				{
					// Skip windows that are already in place
					var dockHost = window.DockHost;
					// Windows already in the requested state and in the primary host, or already
					// in the target container, are left where they are.
					if (((dockHost == null) || dockHost.IsPrimaryDockHost()) && ((target == null) || ReferenceEquals(window.ParentDockContainer, target)))
						continue;

					if (target == null)
						target = this.dockSite.PrimaryDockHost;
				}

				if (lastInsertedWindow == null)
				{
					var preferredSide = (window as ToolWindow)?.GetPreferredSide();
					this.InsertWindowAtTarget(window, target, state, preferredSide, 0);
					// The following windows go right after the first one at consecutive indexes,
					// so the group keeps its order at the destination.
					windowIndex = window.GetIndexInContainer() + 1;
					lastInsertedWindow = window;
				}
				else
				{
					this.InsertWindowAtTarget(window, lastInsertedWindow, state, null, windowIndex++);
				}
			}

			if (closedWindows.Length != 0)
				this.dockSite.RaiseWindowsOpened(closedWindows);

			if (selectedWindow != null)
				ActivateSelectedWindowAndFocus(selectedWindow, activate);

			this.CompleteOperation();
		}

		/// <summary>
		/// Docks a window at the specified side of a target.
		/// </summary>
		/// <param name="window">The window.</param>
		/// <param name="target">The target.</param>
		/// <param name="side">The side of the target.</param>
		/// <returns>A value indicating whether the window was docked.</returns>
		public bool DockWindowToTarget(DockingWindow window, DockTarget target, Dock side)
		{
			if (window == null)
				return false;

			var dockHost = target?.DockHost;
			if (dockHost == null)
				return false;

			this.TrackWindow(window);

			bool wasOpen = window.IsCurrentlyOpen;
			if (!wasOpen)
				this.PrepareWindowsForOpening(new SetterCollection<DockingWindow>(window));

			var activeWindow = this.dockSite.ActiveWindow;
			bool isActive = (activeWindow == window);
			if (isActive)
				FocusNavigation.TryFocus(dockHost);

			// Breadcrumbs for the target state in the target host are dropped first, so the new
			// placement isn't undone by a later restore.
			this.RemoveBreadcrumbs(window.UniqueId, target.GetState(side), dockHost);

			if (window.IsCurrentlyOpen)
			{
				var currentDockHost = window.DockHost;
				if (currentDockHost != null)
					this.InvalidateDockHost(currentDockHost);
				this.RemoveWindowFromContainer(window);
			}

			this.InsertWindowAtDockSiteTarget(window, target, side);

			if (!wasOpen)
				this.dockSite.RaiseWindowsOpened(new SetterCollection<DockingWindow>(window));

			if (isActive)
				ActivateSelectedWindowAndFocus(activeWindow, true);

			this.CompleteOperation();
			return true;
		}

		/// <summary>
		/// Moves a tool window to the specified state.
		/// </summary>
		/// <param name="window">The tool window.</param>
		/// <param name="state">The state.</param>
		/// <param name="target">The target, if any.</param>
		public void MoveToolWindow(ToolWindow window, DockingWindowState state, DockTarget target)
		{
			if (window == null)
				return;

			bool wasOpen = window.IsCurrentlyOpen;
			// A window already in the requested state is moved only when it sits in a floating
			// host, and then it goes to the primary host.
			if (wasOpen && (window.GetCurrentState() == state) && (target == null))
			{
				// Windows that are already in the state only move from floating dock hosts to the primary one
				var dockHost = window.DockHost;
				if ((dockHost == null) || dockHost.IsPrimaryDockHost())
					return;

				var layoutKind = dockHost.LayoutKind;
				if ((layoutKind != DockLayoutKind.Floating) && (layoutKind != DockLayoutKind.FloatingMdi))
					return;

				target = this.dockSite.PrimaryDockHost;
			}

			this.TrackWindow(window);
			if (!wasOpen)
				this.PrepareWindowsForOpening(new SetterCollection<DockingWindow>(window));

			bool isSelected = window.IsSelected;
			bool isActive = window.IsActive;
			if (isActive)
				this.ActivateWindowIfActive(window);

			this.InsertWindowAtTarget(window, target, state, window.GetPreferredSide(), 0);

			if (!wasOpen)
				this.dockSite.RaiseWindowsOpened(new SetterCollection<DockingWindow>(window));

			if (isSelected)
				ActivateSelectedWindowAndFocus(window, isActive);

			this.CompleteOperation();
		}

		/// <summary>
		/// Cleans up the dock hosts and clears the breadcrumbs of all containers.
		/// </summary>
		public void ClearDockHostContents()
		{
			this.CleanUpDockHosts();

			var matches = NodeSearch.FindNodes<DockingWindowContainerBase>(this.dockSite, null);
			if (matches == null)
				return;

			foreach (var match in matches)
			{
				match.GetNode().ClearBreadcrumbs();
			}
		}

		/// <summary>
		/// Floats the specified document.
		/// </summary>
		/// <param name="window">The document.</param>
		/// <param name="location">The floating location, if any.</param>
		/// <param name="size">The floating size, if any.</param>
		public void FloatDocument(DocumentWindow window, Point? location, Size? size)
		{
			var mdiHost = this.dockSite.MdiHost;
			if ((window == null) || !(mdiHost is TabbedMdiHost))
				return;

			this.TrackWindow(window);

			bool wasOpen = window.IsCurrentlyOpen;
			if (!wasOpen)
				this.PrepareWindowsForOpening(new SetterCollection<DockingWindow>(window));

			this.FloatWindows(new SetterCollection<DockingWindow>(window), location, size, false);

			if (!wasOpen)
				this.dockSite.RaiseWindowsOpened(new SetterCollection<DockingWindow>(window));

			ActivateSelectedWindowAndFocus(window, true);
			this.CompleteOperation();
		}

		/// <summary>
		/// Floats a group of windows together.
		/// </summary>
		/// <param name="windows">The windows.</param>
		/// <param name="location">The floating location, if any.</param>
		/// <param name="size">The floating size, if any.</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public void OpenWindowGroup(IEnumerable<DockingWindow> windows, Point? location, Size? size)
		{
			if (windows == null)
				return;

			var primaryWindow = windows.FirstOrDefault(x => x.IsSelected) ?? windows.FirstOrDefault();
			if (primaryWindow == null)
				return;

			// A single closed window that was last floating returns to its previous location
			if (!location.HasValue && !size.HasValue && !primaryWindow.IsCurrentlyOpen && (primaryWindow.GetCurrentState() == DockingWindowState.Docked) && (windows.Count() == 1))
			{
				var uniqueId = primaryWindow.UniqueId;
				foreach (var match in NodeSearch.FindNodes<BreadcrumbItem>(this.dockSite, x => x.UniqueId == uniqueId))
				{
					if ((match.GetParentNode() is DockHostItem item) && (item.State == DockingWindowState.Docked))
					{
						if (item.DockHost?.IsFloatingDockHost() ?? false)
						{
							this.AutoHideWindow(primaryWindow);
							return;
						}
					}
				}
			}

			bool isToolWindowGroup = windows.All(x => x is ToolWindow);
			// Mixed or document groups float only when the primary window is in a tabbed MDI
			// container.
			if (!isToolWindowGroup && !(primaryWindow.ParentContainer is TabbedMdiContainer))
				return;

			this.TrackWindows(windows);

			var closedWindows = windows.Where(x => !x.IsCurrentlyOpen).ToArray();
			if (closedWindows.Length != 0)
				this.PrepareWindowsForOpening(closedWindows);

			this.FloatWindows(windows, location, size, isToolWindowGroup);

			if (closedWindows.Length != 0)
				this.dockSite.RaiseWindowsOpened(closedWindows);

			ActivateSelectedWindowAndFocus(primaryWindow, true);
			this.CompleteOperation();
		}

		/// <summary>
		/// Detaches a tool window container into a floating dock host that is being dragged.
		/// </summary>
		/// <param name="toolWindowContainer">The tool window container.</param>
		/// <param name="offset">The offset of the pointer within the container.</param>
		/// <param name="pointerArgs">The pointer event arguments.</param>
		/// <param name="screenPosition">The screen position, if any.</param>
		public void DetachToolWindowContainer(ToolWindowContainer toolWindowContainer, Vector offset, PointerPressedEventArgs pointerArgs, PixelPoint? screenPosition)
		{
			if ((toolWindowContainer == null) || (toolWindowContainer.Windows.Count <= 0))
				return;

			// Dragging is deferred when the dock site asks for it or when a window can't float.
			// The windows then move only once the drag ends.
			bool isDeferred = this.dockSite.IsDeferredDragEnabled() || toolWindowContainer.Windows.Any(x => !x.CanFloatResolved);
			var selectedWindow = toolWindowContainer.SelectedWindow;
			var sourceDockHost = toolWindowContainer.DockHost;

			var floatingDockHost = this.dockSite.CreateFloatingDockHost();
			floatingDockHost.SetSourceDockHost(sourceDockHost);
			floatingDockHost.SetSourceState(toolWindowContainer.State);
			this.InvalidateDockHost(floatingDockHost);
			this.dockSite.AddWindowHost(floatingDockHost, toolWindowContainer, offset, isDeferred);

			if ((selectedWindow != null) && !isDeferred)
				this.ActivateAlternateWindow(selectedWindow, toolWindowContainer.Windows);

			// onlyRemove is used when a deferred drag ends without docking. The windows leave
			// their container and keep the floating size as their docked size, and the host child
			// is not set.
			Func<DockingManager, DockHost, bool, DockNode> moveWindows = (processor, targetDockHost, onlyRemove) =>
			{
				var newToolWindowContainer = this.dockSite.CreateToolWindowContainer(targetDockHost);
				if (!onlyRemove)
					targetDockHost.Child = newToolWindowContainer;

				foreach (var childNode in ((DockNode)toolWindowContainer).ChildNodes.ToArray())
				{
					if (childNode is DockingWindow window)
					{
						this.TrackWindow(window);
						processor.RemoveWindowFromContainer(window);
						if (onlyRemove && isDeferred)
							window.ContainerDockedSize = floatingDockHost.GetFloatingSize();
						newToolWindowContainer.Windows.Add(window);
						if (!onlyRemove)
							this.RemoveBreadcrumbs(window.UniqueId, window.GetCurrentState(), targetDockHost);
						window.UpdateResolvedValues();
					}
					else if (childNode is BreadcrumbItem breadcrumb)
					{
						toolWindowContainer.RemoveBreadcrumbNode(breadcrumb);
						newToolWindowContainer.AddBreadcrumbNode(new BreadcrumbItem(breadcrumb));
					}
				}

				if (selectedWindow != null)
					ActivateSelectedWindowAndFocus(selectedWindow, !isDeferred);

				return newToolWindowContainer;
			};

			if (isDeferred)
			{
				// Move the windows once the drag completes
				floatingDockHost.SetDeferredContent(toolWindowContainer);
				floatingDockHost.DeferredContentFactory = moveWindows;
			}
			else
			{
				moveWindows(this, floatingDockHost, false);
			}

			// The operation is completed before the drag starts, so the floating host is laid out
			// and verified when it begins to move.
			this.CompleteOperation();
			floatingDockHost.BeginDrag(Vector.Zero, pointerArgs, screenPosition);
		}

		/// <summary>
		/// Detaches a window into a floating dock host that is being dragged.
		/// </summary>
		/// <param name="dockingWindow">The window.</param>
		/// <param name="offset">The offset of the pointer within the window's container.</param>
		/// <param name="pointerArgs">The pointer event arguments.</param>
		/// <param name="screenPosition">The screen position, if any.</param>
		public void DetachDockingWindow(DockingWindow dockingWindow, Vector offset, PointerPressedEventArgs pointerArgs, PixelPoint? screenPosition)
		{
			if (dockingWindow == null)
				return;

			bool wasOpen = dockingWindow.IsCurrentlyOpen;
			// A window that was closed is always dragged deferred, and is opened only if the drag
			// places it.
			bool isDeferred = !wasOpen || this.dockSite.IsDeferredDragEnabled() || !dockingWindow.CanFloatResolved;

			DockHost sourceDockHost = null;
			Control sourceContainer = null;
			var parentContainer = dockingWindow.ParentDockContainer;
			if (parentContainer is ToolWindowContainer parentToolWindowContainer)
			{
				sourceContainer = parentToolWindowContainer;
				sourceDockHost = parentToolWindowContainer.DockHost;
			}
			else if (parentContainer is TabbedMdiContainer parentTabbedMdiContainer)
			{
				sourceContainer = parentTabbedMdiContainer;
				sourceDockHost = parentTabbedMdiContainer.DockHost;
			}

			if (sourceContainer == null)
				offset = (Vector)pointerArgs.GetPosition(this.dockSite);

			if (!isDeferred)
				this.ActivateWindowIfActive(dockingWindow);

			var floatingDockHost = this.dockSite.CreateFloatingDockHost();
			floatingDockHost.SetSourceDockHost(sourceDockHost);
			floatingDockHost.SetSourceState(dockingWindow.GetCurrentState());
			this.InvalidateDockHost(floatingDockHost);
			this.dockSite.AddWindowHost(floatingDockHost, sourceContainer, offset, isDeferred);

			Func<DockingManager, DockHost, bool, DockNode> moveWindow;
			var toolWindow = dockingWindow as ToolWindow;
			if (toolWindow != null)
			{
				moveWindow = (processor, targetDockHost, onlyRemove) =>
				{
					this.TrackWindow(dockingWindow);
					processor.RemoveWindowFromContainer(dockingWindow);
					if (onlyRemove)
					{
						if (isDeferred)
							dockingWindow.ContainerDockedSize = floatingDockHost.GetFloatingSize();
						return dockingWindow;
					}

					if (!wasOpen)
						this.PrepareWindowsForOpening(new SetterCollection<DockingWindow>(dockingWindow));

					var newToolWindowContainer = this.dockSite.CreateToolWindowContainer(targetDockHost);
					targetDockHost.Child = newToolWindowContainer;
					newToolWindowContainer.Windows.Add(toolWindow);
					this.RemoveBreadcrumbs(toolWindow.UniqueId, toolWindow.GetCurrentState(), targetDockHost);
					dockingWindow.UpdateResolvedValues();

					if (!wasOpen)
						this.dockSite.RaiseWindowsOpened(new SetterCollection<DockingWindow>(dockingWindow));
					return dockingWindow;
				};
			}
			else
			{
				moveWindow = (processor, targetDockHost, onlyRemove) =>
				{
					this.TrackWindow(dockingWindow);
					processor.RemoveWindowFromContainer(dockingWindow);

					var mdiHost = this.dockSite.MdiHost;
					if (onlyRemove || (mdiHost == null))
					{
						if (isDeferred)
							dockingWindow.ContainerDockedSize = floatingDockHost.GetFloatingSize();
						return dockingWindow;
					}

					var workspace = this.dockSite.CreateWorkspace();
					if (workspace == null)
						return dockingWindow;

					var tabbedMdiHost = mdiHost.CloneForFloatingDockHost() as TabbedMdiHost;
					if (tabbedMdiHost == null)
						return dockingWindow;

					if (!wasOpen)
						this.PrepareWindowsForOpening(new SetterCollection<DockingWindow>(dockingWindow));

					workspace.Content = tabbedMdiHost;
					targetDockHost.Child = workspace;
					var tabbedMdiContainer = this.dockSite.CreateTabbedMdiContainer(targetDockHost);
					tabbedMdiHost.Child = tabbedMdiContainer;
					tabbedMdiContainer.Windows.Add(dockingWindow);
					this.RemoveBreadcrumbs(dockingWindow.UniqueId, dockingWindow.GetCurrentState(), targetDockHost);
					dockingWindow.UpdateResolvedValues();

					if (!wasOpen)
						this.dockSite.RaiseWindowsOpened(new SetterCollection<DockingWindow>(dockingWindow));
					return dockingWindow;
				};
			}

			if (isDeferred)
			{
				// Move the window once the drag completes
				floatingDockHost.SetDeferredContent(dockingWindow);
				floatingDockHost.DeferredContentFactory = moveWindow;
			}
			else
			{
				moveWindow(this, floatingDockHost, false);
				FocusNavigation.FocusInto(dockingWindow);
			}

			this.CompleteOperation();
			floatingDockHost.BeginDrag(Vector.Zero, pointerArgs, screenPosition);
		}

		/// <summary>
		/// Floats the contents of a dock host in a new floating dock host.
		/// </summary>
		/// <param name="dockHost">The dock host.</param>
		/// <returns>A value indicating whether the contents were floated.</returns>
		public bool FloatDockHost(DockHost dockHost)
		{
			if (dockHost == null)
				return false;

			var windows = NodeSearch.FindNodes<DockingWindow>(dockHost, null).Select(x => x.GetNode());
			if (!windows.Any())
				return false;
			// Every window must be able to float, or nothing moves.
			if (!windows.All(this.CanFloatWindow))
				return false;

			this.InvalidateDockHost(dockHost);

			var floatingDockHost = this.dockSite.CreateFloatingDockHost();
			floatingDockHost.SetFloatingLocation(dockHost.GetFloatingLocation());
			floatingDockHost.SetFloatingSize(dockHost.GetFloatingSize());
			this.InvalidateDockHost(floatingDockHost);

			var windowHost = this.dockSite.AddWindowHost(floatingDockHost, null, default, false);
			dockHost.SetDeferredContent(null);
			var deferredContentFactory = dockHost.DeferredContentFactory;
			if (deferredContentFactory != null)
			{
				deferredContentFactory(this, floatingDockHost, false);
				dockHost.DeferredContentFactory = null;
			}
			windowHost.SetDockState(false, true, false);

			FocusNavigation.FocusInto(floatingDockHost);
			this.CompleteOperation();
			return true;
		}

		/// <summary>
		/// Moves a window to another index within its container.
		/// </summary>
		/// <param name="window">The window.</param>
		/// <param name="index">The new index.</param>
		/// <returns>A value indicating whether the window was moved.</returns>
		public bool MoveWindowInContainer(DockingWindow window, int index)
		{
			var parentContainer = window?.ParentContainer;
			if (parentContainer == null)
				return false;

			int currentIndex = parentContainer.WindowsCore.IndexOf(window);
			// Returns false without tracking or completing when the window isn't in its container
			// or is already at the index.
			if ((currentIndex == -1) || (currentIndex == index))
				return false;

			this.TrackWindow(window);

			bool isSelected = window.IsSelected;
			bool isActive = window.IsActive;
			if (isActive)
				window.DockHost?.Focus(NavigationMethod.Unspecified, KeyModifiers.None);

			// The window is removed before the insert, so the index is taken against the shortened
			// list. Moving index 1 of 4 to index 3 leaves 3 items, 3 >= 3 and the window is
			// appended. A negative index places it first.
			parentContainer.WindowsCore.RemoveAt(currentIndex);
			if (index >= parentContainer.WindowsCore.Count)
				parentContainer.WindowsCore.Add(window);
			else
				parentContainer.WindowsCore.Insert(Math.Max(index, 0), window);

			if (isSelected)
				ActivateSelectedWindowAndFocus(window, isActive);

			this.CompleteOperation();
			return true;
		}

		/// <summary>
		/// Moves a window into the MDI area at the specified target.
		/// </summary>
		/// <param name="window">The window.</param>
		/// <param name="target">The target, if any.</param>
		/// <returns>A value indicating whether the window was moved.</returns>
		public bool DockDocumentWindow(DockingWindow window, DockTarget target)
		{
			if (window == null)
				return false;

			var dockHost = (target as DockHost) ?? target?.DockHost;
			bool wasOpen = window.IsCurrentlyOpen;
			if (wasOpen && (window.GetCurrentState() == DockingWindowState.Document))
			{
				// A document already in a document state is not moved without a target, or when
				// the target is its own dock host.
				if ((target == null) || (ReferenceEquals(target, dockHost) && (window.DockHost == dockHost)))
					return false;
			}

			this.TrackWindow(window);
			if (!wasOpen)
				this.PrepareWindowsForOpening(new SetterCollection<DockingWindow>(window));

			bool isSelected = window.IsSelected;
			bool isActive = window.IsActive;
			if (isActive)
				this.ActivateWindowIfActive(window);

			this.InsertWindowAtTarget(window, target, DockingWindowState.Document, null, 0);

			if (!wasOpen)
				this.dockSite.RaiseWindowsOpened(new SetterCollection<DockingWindow>(window));

			if (isSelected)
				ActivateSelectedWindowAndFocus(window, isActive);

			this.CompleteOperation();
			return true;
		}

		/// <summary>
		/// Opens a closed window at its previous location.
		/// </summary>
		/// <param name="window">The window.</param>
		public void AutoHideWindow(DockingWindow window)
		{
			if (window == null)
				return;

			if (!window.IsCurrentlyOpen)
			{
				this.TrackWindow(window);
				this.PrepareWindowsForOpening(new SetterCollection<DockingWindow>(window));
				this.InsertWindowAtTarget(window, null, null, null, 0);
				this.dockSite.RaiseWindowsOpened(new SetterCollection<DockingWindow>(window));
			}

			this.CompleteOperation();
		}

		/// <summary>
		/// Restores the specified windows.
		/// </summary>
		/// <param name="windows">The windows.</param>
		/// <param name="preferredDockHost">The preferred dock host, if any.</param>
		/// <param name="state">The state, if any.</param>
		public void Restore(IEnumerable<DockingWindow> windows, DockHost preferredDockHost, DockingWindowState? state)
		{
			if (windows == null)
				return;

			var windowArray = windows.ToArray();
			if (windowArray.Length == 0)
				return;

			this.TrackWindows(windowArray);

			var closedWindows = windowArray.Where(x => !x.IsCurrentlyOpen).ToArray();
			if (closedWindows.Length != 0)
				this.PrepareWindowsForOpening(closedWindows);

			// Determine the window to select afterward
			var activeWindow = this.dockSite.ActiveWindow;
			var selectedWindow = ((activeWindow != null) && windowArray.Contains(activeWindow) ? activeWindow : null);
			if (selectedWindow == null)
				selectedWindow = windowArray.FirstOrDefault(x => x.IsSelected);

			bool activate = false;
			if (selectedWindow != null)
			{
				activate = selectedWindow.IsActive;
				if (activate)
					this.ActivateAlternateWindow(selectedWindow, windowArray);
			}

			DockingWindow lastInsertedWindow = null;
			int windowIndex = 0;
			foreach (var window in windowArray)
			{
				if (lastInsertedWindow == null)
				{
					this.InsertWindowAtTarget(window, preferredDockHost, state, null, 0);
					// Windows after the first follow it in their own container, keeping the given
					// order.
					windowIndex = window.GetIndexInContainer() + 1;
					lastInsertedWindow = window;
				}
				else
				{
					this.InsertWindowAtTarget(window, lastInsertedWindow, null, null, windowIndex++);
				}
			}

			if (closedWindows.Length != 0)
				this.dockSite.RaiseWindowsOpened(closedWindows);

			if (selectedWindow != null)
				ActivateSelectedWindowAndFocus(selectedWindow, activate);

			this.CompleteOperation();
		}

		/// <summary>
		/// Arranges the documents of each tabbed MDI host in a grid of tabbed containers.
		/// </summary>
		/// <param name="orientation">The orientation of the groups.</param>
		/// <param name="maxGroups">The maximum number of groups.</param>
		public void ArrangeDocumentsGrid(Orientation orientation, int maxGroups)
		{
			foreach (var dockHost in this.dockSite.GetDockHosts())
			{
				var tabbedMdiHost = dockHost?.GetMdiHost() as TabbedMdiHost;
				if (tabbedMdiHost == null)
					continue;

				var documents = tabbedMdiHost.GetDocuments();
				if (documents.Count > 1)
				{
					var primaryWindow = tabbedMdiHost.PrimaryWindow;
					bool activate = (primaryWindow != null) && ((this.dockSite.ActiveWindow == primaryWindow) || QuaneniaSoftware.UI.Avalonia.Controls.VisualExtensions.IsFocusWithin(primaryWindow));

					// All documents are pulled out first, and the others are passed as the ignore
					// list, so activation never jumps to a document that is about to be moved.
					foreach (var document in documents)
					{
						this.ActivateAlternateWindow(document, documents);
						this.RemoveWindowFromContainer(document);
					}

					// Determine the number of groups and the documents in each
					int groupCount = (int)Math.Max(1d, Math.Min((double)maxGroups, Math.Floor(Math.Sqrt(documents.Count))));
					int itemsPerGroup = (int)Math.Ceiling((double)documents.Count / groupCount);
					int remainder = (groupCount * itemsPerGroup) - documents.Count;
					var childOrientation = (orientation == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal);

					var rootSplitContainer = DockSite.CreateSplitContainer(dockHost, orientation);
					SplitContainer groupSplitContainer = null;
					tabbedMdiHost.Child = rootSplitContainer;

					int groupItemCount = 0;
					// A capacity of -1 makes the first document open the first group. Each later
					// group starts once the current one is full, and the spare slots are taken
					// from the earliest groups.
					int groupCapacity = -1;
					foreach (var document in documents)
					{
						if (groupItemCount >= groupCapacity)
						{
							groupSplitContainer = DockSite.CreateSplitContainer(dockHost, childOrientation);
							rootSplitContainer.Children.Add(groupSplitContainer);
							groupItemCount = 0;
							groupCapacity = itemsPerGroup - (remainder > 0 ? 1 : 0);
							if (remainder > 0)
								remainder--;
						}

						var tabbedMdiContainer = this.dockSite.CreateTabbedMdiContainer(dockHost);
						tabbedMdiContainer.Windows.Add(document);
						groupSplitContainer.Children.Add(tabbedMdiContainer);
						groupItemCount++;
					}

					rootSplitContainer.ApplyTemplate();

					if (primaryWindow != null)
						ActivateSelectedWindowAndFocus(primaryWindow, activate);

					this.CompleteOperation();
				}
			}
		}

		/// <summary>
		/// Determines whether the specified window is open in this dock site.
		/// </summary>
		/// <param name="window">The window.</param>
		/// <returns>
		/// <c>true</c> if the window is open in this dock site; otherwise, <c>false</c>.
		/// </returns>
		private bool IsOpenInDockSite(DockingWindow window)
		{
			if ((window == null) || !window.IsCurrentlyOpen)
				return false;

			var dockHost = window.DockHost;
			if (dockHost == null)
				return false;

			var windowDockSite = dockHost.DockSite;
			// A dock host without a dock site is treated as part of this one.
			if (windowDockSite == null)
				return true;

			return (windowDockSite == this.dockSite);
		}

		/// <summary>
		/// Determines whether the specified window can float from this dock site.
		/// </summary>
		/// <param name="window">The window.</param>
		/// <returns>
		/// <c>true</c> if the window can float; otherwise, <c>false</c>.
		/// </returns>
		private bool CanFloatWindow(DockingWindow window)
		{
			if (window.DockSite != this.dockSite)
				return false;

			return window.CanFloatResolved;
		}

		/// <summary>
		/// Captures the dock host and state of a window before an operation changes them.
		/// </summary>
		private class WindowSnapshot
		{
			/// <summary>
			/// The dock host and state are stored once at construction, so later changes to the
			/// window don't affect the comparison.
			/// </summary>
			private readonly DockHost dockHost;
			private readonly DockingWindowState state;

			/// <summary>
			/// Initializes a new instance of the <see cref="WindowSnapshot"/> class.
			/// </summary>
			/// <param name="window">The window.</param>
			/// <exception cref="ArgumentNullException">
			/// The <paramref name="window"/> argument is <see langword="null"/>.
			/// </exception>
			public WindowSnapshot(DockingWindow window)
			{
				if (window == null)
					throw new ArgumentNullException(nameof(window));

				this.dockHost = window.DockHost;
				this.state = window.GetCurrentState();
			}

			public DockHost GetDockHost() => this.dockHost;
			public DockingWindowState GetState() => this.state;
		}
	}
}
