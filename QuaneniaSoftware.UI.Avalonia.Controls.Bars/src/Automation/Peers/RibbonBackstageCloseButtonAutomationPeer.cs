using System.Collections.Generic;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes RibbonBackstageCloseButton types to UI Automation.</summary>
    public class RibbonBackstageCloseButtonAutomationPeer : ButtonAutomationPeer
    {
        /// <inheritdoc />
        public RibbonBackstageCloseButtonAutomationPeer(RibbonBackstageCloseButton owner) : base(owner)
        { }

        /// <inheritdoc />
        protected override IReadOnlyList<AutomationPeer>? GetChildrenCore() => null;

        /// <inheritdoc />
        protected override string GetClassNameCore() => Owner.GetType().Name;

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "ribbon backstage close button";

        /// <inheritdoc />
        protected override string GetNameCore() => "Close";
    }
}
