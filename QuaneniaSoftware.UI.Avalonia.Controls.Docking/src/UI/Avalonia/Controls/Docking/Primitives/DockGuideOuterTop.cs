using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using System.Diagnostics.CodeAnalysis;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives {
	/// <summary>
	/// Represents the top outer dock guide.
	/// </summary>
	public class DockGuideOuterTop : DockGuideBase {

		/// <inheritdoc/>
		public override bool IsInner {
			get => false;
		}

		/// <inheritdoc/>
		public override global::Avalonia.Controls.Dock? Side {
			// Same side as the inner top guide. IsInner is the only difference.
			get => Dock.Top;
		}
	}
}
