using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using System;
using System.Linq;
using System.Threading.Tasks;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Avalonia.Threading;
using Avalonia.Automation.Peers;
using Avalonia.Controls.Primitives;
using Avalonia.Automation.Provider;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Provides helper methods for keyboard focus navigation.
	/// </summary>
	internal static class FocusNavigation
	{
		/// <summary>
		/// The highest value of the focus request counter before it starts over.
		/// </summary>
		private const int MaxStackCount = 1000000;

		/// <summary>
		/// Counts the focus requests, so that a deferred request can detect that a newer one was made.
		/// </summary>
		private static int stackCount;

		/// <summary>
		/// Returns an <see cref="InputElement"/> that is able to receive focus from the <see cref="InputElement"/> parameter.
		/// </summary>
		/// <param name="e">The <see cref="InputElement"/> to evaluate.</param>
		/// <returns>An <see cref="InputElement"/> that is able to receive focus from the <see cref="InputElement"/> parameter.</returns>
		private static InputElement? EnsureCanReceiveFocus(InputElement? e)
		{
			if (e == null)
				return null;

			// Only an item hosted in the panel of an items presenter is adjusted
			if (!(e.GetVisualParent() is Panel itemsHost)
				|| !(itemsHost.GetVisualParent() is ItemsPresenter itemsPresenter))
				return e;

			var itemsControl = itemsPresenter.FindAncestorOfType<ItemsControl>();
			if (itemsControl == null)
				return e;

			// An item that is not selected passes focus to its items control
			if (itemsControl is SelectingItemsControl)
			{
				// Focusing an unselected container would move focus away from the selection, so
				// the whole items control is focused instead.
				if (e is Control container
					&& !SelectingItemsControl.GetIsSelected(container))
					e = itemsControl;

				return e;
			}

			// Detect selecting item by automation
			try
			{
				// Controls that are not SelectingItemsControl are checked through their automation
				// selection provider; the active tab element replaces the item only when the item
				// is selected and that element belongs to the same control and is also selected.
				if (ControlAutomationPeer.CreatePeerForElement(itemsControl) is ISelectionProvider selectionProvider)
				{
					var selection = selectionProvider.GetSelection();
					if (selection != null)
					{
						var item = e as ContentControl;
						// An item container is compared by its content, since automation peers are
						// owned by the content rather than the container.
						var owner = item?.Content ?? e;

						if (Enumerable.Any<ControlAutomationPeer>(Enumerable.OfType<ControlAutomationPeer>(selection), x => x.Owner == owner)
							&& GetTabOnceActiveElement(itemsControl) is ContentControl contentControl
							&& contentControl != item
							&& ItemsControl.ItemsControlFromItemContainer(contentControl) == itemsControl
							&& Enumerable.Any<ControlAutomationPeer>(Enumerable.OfType<ControlAutomationPeer>(selection), x => x.Owner == contentControl.Content))
							e = contentControl;
					}
				}
			}
			catch { } // Not all systems will support the automation peers so simply use the default

			return e;
		}

		/// <summary>
		/// Gets the active tab element of the specified <see cref="Control"/>.
		/// </summary>
		/// <param name="control">The <see cref="Control"/> to evaluate</param>
		/// <returns>The active tab element or null</returns>
		private static Control? GetTabOnceActiveElement(Control? control)
		{
			if (control != null
				&& KeyboardNavigation.GetTabOnceActiveElement(control) is Control element)
				return element;

			return null;
		}

		/// <summary>
		/// Gets the element that should receive focus in a content control.
		/// </summary>
		/// <param name="e">The <see cref="InputElement"/> to evaluate.</param>
		/// <returns>A <see cref="InputElement"/>.</returns>
		private static InputElement GetFocusableSelf(InputElement e)
		{
			if (e is WindowControl windowControl)
			{
				if (windowControl.Content is InputElement windowContent)
					e = windowContent;
			}
			else if (e is ContentPresenter contentPresenter &&
				contentPresenter.Content is InputElement contentElement)
				e = contentElement;

			return e;
		}

		/// <summary>
		/// Moves keyboard focus into the specified element.
		/// </summary>
		/// <param name="targetElement">The <see cref="InputElement"/> to focus.</param>
		/// <returns><c>true</c> if the element got keyboard focus; otherwise, <c>false</c>.</returns>
		public static bool FocusInto(InputElement? targetElement)
		{
			return FocusInto(targetElement, null);
		}

		/// <summary>
		/// Moves keyboard focus into the specified element.
		/// </summary>
		/// <param name="targetElement">The <see cref="InputElement"/> to evaluate.</param>
		/// <param name="fallbackElement">A fallback element to focus when <paramref name="targetElement"/> cannot get focus.</param>
		/// <returns><c>true</c> if the element got keyboard focus; otherwise, <c>false</c>.</returns>
		private static bool FocusInto(InputElement? targetElement, InputElement? fallbackElement)
		{
			if (targetElement == null)
				throw new ArgumentNullException(nameof(targetElement));

			// A window control or content presenter is replaced by its content, so the checks
			// below look at what is actually shown.
			var element = GetFocusableSelf(targetElement);
			bool isFocused;

			if (element is DockingWindow dockingWindow)
			{
				isFocused = FocusIntoDockingWindow(dockingWindow);
			}
			else if (element is DockHost dockHost)
			{
				isFocused = FocusIntoDockHost(dockHost);
			}
			else
			{
				isFocused = FocusIntoOrRetryLater(element, fallbackElement);
			}

			// When the unwrapped content could not take focus, the wrapper itself is tried as long
			// as it is focusable, so a window or presenter with unfocusable content can still end
			// up focused.
			if (!isFocused
				&& element != targetElement
				&& targetElement.Focusable)
				isFocused = TryFocus(targetElement);

			return isFocused;
		}

		/// <summary>
		/// Moves keyboard focus into the specified <see cref="DockHost"/>.
		/// </summary>
		/// <param name="dockHost">The <see cref="DockHost"/> to evaluate.</param>
		/// <returns><c>true</c> if the dock host got keyboard focus; otherwise, <c>false</c>.</returns>
		private static bool FocusIntoDockHost(DockHost dockHost)
		{
			if (dockHost == null)
				throw new ArgumentNullException(nameof(dockHost));

			// Focus already inside the host counts as success, so the active pane is not changed.
			if (dockHost.IsFocusWithin())
				return true;

			var matches = NodeSearch.FindNodes<DockingWindow>(dockHost, null);
			// With no docking windows, the host gets no focus attempt and the result is false.
			if (matches == null)
				return false;

			// Of all docking windows in the host, the one with the latest LastActiveDateTime is
			// chosen, so focus returns to the most recently active pane.
			var dockingWindow = Enumerable.OrderByDescending(Enumerable.Select(matches, x => x.GetNode()), x => x.LastActiveDateTime).FirstOrDefault();

			return dockingWindow != null && FocusIntoDockingWindow(dockingWindow);
		}

		/// <summary>
		/// Moves keyboard focus into the specified <see cref="DockingWindow"/>.
		/// </summary>
		/// <param name="window">The <see cref="DockingWindow"/> to evaluate.</param>
		/// <returns><c>true</c> if the window got keyboard focus; otherwise, <c>false</c>.</returns>
		private static bool FocusIntoDockingWindow(DockingWindow window)
		{
			if (window == null)
				throw new ArgumentNullException(nameof(window));

			// Prefer the element that last had focus within the window
			if (window.LastFocusedElement is InputElement focusedElement
				&& focusedElement != window
				&& window.IsVisualAncestorOf(focusedElement))
			{
				// The stored element may be an unselected list item; it is remapped so focus lands
				// on the list or its selected item.
				var element = EnsureCanReceiveFocus(focusedElement);
				// A hidden element is passed over, and the window content or the window is tried
				// instead.
				if (element != null
					&& element.IsVisible)
					return FocusInto(element, window);
			}

			// The window is passed as fallback, so a failed attempt on the content can still focus
			// the window.
			if (window.Content is InputElement content)
				return FocusInto(content, window);

			return FocusIntoOrRetryLater(window, null);
		}

		/// <summary>
		/// Moves keyboard focus into the specified element, or queues a later attempt.
		/// </summary>
		/// <param name="targetElement">The <see cref="InputElement"/> to evaluate.</param>
		/// <param name="fallbackElement">A fallback element to focus when <paramref name="targetElement"/> cannot get focus.</param>
		/// <returns><c>true</c> if the element has keyboard focus; otherwise, <c>false</c>.</returns>
		private static bool FocusIntoOrRetryLater(InputElement? targetElement, InputElement? fallbackElement)
		{
			if (targetElement == null)
				throw new ArgumentNullException(nameof(targetElement));

			// The counter wraps to zero after passing MaxStackCount, so it never overflows; only
			// equality with a captured value matters, not its size.
			if (stackCount++ > MaxStackCount)
				stackCount = 0;

			// When focus cannot be placed now, a retry is queued and false is returned, so a false
			// result can still be followed by focus arriving later.
			if (targetElement.IsFocusWithin() || TryFocusWithin(targetElement))
				return true;

			// Captured after the increment so the deferred attempt can tell whether any later call
			// has bumped the counter since.
			var generation = stackCount;

			// Runs at Render priority, after pending layout, so elements just made visible or
			// attached can take focus; a newer request makes this one do nothing.
			Action updateLayoutAndTryFocus = () =>
			{
				// Do not proceed if this is no longer the most recent call
				if (generation == stackCount)
				{
					// Update layout so IsVisible is reliable
					targetElement.UpdateLayout();

					// The item is remapped again here because selection and layout may have
					// changed between queuing and running.
					InputElement? nextElement = EnsureCanReceiveFocus(targetElement);

					// Try the target element and, if that fails, the fallback element
					if (nextElement != null
						&& !TryFocusWithin(nextElement)
						&& fallbackElement != null)
					{
						// The fallback is tried only when the remapped target is non-null and
						// could not take focus; its result is ignored.
						TryFocusWithin(fallbackElement);
					}
				}
			};

			// The operation is not awaited, so callers get their answer before the retry runs.
			Dispatcher.UIThread.InvokeAsync(updateLayoutAndTryFocus, DispatcherPriority.Render);
			return false;
		}

		/// <summary>
		/// Attempts to focus the specified element, its active tab element or one of its descendants.
		/// </summary>
		/// <param name="targetElement">The <see cref="InputElement"/> to evaluate.</param>
		/// <returns><c>true</c> if focus was set; otherwise, <c>false</c>.</returns>
		private static bool TryFocusWithin(InputElement? targetElement)
		{
			if (targetElement == null)
				throw new ArgumentNullException(nameof(targetElement));

			// Use the simple approach
			if (targetElement.IsTabStop)
			{
				if (TryFocus(targetElement))
					return true;
			}

			var itemsControl = targetElement as ItemsControl;
			if (itemsControl != null)
			{
				var itemsControl_SelectedItem = GetTabOnceActiveElement(itemsControl);
				if (itemsControl_SelectedItem != null
					&& itemsControl_SelectedItem.IsTabStop)
				{
					if (TryFocus(itemsControl_SelectedItem))
					{
						return true;
					}
				}
			}

			var tabStopDescendant = targetElement.GetFirstTabStopVisualDescendant();
			if (tabStopDescendant != null)
			{
				if (TryFocus(tabStopDescendant))
				{
					return true;
				}
			}

			var focusableDescendant = targetElement.GetFirstFocusableVisualDescendant();
			if (focusableDescendant != null)
			{
				if (TryFocus(focusableDescendant))
				{
					return true;
				}
			}

			// A tab stop was already tried first, so it is not tried a second time.
			if (targetElement.IsTabStop)
				return false;

			return TryFocus(targetElement);
		}

		/// <summary>
		/// Gets the focused input element.
		/// </summary>
		/// <param name="e">A <see cref="Visual" /> on the window to find the focused element.</param>
		/// <returns>The <see cref="IInputElement" />, if any, that has focus.</returns>
		public static IInputElement? GetFocusedElement(Visual e)
		{
			var topLevel = TopLevel.GetTopLevel(e);
			return topLevel?.GetFocusedElement();
		}

		/// <summary>
		/// Gets the focused input element.
		/// </summary>
		/// <param name="e">A <see cref="Visual" /> on the window to find the focused element.</param>
		/// <returns>The <see cref="IInputElement" />, if any, that has focus.</returns>
		public static async Task<IInputElement?> GetFocusedElementAsync(Visual e)
		{
			// Reads focus on the UI thread, so it can be called from any thread.
			return await Dispatcher.UIThread.InvokeAsync(() => GetFocusedElement(e)).GetTask();
		}

		/// <summary>
		/// Sets the keyboard focus on the specified element.
		/// </summary>
		/// <param name="element">The element on which to set focus.</param>
		/// <returns>true if focus was successfully set; otherwise, false.</returns>
		public static bool TryFocus(InputElement element)
		{
			// Success also counts when Focus returns false but focus is already inside the
			// element, such as on a descendant.
			return element.Focus(NavigationMethod.Unspecified, KeyModifiers.None)
				|| element.IsKeyboardFocusWithin;
		}

		/// <summary>
		/// Updates the active state of a container when it gets or loses focus.
		/// </summary>
		/// <param name="container">The container being activated or deactivated.</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.ArgumentNullException..ctor(System.String)")]
		public static void UpdateDockActiveState(DockContainer container)
		{
			if (container == null)
				throw new ArgumentNullException(nameof(container));

			// get the container as an input element, since only input elements can have focus
			var containerWindow = container as InputElement;
			// A container with no dock host or no dock site updates its own IsActive instead of
			// going through the dock site.
			var dockSite = container.DockHost?.DockSite;

			// establish focus state
			bool hasFocus = containerWindow is not null && containerWindow.IsKeyboardFocusWithin;

			// update the DockSite's active container, or else the container's IsActive property
			if (dockSite is not null)
				dockSite.SetContainerActiveInternal(container, hasFocus);
			else
				container.IsActive = hasFocus;
		}
	}
}
