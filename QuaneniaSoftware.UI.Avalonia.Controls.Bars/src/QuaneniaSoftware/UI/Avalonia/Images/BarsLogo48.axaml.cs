/*
 * Builds a drawing-based image whose content comes from its matching XAML markup, which is loaded
 * into this instance during construction.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Images
{
    public class BarsLogo48 : DrawingImage
    {
        public BarsLogo48(IServiceProvider? serviceProvider = null)
        {
            // Passes the optional service provider, which may be null, straight to the XAML
            // loader.
            InitializeComponent(serviceProvider);
        }

        private void InitializeComponent(IServiceProvider? serviceProvider)
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(serviceProvider, this);
        }
    }
}
