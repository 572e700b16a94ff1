using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes RibbonBackstage types to UI Automation.</summary>
    public class RibbonBackstageAutomationPeer : SelectingItemsControlAutomationPeer
    {
        /// <inheritdoc />
        public RibbonBackstageAutomationPeer(RibbonBackstage owner) : base(owner)
        { }

        /// <inheritdoc />
        protected override string GetClassNameCore() => Owner.GetType().Name;

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "ribbon backstage";
    }
}
