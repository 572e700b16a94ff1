using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes RibbonFooterControl types to UI Automation.</summary>
    public class RibbonFooterControlAutomationPeer : ControlAutomationPeer
    {
        /// <inheritdoc />
        public RibbonFooterControlAutomationPeer(RibbonFooterControl owner) : base(owner)
        { }

        /// <inheritdoc />
        protected override AutomationControlType GetAutomationControlTypeCore()
            => AutomationControlType.Pane;

        /// <inheritdoc />
        protected override string GetClassNameCore() => Owner.GetType().Name;

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "ribbon footer";
    }
}
