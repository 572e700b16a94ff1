using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using System.Diagnostics.CodeAnalysis;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives {
	/// <summary>
	/// Represents the right outer dock guide.
	/// </summary>
	public class DockGuideOuterRight : DockGuideBase {

		/// <inheritdoc/>
		public override bool IsInner {
			get => false;
		}

		/// <inheritdoc/>
		public override global::Avalonia.Controls.Dock? Side {
			// Same side as the inner right guide. IsInner is the only difference.
			get => Dock.Right;
		}
	}
}
