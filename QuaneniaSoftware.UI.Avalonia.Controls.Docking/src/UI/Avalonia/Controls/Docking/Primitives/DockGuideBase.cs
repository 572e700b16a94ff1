using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Styling;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia.Data;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives {
    /// <summary>
    /// Represents a dock guide.
    /// </summary>
    public abstract class DockGuideBase : ContentControl {

        /// <summary>
        /// Identifies the <see cref="IsSelected"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsSelectedProperty =
            AvaloniaProperty.Register<DockGuideBase, bool>(
                nameof(IsSelected),
                false
            );

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the dock guide is an inner guide.
        /// True when the dock guide is an inner guide; otherwise, False.
        /// </summary>
        public abstract bool IsInner {
            get;
        }

        /// <summary>
        /// When overridden in a derived class, gets the side to be docked for the dock guide.
        /// </summary>
        public abstract global::Avalonia.Controls.Dock? Side {
            get;
        }

        /// <summary>
        /// Returns the dock guide target when the specified position lies within the dock guide.
        /// </summary>
        internal DockGuideTarget? HitTest(Point relativePosition) {
            // Only a guide with a Target can report a hit. A guide with no Target always returns
            // null.
            if (Target is not DockTarget target)
                return null;

            // Bounds is in parent coordinates, so the rect is rebuilt at the origin to match a
            // position measured from the guide's own top-left. For example, with a 32x32 guide at
            // (100,50), the point (10,10) hits and (110,60) misses.
            var bounds = new Rect(default(Point), this.Bounds.Size);
            if (!bounds.Contains(relativePosition))
                return null;

            // Side is passed through unchanged, so a centre guide produces a target with a null
            // side.
            return new DockGuideTarget(this, target, this.Side);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the dock guide is selected.
        /// </summary>
        /// <value>True if the dock guide is selected; otherwise, False.</value>
        public bool IsSelected {
            get => GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// When overridden in a derived class, returns class-specific <see cref="AutomationPeer"/> subclass to associate with the <see cref="AvaloniaObject"/> subclass.
        /// </summary>
        /// <returns>
        /// The class-specific subclass of <see cref="AutomationPeer" />.
        /// </returns>
        protected override global::Avalonia.Automation.Peers.AutomationPeer OnCreateAutomationPeer() {
            return new DockGuideBaseAutomationPeer(this);
        }

        /// <summary>
        /// Gets the <see cref="DockTarget"/> target for the dock guide.
        /// </summary>
        /// <value>The <see cref="DockTarget"/> target.</value>
        public DockTarget? Target {
            // Only code in this assembly can assign the target. Until it does, HitTest returns
            // null.
            get; internal set;
        }
    }
}
