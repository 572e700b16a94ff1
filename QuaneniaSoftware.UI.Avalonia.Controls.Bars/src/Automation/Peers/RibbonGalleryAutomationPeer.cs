/*
 * Presents a ribbon gallery to UI Automation with an expand/collapse pattern tied to the gallery's
 * IsPopupOpen flag, and ShowsMenu set to true. The children are the base gallery peers followed by
 * peers for the collapsed button and the more button, each added only while that button is
 * visible. Expand and Collapse both refuse to act on a disabled gallery.
 */
using System.Collections.Generic;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes RibbonGallery types to UI Automation.</summary>
    public class RibbonGalleryAutomationPeer : BarGalleryBaseAutomationPeer, IExpandCollapseProvider
    {
        /// <inheritdoc />
        public RibbonGalleryAutomationPeer(RibbonGallery owner) : base(owner)
        { }

        /// <inheritdoc />
        void IExpandCollapseProvider.Collapse()
        {
            if (!IsEnabled())
                throw new ElementNotEnabledException();

            // Collapsing simply closes the popup. An owner of another type is ignored.
            if (Owner is RibbonGallery ribbonGallery)
                ribbonGallery.IsPopupOpen = false;
        }

        /// <inheritdoc />
        void IExpandCollapseProvider.Expand()
        {
            if (!IsEnabled())
                throw new ElementNotEnabledException();

            // Expanding opens the popup, which is the same flag that Collapse clears.
            if (Owner is RibbonGallery ribbonGallery)
                ribbonGallery.IsPopupOpen = true;
        }

        /// <inheritdoc />
        ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState
        {
            // Only an open popup counts as Expanded. A closed popup or a non-gallery owner reports
            // Collapsed.
            get => (Owner as RibbonGallery)?.IsPopupOpen == true ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;
        }

        /// <inheritdoc />
        bool IExpandCollapseProvider.ShowsMenu => true;

        /// <inheritdoc />
        protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
        {
            var children = base.GetChildrenCore();

            if (Owner is RibbonGallery ribbonGallery)
            {
                // A new list is built because the base result is read-only. The order is the base
                // children, then the collapsed button, then the more button. For example, three
                // base children with both buttons visible give five peers.
                var newChildren = new List<AutomationPeer>();

                // A null base result leaves the list empty, so the extra buttons can still be
                // exposed.
                if (children != null)
                    newChildren.AddRange(children);

                var collapsedButton = ribbonGallery.CollapsedButton;
                // The check against true also covers a null button, and a hidden button is left
                // out of the tree.
                if (collapsedButton?.IsVisible == true)
                {
                    var peer = CreatePeerForElement(collapsedButton);
                    // CreatePeerForElement may yield no peer, and null entries are never added.
                    if (peer != null)
                        newChildren.Add(peer);
                }
                var moreButton = ribbonGallery.MoreButton;
                // The more button follows the same rule as the collapsed button: it must be
                // present, visible and have a peer.
                if (moreButton?.IsVisible == true)
                {
                    var peer = CreatePeerForElement(moreButton);
                    if (peer != null)
                        newChildren.Add(peer);
                }

                children = newChildren;
            }

            // For a RibbonGallery owner this is always a non-null list. For any other owner, the
            // base result is returned unchanged and may be null.
            return children; 
        }

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "ribbon gallery";
    }
}
