using QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes RibbonApplicationButton types to UI Automation.</summary>
    public class RibbonApplicationButtonAutomationPeer : BarButtonAutomationPeer
    {
        /// <inheritdoc />
        public RibbonApplicationButtonAutomationPeer(RibbonApplicationButton owner) : base(owner)
        { }

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "ribbon application button";
    }
}
