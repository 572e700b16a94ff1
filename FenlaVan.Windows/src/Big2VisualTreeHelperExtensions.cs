/*
 * Walks up the Avalonia visual tree, starting at the given visual's parent, and returns the first
 * ancestor of type T, or null if none is found. The starting visual itself is never tested.
 */
using Avalonia;
using Avalonia.VisualTree;

namespace FenlaVan.Windows
{
    public static class Big2VisualTreeHelperExtensions
    {
        public static T FindAncestor<T>(Visual dependencyObject) where T : class
        {
            Visual target = dependencyObject;
            do
            {
                target = target.GetVisualParent();
            }
            while (target != null && !(target is T));
            return target as T;
        }
    }
}
