using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes RibbonBackstageHeaderSeparator types to UI Automation.</summary>
    public class RibbonBackstageHeaderSeparatorAutomationPeer : ControlAutomationPeer
    {
        /// <inheritdoc />
        public RibbonBackstageHeaderSeparatorAutomationPeer(RibbonBackstageHeaderSeparator owner) : base(owner)
        { }

        /// <inheritdoc />
        protected override AutomationControlType GetAutomationControlTypeCore()
            => AutomationControlType.Separator;

        /// <inheritdoc />
        protected override string GetClassNameCore() => Owner.GetType().Name;

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "ribbon backstage header separator";

        /// <inheritdoc />
        protected override bool IsContentElementCore() => false;
    }
}
