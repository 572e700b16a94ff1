using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using System.Diagnostics.CodeAnalysis;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives {
	/// <summary>
	/// Represents the bottom outer dock guide.
	/// </summary>
	public class DockGuideOuterBottom : DockGuideBase {

		/// <inheritdoc/>
		public override bool IsInner {
			get => false;
		}

		/// <inheritdoc/>
		public override global::Avalonia.Controls.Dock? Side {
			// Same side as the inner bottom guide. IsInner is the only difference.
			get => Dock.Bottom;
		}
	}
}
