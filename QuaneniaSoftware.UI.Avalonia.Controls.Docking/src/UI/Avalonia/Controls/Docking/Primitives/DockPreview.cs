using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives {

    /// <summary>
    /// Represents the preview of a docking operation.
    /// </summary>
    public class DockPreview : TemplatedControl {
		/// <summary>
		/// Identifies the <see cref="Geometry" /> property.
		/// </summary>
		public static readonly StyledProperty<Geometry?> GeometryProperty = AvaloniaProperty.Register<DockPreview, Geometry?>(nameof(Geometry), defaultBindingMode: BindingMode.OneWay);

		/// <summary>
		/// Gets or sets the displayed geometry.
		/// </summary>
		public Geometry? Geometry {
			// Registered one-way by default, so bindings push geometry into the preview but never
			// write a value back to their source.
			get => GetValue(GeometryProperty);
			set => SetValue(GeometryProperty, value);
		}
	}
}
