using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes RibbonGalleryCollapsedButton types to UI Automation.</summary>
    public class RibbonGalleryCollapsedButtonAutomationPeer : BarPopupButtonAutomationPeer
    {
        /// <inheritdoc />
        public RibbonGalleryCollapsedButtonAutomationPeer(RibbonGalleryCollapsedButton owner) : base(owner)
        { }

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "ribbon gallery collapsed button";
    }
}
