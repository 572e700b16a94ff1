using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes RibbonGroupLauncherButton types to UI Automation.</summary>
    public class RibbonGroupLauncherButtonAutomationPeer : ButtonAutomationPeer
    {
        /// <inheritdoc />
        public RibbonGroupLauncherButtonAutomationPeer(RibbonGroupLauncherButton owner) : base(owner)
        { }

        /// <inheritdoc />
        protected override string? GetAutomationIdCore()
            => this.ResolveAutomationId(() => base.GetAutomationIdCore());

        /// <inheritdoc />
        protected override string GetClassNameCore() => Owner.GetType().Name;

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "ribbon group launcher button";
    }
}
