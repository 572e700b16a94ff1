/*
 * Presents the ribbon to UI Automation as a toolbar whose expand/collapse pattern maps onto the
 * ribbon's IsMinimized flag. Collapse works only when IsMinimizable allows it, while Expand always
 * clears the flag. The reported state stays Expanded whenever the ribbon cannot be minimized. Tab
 * item peers are removed from the children, and an internal method lets the ribbon raise the
 * state-change event with old and new values worked out from one flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes Ribbon types to UI Automation.</summary>
    public class RibbonAutomationPeer : ControlAutomationPeer, IExpandCollapseProvider
    {
        /// <inheritdoc />
        public RibbonAutomationPeer(Ribbon owner) : base(owner)
        { }

        /// <inheritdoc />
        void IExpandCollapseProvider.Collapse()
        {
            // A disabled ribbon throws before its state is touched.
            if (!IsEnabled())
                throw new ElementNotEnabledException();

            if (Owner is Ribbon ribbon)
            {
                // Minimizing is allowed only when the ribbon permits it. Otherwise control falls
                // through to the exception below.
                if (ribbon.IsMinimizable)
                {
                    ribbon.IsMinimized = true;
                    return;
                }

                // A ribbon that cannot be minimized rejects Collapse with
                // InvalidOperationException instead of ignoring the call.
                throw new InvalidOperationException();
            }
        }

        /// <inheritdoc />
        void IExpandCollapseProvider.Expand()
        {
            // Expand also refuses to act on a disabled ribbon.
            if (!IsEnabled())
                throw new ElementNotEnabledException();

            if (Owner is Ribbon ribbon)
            {
                // Expanding needs no IsMinimizable check, because clearing the flag is always
                // allowed.
                ribbon.IsMinimized = false;
                return;
            }
        }

        /// <inheritdoc />
        ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState
        {
            get
            {
                // A ribbon that is not minimizable, or an owner that is not a Ribbon, always
                // reports Expanded, even if IsMinimized happens to be true.
                if ((Owner as Ribbon)?.IsMinimizable != true)
                    return ExpandCollapseState.Expanded;

                return (Owner as Ribbon)?.IsMinimized == true ? ExpandCollapseState.Collapsed : ExpandCollapseState.Expanded;
            }
        }

        /// <inheritdoc />
        bool IExpandCollapseProvider.ShowsMenu => false;

        /// <inheritdoc />
        internal void RaiseExpandCollapseStatePropertyChangedAutomationEvent(bool isMinimized)
        {
            // The caller passes the new state, and the old value is taken to be its opposite. For
            // example, isMinimized true raises the event with old Expanded and new Collapsed.
            this.RaisePropertyChangedEvent(
                ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
                isMinimized ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed,
                isMinimized ? ExpandCollapseState.Collapsed : ExpandCollapseState.Expanded);
        }

        /// <inheritdoc />
        protected override AutomationControlType GetAutomationControlTypeCore()
            => AutomationControlType.ToolBar;

        /// <inheritdoc />
        protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
        {
            // The base list is copied with ToList so that RemoveAll edits a private list. A null
            // base result stays null through both steps.
            var children = base.GetChildrenCore()?.ToList();
            // Tab item peers are dropped from the ribbon's children.
            children?.RemoveAll(p => p is RibbonTabItemAutomationPeer);
            return children;
        }

        /// <inheritdoc />
        protected override string GetClassNameCore() => Owner.GetType().Name;

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "ribbon";
    }
}
