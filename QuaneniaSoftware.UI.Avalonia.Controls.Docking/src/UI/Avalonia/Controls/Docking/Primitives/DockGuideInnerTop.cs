using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using System.Diagnostics.CodeAnalysis;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives {
	/// <summary>
	/// Represents the top inner dock guide.
	/// </summary>
	public class DockGuideInnerTop : DockGuideBase {

		/// <inheritdoc/>
		public override bool IsInner {
			get => true;
		}

		/// <inheritdoc/>
		public override global::Avalonia.Controls.Dock? Side {
			// Same side as the outer top guide. IsInner is the only difference.
			get => Dock.Top;
		}
	}
}
