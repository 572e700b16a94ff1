/*
 * Routed event arguments for drags: one reports whether a finished drag is active; the other
 * carries detached and locked flags and optional start and end points in device pixels.
 */
namespace QuaneniaSoftware.Internal
{
    internal class DragCompletedEventArgs : global::Avalonia.Interactivity.RoutedEventArgs
    {
        /// <summary>
        /// The internal constructor lets only this assembly create these arguments.
        /// </summary>
        internal DragCompletedEventArgs()
        {
        }

        public bool IsActive { get; internal set; }
    }
}

namespace QuaneniaSoftware.Internal
{
    internal class DragEventArgs : global::Avalonia.Interactivity.RoutedEventArgs
    {
        internal DragEventArgs()
        {
        }

        public bool IsDetached { get; set; }

        public bool IsLocked { get; set; }
        
        public global::Avalonia.PixelPoint? StartPoint { get; set; }

        public global::Avalonia.PixelPoint? EndPoint { get; set; }
    }
}
