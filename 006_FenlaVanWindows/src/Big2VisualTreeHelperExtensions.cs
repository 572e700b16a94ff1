using System.Windows;
using System.Windows.Media;

namespace FenlaVan.Windows
{
    public static class Big2VisualTreeHelperExtensions
    {
        public static T FindAncestor<T>(DependencyObject dependencyObject) where T : class
        {
            DependencyObject target = dependencyObject;
            do
            {
                target = VisualTreeHelper.GetParent(target);
            }
            while (target != null && !(target is T));
            return target as T;
        }
    }
}
