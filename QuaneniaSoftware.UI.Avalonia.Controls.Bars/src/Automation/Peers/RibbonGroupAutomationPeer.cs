/*
 * Presents a ribbon group to UI Automation as a Group whose name and automation id come from the
 * resolve helpers. Control group and multi-row control group peers are flattened, so the controls
 * inside them show up as direct children of the group. The flattening keeps the original visual
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes RibbonGroup types to UI Automation.</summary>
    public class RibbonGroupAutomationPeer : ControlAutomationPeer
    {
        /// <inheritdoc />
        public RibbonGroupAutomationPeer(RibbonGroup owner) : base(owner)
        { }

        /// <inheritdoc />
        protected override AutomationControlType GetAutomationControlTypeCore()
            => AutomationControlType.Group;

        /// <inheritdoc />
        protected override string? GetAutomationIdCore()
            => this.ResolveAutomationId(() => base.GetAutomationIdCore());

        /// <inheritdoc />
        protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
        {
            // ToList makes a private, editable copy of the base children. A null result skips all
            // the flattening.
            var children = base.GetChildrenCore()?.ToList();
            // The loop walks backwards so that children inserted at index i never shift entries
            // that are still to be checked, and inserted children are not examined again.
            if (children != null)
            {
                // Replace RibbonControlGroup and RibbonMultiRowControlGroup instances with their children
                for (var i = children.Count - 1; i >= 0; i--)
                {
                    // Only these two peer types are flattened, and every other child is left as it
                    // is.
                    var peer = (children[i] as RibbonControlGroupAutomationPeer) ?? (AutomationPeer?)(children[i] as RibbonMultiRowControlGroupAutomationPeer);
                    if (peer != null)
                    {
                        // Replace with children
                        children.RemoveAt(i);

                        // The group peer is removed first. If it has no children, it simply
                        // disappears from the list.
                        var peerChildren = peer.GetChildren();
                        if (peerChildren != null)
                        {
                            // Inserting from last to first at the same index keeps the original
                            // order. For example, [A, G(x, y), B] becomes [A, x, y, B].
                            for (var j = peerChildren.Count - 1; j >= 0; j--)
                                children.Insert(i, peerChildren[j]);
                        }
                    }
                }
            }

            // The result is null only when the base returned null.
            return children;
        }

        /// <inheritdoc />
        protected override string GetClassNameCore() => Owner.GetType().Name;

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "ribbon group";

        /// <inheritdoc />
        protected override string? GetNameCore()
           => this.ResolveName(() => base.GetNameCore());
    }
}
