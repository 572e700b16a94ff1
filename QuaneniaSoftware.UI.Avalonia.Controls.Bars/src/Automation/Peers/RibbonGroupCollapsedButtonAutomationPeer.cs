using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes RibbonGroupCollapsedButton types to UI Automation.</summary>
    public class RibbonGroupCollapsedButtonAutomationPeer : BarButtonAutomationPeer
    {
        /// <inheritdoc />
        public RibbonGroupCollapsedButtonAutomationPeer(RibbonGroupCollapsedButton owner) : base(owner)
        { }

		/// <summary>
		/// Returns the children of the flyout associated with the popup.
		/// </summary>
		private static IEnumerable<AutomationPeer> GetPopupFlyoutChildren(AvaloniaObject baseObject)
        {
            // A stack gives depth-first traversal without recursion in an iterator.
            var visualStack = new Stack<Visual>();

            var rootVisual = baseObject as Visual;
            if (rootVisual != null)
            {
                visualStack.Push(rootVisual);

                // Traverse within this popup's sub-tree
                while (visualStack.Any())
                {
                    var current = visualStack.Pop();

                    // Control groups and multi-row control groups never get a peer here; only
                    // their descendants are searched, so their contents appear flat.
                    if (current is Control controlElement &&
                        controlElement is not RibbonControlGroup)
                    {
                        // A RibbonMultiRowControlGroup is not returned itself, its children are traversed instead
                        if (controlElement is not RibbonMultiRowControlGroup)
                        {
                            var peer = ControlAutomationPeer.CreatePeerForElement(controlElement);
                            if (peer != null)
                            {
                                yield return peer;
                                // Stopping at the first element with a peer keeps its inner parts
                                // from being listed a second time.
                                continue; // Don't go through the children of an element that has a peer
                            }
                        }
                    }

                    // Children are pushed in reverse and popped last first, so siblings are yielded
                    // in visual order.
                    foreach (Visual child in current.GetVisualChildren().Reverse())
                    {
                        if (child != null)
                            visualStack.Push(child);
                    }   
                }
            }
        }

		/// <inheritdoc />
		internal void ResetChildrenCache()
            => RaiseChildrenChangedEvent();

		/// <inheritdoc />
		protected override IReadOnlyList<AutomationPeer>? GetChildrenCore()
        {
            // Expose the child elements of the flyout as children of the collapsed button
            if (Owner is RibbonGroupCollapsedButton collapsedButton &&
                collapsedButton.IsPopupOpen &&
                collapsedButton.Flyout != null)
            {
                // The lazy walk is materialized so the returned list is fixed at the moment it is
                // read.
                return GetPopupFlyoutChildren(collapsedButton.Flyout).ToList();
            } 

            // A closed popup or missing flyout exposes no children.
            return null;
        }

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "ribbon group collapsed button";
    }
}
