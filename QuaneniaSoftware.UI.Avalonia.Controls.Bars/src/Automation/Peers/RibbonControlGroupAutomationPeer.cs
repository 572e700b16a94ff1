/*
 * Presents a control group to UI Automation as a Group with the ribbon-specific class name and
 * localized type. The group never has a name of its own.
 */
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
    /// <summary>Exposes RibbonControlGroup types to UI Automation.</summary>
    public class RibbonControlGroupAutomationPeer : ControlAutomationPeer
    {
        /// <inheritdoc />
        public RibbonControlGroupAutomationPeer(RibbonControlGroup owner) : base(owner)
        { }

        /// <inheritdoc />
        protected override AutomationControlType GetAutomationControlTypeCore()
            => AutomationControlType.Group;

        /// <inheritdoc />
        protected override string GetClassNameCore() => Owner.GetType().Name;

        /// <inheritdoc />
        protected override string GetLocalizedControlTypeCore() => "ribbon control group";

        /// <inheritdoc />
        protected override string? GetNameCore()
        {
            // A null name keeps the group from announcing a label. RibbonGroupAutomationPeer also
            // replaces these peers with their children, so the group is often not seen at all.
            return null;
        }
    }
}
