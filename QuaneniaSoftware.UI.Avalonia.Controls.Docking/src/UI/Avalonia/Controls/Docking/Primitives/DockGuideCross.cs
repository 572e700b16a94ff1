using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the cross of dock guides that shows over the dock target under the pointer: inner guides, the centre guide
/// and, for MDI hosts, outer guides; its template holds the guides.
/// </summary>
public class DockGuideCross : TemplatedControl {

	private DockTarget? centerTarget;
	private DockTarget? innerTarget;
	private DockGuideKinds kinds;
	private DockTarget? outerTarget;

	/// <summary>
	/// Sets the targets of the guides and which guides show.
	/// </summary>
	/// <param name="outer">The target of the outer guides.</param>
	/// <param name="inner">The target of the inner guides.</param>
	/// <param name="center">The target of the centre guide.</param>
	/// <param name="kinds">The guides that show.</param>
	internal void UQO(DockTarget? outer, DockTarget? inner, DockTarget? center, DockGuideKinds kinds) {
		this.outerTarget = outer;
		this.innerTarget = inner;
		this.centerTarget = center;
		this.kinds = kinds;
		this.ApplyTemplate();
		this.UpdateGuides();
	}

	/// <summary>
	/// Gives each guide of the template its target and visibility.
	/// </summary>
	private void UpdateGuides() {
		foreach (var guide in this.GetVisualDescendants().OfType<DockGuideBase>()) {
			if (guide.Side is not { } side) {
				guide.Target = this.centerTarget;
				guide.IsVisible = this.kinds.HasFlag(DockGuideKinds.Center) && (this.centerTarget is not null);
			}
			else if (guide.IsInner) {
				guide.Target = this.innerTarget;
				guide.IsVisible = this.kinds.HasFlag(DockGuideKinds.Inner) && (this.innerTarget is not null);
			}
			else {
				var flag = side switch {
					global::Avalonia.Controls.Dock.Left => DockGuideKinds.OuterLeft,
					global::Avalonia.Controls.Dock.Top => DockGuideKinds.OuterTop,
					global::Avalonia.Controls.Dock.Right => DockGuideKinds.OuterRight,
					_ => DockGuideKinds.OuterBottom,
				};
				guide.Target = this.outerTarget;
				guide.IsVisible = this.kinds.HasFlag(flag) && (this.outerTarget is not null);
			}
		}
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);
		this.UpdateGuides();
	}

}
