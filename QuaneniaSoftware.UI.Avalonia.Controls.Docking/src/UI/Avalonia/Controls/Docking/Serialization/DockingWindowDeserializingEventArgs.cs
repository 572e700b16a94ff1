using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization
{
    /// <summary>
    /// Provides event data for the <see cref="DockSiteLayoutSerializer.DeserializeWindow" />.
    /// </summary>
    public class DockingWindowDeserializingEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DockingWindowDeserializingEventArgs" />.
        /// </summary>
        /// <param name="window">The <see cref="DockingWindow" /> being deserialized.</param>
        /// <param name="node">A <see cref="XmlDockingWindow" /> that represents the <see cref="DockingWindow" /> being deserialized.</param>
        public DockingWindowDeserializingEventArgs(DockingWindow window, XmlDockingWindow node)
        {
            // Node has a private setter and is assigned only here, so it keeps the same stored
            // description even if a handler swaps Window.
            this.Node = node;
            // This is only the starting value. Window has a public setter, so a handler may
            // replace it, and the args then carry whatever window the handler left.
            this.Window = window;
        }

        /// <summary>
        /// Gets a <see cref="XmlDockingWindow" /> that represents the <see cref="DockingWindow" /> being deserialized.
        /// </summary>
        /// <value>A <see cref="XmlDockingWindow" /> that represents the <see cref="DockingWindow" /> being deserialized.</value>
        public XmlDockingWindow Node { get; private set; }

        /// <summary>
        /// Gets or sets the <see cref="DockingWindow" /> being deserialized.
        /// </summary>
        /// <value>The <see cref="DockingWindow" /> being deserialized.</value>
        public DockingWindow Window { get; set; }
    }
}
