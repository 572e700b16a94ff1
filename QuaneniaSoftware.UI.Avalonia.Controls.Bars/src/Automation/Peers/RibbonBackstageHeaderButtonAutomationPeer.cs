using System.Collections.Generic;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes RibbonBackstageHeaderButton types to UI Automation.</summary>
    public class RibbonBackstageHeaderButtonAutomationPeer : ButtonAutomationPeer
    {
        /// <inheritdoc />
        public RibbonBackstageHeaderButtonAutomationPeer(RibbonBackstageHeaderButton owner) : base(owner)
        { }

        /// <inheritdoc />
        protected override string? GetAutomationIdCore()
            => this.ResolveAutomationId(() => base.GetAutomationIdCore());

        /// <inheritdoc />
        protected override IReadOnlyList<AutomationPeer>? GetChildrenCore() => null;

        /// <inheritdoc />
        protected override string GetClassNameCore() => Owner.GetType().Name;

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "ribbon backstage header button";
    }
}
