using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using System.Diagnostics.CodeAnalysis;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives {
	/// <summary>
	/// Represents the left inner dock guide.
	/// </summary>
	public class DockGuideInnerLeft : DockGuideBase {

		/// <inheritdoc/>
		public override bool IsInner {
			get => true;
		}

		/// <inheritdoc/>
		public override global::Avalonia.Controls.Dock? Side {
			// Same side as the outer left guide. IsInner is the only difference.
			get => Dock.Left;
		}
	}
}
