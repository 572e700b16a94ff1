using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using System.Diagnostics.CodeAnalysis;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives {
	/// <summary>
	/// Represents the center dock guide.
	/// </summary>
	public class DockGuideCenter : DockGuideBase {

		/// <inheritdoc/>
		public override bool IsInner {
			get => true;
		}

		/// <inheritdoc/>
		public override global::Avalonia.Controls.Dock? Side {
			// A null side marks the centre guide, and hit tests pass it on unchanged.
			get => null;
		}
	}
}
