/*
 * Declares a memberless templated control, so its appearance comes only from its control template.
 */
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives {
    public class FloatPreview : TemplatedControl {
    }
}
