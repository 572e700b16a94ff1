/*
 * Presents a recent-document entry to UI Automation as a list item that supports the toggle
 * pattern. The toggle state mirrors the item's pinned flag, and Toggle asks the item to flip that
 * flag. The peer reports no children, so the item is a leaf in the automation tree.
 */
using System.Collections.Generic;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes RecentDocumentItem types to UI Automation.</summary>
    public class RecentDocumentItemAutomationPeer : ButtonAutomationPeer, IToggleProvider
    {
        /// <inheritdoc />
        public RecentDocumentItemAutomationPeer(RecentDocumentItem owner) : base(owner)
        { }

        /// <inheritdoc />
        ToggleState IToggleProvider.ToggleState
        {
            get
            {
                // If the owner is not a RecentDocumentItem, the peer cannot read a pinned flag, so
                // it reports Indeterminate rather than guessing On or Off.
                if (Owner is not RecentDocumentItem recentDocumentItem)
                    return ToggleState.Indeterminate;

                // For example, an item with IsPinned true reports On, and one with IsPinned false
                // reports Off.
                return recentDocumentItem.IsPinned ? ToggleState.On : ToggleState.Off;
            }
        }

        /// <inheritdoc />
        void IToggleProvider.Toggle()
        {
            // A disabled element throws before anything changes. After this check, an owner of
            // another type is silently ignored because of the null-conditional call.
            if (!IsEnabled())
                throw new ElementNotEnabledException();

            (Owner as RecentDocumentItem)?.TogglePin();
        }

        /// <inheritdoc />
        protected override string? GetAutomationIdCore()
           => this.ResolveAutomationId(() => base.GetAutomationIdCore());

        /// <inheritdoc />
        protected override AutomationControlType GetAutomationControlTypeCore()
            => AutomationControlType.ListItem;

        /// <inheritdoc />
        protected override IReadOnlyList<AutomationPeer>? GetChildrenCore() => null;

        /// <inheritdoc />
        protected override string GetClassNameCore() => Owner.GetType().Name;

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "recent document";
    }
}
