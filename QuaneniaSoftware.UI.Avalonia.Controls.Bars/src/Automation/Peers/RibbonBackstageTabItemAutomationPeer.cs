using System.Collections.Generic;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes RibbonBackstageTabItem types to UI Automation.</summary>
    public class RibbonBackstageTabItemAutomationPeer : ListItemAutomationPeer
    {
        /// <inheritdoc />
        public RibbonBackstageTabItemAutomationPeer(RibbonBackstageTabItem owner) : base(owner)
        { }

        /// <inheritdoc />
        protected override string? GetAutomationIdCore()
            => this.ResolveAutomationId(() => base.GetAutomationIdCore());

        /// <inheritdoc />
        protected override IReadOnlyList<AutomationPeer>? GetChildrenCore() => null;

        /// <inheritdoc />
        protected override string GetClassNameCore() => Owner.GetType().Name;

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "ribbon backstage tab";

        /// <inheritdoc />
        protected override string GetNameCore()
            => this.ResolveName(() => base.GetNameCore());
    }
}
