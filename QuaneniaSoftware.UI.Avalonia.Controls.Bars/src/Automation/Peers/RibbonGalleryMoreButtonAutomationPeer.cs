using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes RibbonGalleryMoreButton types to UI Automation.</summary>
    public class RibbonGalleryMoreButtonAutomationPeer : BarPopupButtonBaseAutomationPeer
    {
        /// <inheritdoc />
        public RibbonGalleryMoreButtonAutomationPeer(RibbonGalleryMoreButton owner) : base(owner)
        { }

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "ribbon gallery more button";
    }
}
