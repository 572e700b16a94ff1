/*
 * Builds two objects on request from a service provider: a corner radius filter converter limited
 * to the top corners, and an AdvancedTabPanel with no properties set. Each factory first builds a
 * context from the provider. Only the panel factory then uses that context, storing the new panel
 * as its intermediate root before running the panel's BeginInit and EndInit pair.
 */
using System;
using global::System.Collections;
using global::System.Collections.Generic;
using global::System.ComponentModel;
using global::System.Globalization;
using global::System.IO;
using System.Reflection.Emit;
using global::System.Threading;
using global::System.Linq;
using global::System.Runtime;
using global::System.Runtime.CompilerServices;
using global::System.Runtime.ExceptionServices;
using global::System.Runtime.InteropServices;
using global::System.Runtime.Versioning;
using global::Avalonia;
using global::Avalonia.Collections;
using global::Avalonia.Data;
using global::Avalonia.Data.Core;
using global::Avalonia.Data.Core.Plugins;
using global::System.Xml;
using global::System.Xml.XPath;
using global::Avalonia.Styling;

#pragma warning disable 1591

namespace CompiledAvaloniaXaml
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public partial class CompiledXamlBuilders
    {
        private partial class StyleBuilders
        {
            public static object CreateCornerRadiusConverter(global::System.IServiceProvider prov)
            {
                var l = CreateContext(prov);
                return new global::Avalonia.Controls.Converters.CornerRadiusFilterConverter()
                {
                    // The bitwise OR joins TopLeft and TopRight into one flags value, so the
                    // Filter names both top corners together and neither bottom corner.
                    Filter = global::Avalonia.Controls.Converters.Corners.TopLeft | global::Avalonia.Controls.Converters.Corners.TopRight,
                };
            }

            public static object CreateAdvancedTabPanelStyles(global::System.IServiceProvider prov)
            {
                var l = CreateContext(prov);
                var xlit0 = new global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.AdvancedTabPanel();
                var __ret = xlit0;
                // The panel is stored on the context before its initialization bracket starts, so
                // the context already holds it during BeginInit and EndInit.
                l.IntermediateRoot = __ret;
                ((global::System.ComponentModel.ISupportInitialize)xlit0).BeginInit();
                ((global::System.ComponentModel.ISupportInitialize)xlit0).EndInit();
                // Returns the same instance that the context holds as its intermediate root.
                return __ret;
            }
        }
    }
}

#pragma warning restore 1591
