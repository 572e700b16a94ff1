/*
 * Tracks keyboard focus around bar controls so that focus can go back to where it was before a bar
 * took it. Each root bar control registers under its TopLevel. The first registration for a
 * TopLevel attaches a bubbling GotFocus handler, and removing the last one detaches it. The
 * handler keeps a weak reference to the latest focused element that is not recognized as bar, menu
 * or gallery UI. Restoring focus tries that element, then its nearest focusable logical ancestor,
 * and the overload that takes an element also closes open popups, menus and flyouts up the chain
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
    internal static class BarsFocusManager
    {
        /// <summary>
        /// Root bar controls grouped by TopLevel. A key exists only while its list is non-empty,
        /// and its presence means the GotFocus handler is attached to that TopLevel.
        /// </summary>
        private static Dictionary<TopLevel, IList<Control>> _rootBarControls = new Dictionary<TopLevel, IList<Control>>();
        /// <summary>
        /// Held weakly so that a remembered element can still be garbage collected; it is read only
        /// through PreviouslyFocusedElement.
        /// </summary>
        private static WeakReference? _previouslyFocusedElement;

#pragma warning disable
        private static readonly Logger logger = LoggerFactory.DefaultInstance.CreateLogger(typeof(BarsFocusManager));
#pragma warning restore

        /// <summary>
        /// Returns null when the control is null, is not attached to a TopLevel, or the TopLevel
        /// has no focus manager.
        /// </summary>
        public static IInputElement? GetFocusedElementInInputRoot(this Control control)
        {
            if (control != null)
            {
                var topLevel = TopLevel.GetTopLevel(control);
                if (topLevel is not null)
                {
                    var focusManager = topLevel.FocusManager;
                    return focusManager?.GetFocusedElement();
                }
            }
            return null;
        }

        /// <summary>
        /// True only when focus sits on an enabled BarPopupButtonBase or MenuItem. A null root, a
        /// missing focus manager or nothing focused all give false.
        /// </summary>
        public static bool IsFocusedOnActionableButtonOrMenuItem(IInputRoot inputRoot)
        {
            var focusElement = inputRoot?.FocusManager?.GetFocusedElement();
            if (focusElement is BarPopupButtonBase actionableButton)
                return actionableButton.IsEffectivelyEnabled;
            
            if (focusElement is MenuItem menuItem)
                return menuItem.IsEffectivelyEnabled;
            
            return false;
        }

        /// <summary>
        /// The result is the negation of the local flag: true means the element is not recognized
        /// as bar UI, so it is a valid main focus target. Null and non-visual elements therefore
        /// give true. For example, a TextBox in the window gives true and a MenuItem gives false.
        /// </summary>
        public static bool IsInMainFocusScope(IInputElement? element)
        {
            bool isInMainScope = false;

            if (element is IRootBarControl || element is MenuItem || element is BarMenuPanel)
            {
                isInMainScope = true;
            }
            else if (element is Visual visual)
            {
                // Gallery items are judged from their parent. A BarMenuGallery parent counts as
                // bar UI directly; otherwise the parent needs a root bar control visual ancestor,
                // and a null parent leaves the flag false.
                if (element is BarGalleryItem)
                {
                    Visual? parent = visual.Parent as Visual;

                    // Handle BarMenuGallery direct parent
                    if (parent is BarMenuGallery)
                    {
                        isInMainScope = true;
                    }
                    else
                    {
                        // Check for a root bar control ancestor
                        isInMainScope = (parent != null ? BarsHelper.GetRootBarControlVisualAncestor(parent) : null) is not null;
                    }
                }
                else if (BarsHelper.GetRootBarControlVisualAncestor(visual) is not null)
                {
                    isInMainScope = true;
                }
                else
                {
                    // Catches elements whose visual ancestors include no root bar control, such as
                    // content placed in a quick access toolbar host or a menu wrapper.
                    foreach (var ancestor in visual.GetVisualAncestors())
                    {
                        if (ancestor is RibbonQuickAccessToolBarHost || ancestor is BarMenuControlWrapper)
                        {
                            isInMainScope = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                isInMainScope = false;
            }

            return !isInMainScope;
        }
        
        /// <summary>
        /// The control is first removed from whichever TopLevel list holds it, then added under its
        /// current TopLevel if it has one. A control that moves between windows therefore ends up
        /// in one list only.
        /// </summary>
        public static void NotifyRootBarControlVisualParentChanged(Control rootBarControl)
        {
            RemoveRootBarControl(rootBarControl);

            var topLevel = TopLevel.GetTopLevel(rootBarControl);
            if (topLevel == null)
                return;
            
            AddRootBarControl(topLevel, rootBarControl);
        }
        
        /// <summary>
        /// Clears the weak reference once its target has been collected. A live target that is not
        /// an IInputElement reads as null.
        /// </summary>
        public static IInputElement? PreviouslyFocusedElement
        {
            get 
            {
                if (_previouslyFocusedElement == null)
                    return null;
                
                if (!_previouslyFocusedElement.IsAlive)
                {
                    _previouslyFocusedElement = null;
                    return null;
                }
                
                return _previouslyFocusedElement.Target as IInputElement;
            }
            private set { _previouslyFocusedElement = value != null ? new WeakReference(value) : null; }
        }
        
        /// <summary>
        /// Focuses the remembered element if it is focus friendly; otherwise it walks up the
        /// logical parents and focuses the first focus-friendly IInputElement. Returns the Focus
        /// result, or false when nothing was remembered or no candidate qualified.
        /// </summary>
        public static bool RestoreFocusToMainFocusScope()
        {
            using var _ = logger?.BeginScope();

            var element = PreviouslyFocusedElement;
            if (element == null)
                return false;

            if (IsFocusFriendly(element))
                return element.Focus();

            if (element is StyledElement styledElement)
            {
                var ancestor = styledElement.Parent;
                while (ancestor != null)
                {
                    if (ancestor is IInputElement ancestorElement && IsFocusFriendly(ancestorElement))
                        return ancestorElement.Focus();

                    ancestor = ancestor.Parent;
                }
            }

            return false;
        }

        /// <summary>
        /// For an element outside bar UI this does nothing and returns false. Otherwise it restores
        /// focus first, then closes popups above the element, and returns only the restore result.
        /// </summary>
        public static bool RestoreFocusToMainFocusScope(IInputElement? element)
        {
            using var _ = logger?.BeginScope();

            if (IsInMainFocusScope(element))
            {
                return false;
            }
            else
            {
                bool result = RestoreFocusToMainFocusScope();

                HideElementPopups(element as StyledElement);

                return result;
            }
        }

        private static void AddRootBarControl(TopLevel topLevel, Control rootBarControl)
        {
            // Creates the list and attaches the handler only once per TopLevel. handledEventsToo
            // keeps focus changes that other controls marked as handled from being missed.
            if (!_rootBarControls.TryGetValue(topLevel, out var controls))
            {
                controls = new List<Control>();
                _rootBarControls[topLevel] = controls;
                
                topLevel.AddHandler(InputElement.GotFocusEvent, OnFocusedControlChanged, RoutingStrategies.Bubble, handledEventsToo: true);
            }
            
            // A duplicate registration is ignored.
            if (!controls.Contains(rootBarControl))
                controls.Add(rootBarControl);
        }
        
        /// <summary>
        /// Requires the element to be visible, focusable, enabled and a loaded Control. Any other
        /// IInputElement implementation is rejected.
        /// </summary>
        private static bool IsFocusFriendly(IInputElement? element)
        {
            if (element == null 
                || !element.IsEffectivelyVisible 
                || !element.Focusable
                || !element.IsEffectivelyEnabled)
                return false;
            
            return element is Control control && control.IsLoaded;
        }
        
        private static void HideElementPopups(StyledElement? element)
        {
            using var _ = logger?.BeginScope();

            // Walks upward, closing whatever is open. Cases that use continue jump to a different
            // element instead of Parent. Ribbon and StandaloneToolBar end the walk, and other
            // elements move to Parent until it is null.
            while (element != null)
            {
                switch (element)
                {
                    // ContextMenu derives from MenuBase, so this case must stay above the MenuBase
                    // case, because the switch takes the first match.
                    case ContextMenu contextMenu:
                        if (contextMenu.IsOpen)
                            contextMenu.Close();

                        element = contextMenu.PlacementTarget;
                        continue;
                    case MenuBase menu:
                        if (menu.IsOpen)
                            menu.Close();
                        break;
                    case MenuItem menuItem:
                        if (menuItem.IsSubMenuOpen)
                            menuItem.Close();
                        break;
                    case RibbonGroup ribbonGroup:
                        if (ribbonGroup.IsPopupOpen)
                            ribbonGroup.IsPopupOpen = false;
                        break;
                    case RibbonQuickAccessToolBar rqatb:
                        var flyout = rqatb.InlineOverflowButton?.Flyout;
                        // Only flyouts of type Flyout are hidden here; other flyout kinds are left
                        // as they are.
                        if (flyout is Flyout flyoutBase)
                        {
                            if (flyoutBase.IsOpen)
                                flyoutBase.Hide();
                        }

                        element = rqatb.Ribbon;
                        continue;
                    case Ribbon ribbon:
                        if (ribbon.IsMinimizedPopupOpen)
                            ribbon.CloseMinimizedPopup(false);
                        return;
                    case StandaloneToolBar standaloneToolBar:
                        if (standaloneToolBar.IsOverflowPopupOpen)
                            standaloneToolBar.IsOverflowPopupOpen = false;
                        return;
                }
                
                element = element.Parent;
            }
        }
        
        private static void OnFocusedControlChanged(object? sender, GotFocusEventArgs e)
        {
            // Records the event source rather than the sender, so the innermost focused element is
            // kept. Bar UI elements are skipped, so the stored element stays the last non-bar one.
            if (e.Source is IInputElement focusElement && PreviouslyFocusedElement != focusElement && IsInMainFocusScope(focusElement))
            {
                PreviouslyFocusedElement = focusElement;
            }
        }

        /// <summary>
        /// Searches every TopLevel's list. Returning right after the removal means neither
        /// enumeration continues past the change. When a list becomes empty, its TopLevel entry and
        /// handler are removed too.
        /// </summary>
        private static void RemoveRootBarControl(Control rootBarControl)
        {
            foreach (var rootBarControlListEntry in _rootBarControls)
            {
                var controls = rootBarControlListEntry.Value;
                
                foreach (var control in controls)
                {
                    if (control == rootBarControl)
                    {
                        controls.Remove(rootBarControl);

                        if (controls.Any())
                            return;

                        var topLevel = rootBarControlListEntry.Key;
                        if (_rootBarControls.Remove(topLevel))
                            topLevel.RemoveHandler(InputElement.GotFocusEvent, OnFocusedControlChanged);

                        return;
                    }
                }
            }
        }
    }
}
