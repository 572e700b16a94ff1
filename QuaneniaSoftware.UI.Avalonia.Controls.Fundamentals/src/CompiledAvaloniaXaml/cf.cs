/*
 * Four factory methods each create a new ThicknessConverter, set its Filter to a set of Sides and
 * its BaseThickness to zero on every side, and return it as object. They share no state, so call
 * order does not matter and each call yields a separate converter.
 */
namespace CompiledAvaloniaXaml
{
    public partial class cf
    {
        private partial class XamlClosure_1
        {
            public static object Build_47(global::System.IServiceProvider c)
            {
                var instance = new global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter();
                // instance1 is the same object as instance, so settings made through it land on
                // the returned converter.
                var instance1 = instance;
                instance1.Filter = global::QuaneniaSoftware.UI.Avalonia.Sides.Top;
                // Thickness takes left, top, right and bottom in that order, and all four are zero
                // here.
                instance1.BaseThickness = new Avalonia.Thickness(0.0, 0.0, 0.0, 0.0);
                return instance;
            }
            public static object Build_48(global::System.IServiceProvider c)
            {
                var instance = new global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter();
                var instance1 = instance;
                // Bitwise OR joins three sides into one Filter; together with Build_47's Top it
                // covers all four.
                instance1.Filter = global::QuaneniaSoftware.UI.Avalonia.Sides.Left | global::QuaneniaSoftware.UI.Avalonia.Sides.Right | global::QuaneniaSoftware.UI.Avalonia.Sides.Bottom;
                instance1.BaseThickness = new Avalonia.Thickness(0.0, 0.0, 0.0, 0.0);
                return instance;
            }
            public static object Build_49(global::System.IServiceProvider c)
            {
                var instance = new global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter();
                var instance1 = instance;
                instance1.Filter = global::QuaneniaSoftware.UI.Avalonia.Sides.Bottom;
                instance1.BaseThickness = new Avalonia.Thickness(0.0, 0.0, 0.0, 0.0);
                return instance;
            }
            public static object Build_50(global::System.IServiceProvider c)
            {
                var instance = new global::QuaneniaSoftware.UI.Avalonia.Controls.Converters.ThicknessConverter();
                var instance1 = instance;
                // Mirrors Build_48 with Top swapped for Bottom, so this filter and Build_49's
                // Bottom together cover every side.
                instance1.Filter = global::QuaneniaSoftware.UI.Avalonia.Sides.Left | global::QuaneniaSoftware.UI.Avalonia.Sides.Top | global::QuaneniaSoftware.UI.Avalonia.Sides.Right;
                instance1.BaseThickness = new Avalonia.Thickness(0.0, 0.0, 0.0, 0.0);
                return instance;
            }
        }
    }
}
