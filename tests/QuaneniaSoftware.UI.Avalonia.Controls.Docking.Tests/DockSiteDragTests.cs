using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;

public class DockSiteDragTests {

	/// <summary>
	/// Drags a floating window by its title bar over a target, then onto the target's guide of type <typeparamref name="TGuide"/>, where the drop
	/// preview lies within the target, and drops it.
	/// </summary>
	private static void DragOntoGuide<TGuide>(DockSiteHarness h, Control titleBar, Control target, string shot) where TGuide : DockGuideBase {
		var start = h.BoundsOf(titleBar).TopLeft + new Vector(30, 8);
		h.Window.MouseDown(start, MouseButton.Left);
		h.Pump();
		h.Window.MouseMove(start + new Vector(20, 20), RawInputModifiers.LeftMouseButton);
		h.Pump();
		h.Window.MouseMove(h.Center(target), RawInputModifiers.LeftMouseButton);
		h.Pump();
		var guide = h.Window.GetVisualDescendants().OfType<TGuide>().Single(x => x.IsEffectivelyVisible);
		var point = h.Center(guide);
		h.Window.MouseMove(point, RawInputModifiers.LeftMouseButton);
		h.Pump();
		h.Shot(shot);
		Assert.True(guide.IsSelected);
		Assert.All(h.Window.GetVisualDescendants().OfType<DockPreview>().Where(x => x.Opacity > 0), x => Assert.True(h.BoundsOf(target).Contains(h.BoundsOf(x))));
		h.Window.MouseUp(point, MouseButton.Left);
		h.Pump();
	}

	[AvaloniaFact]
	public void A_floating_tool_window_dragged_onto_a_dock_guide_docks_there() {
		var h = new DockSiteHarness();
		var left = h.Tool("Left", Dock.Left);
		var right = h.Tool("Right", Dock.Right);
		left.Open();
		right.Open();
		right.Float();
		h.Pump();
		Assert.True(right.IsFloating);

		var floatingTitleBar = right.ParentToolWindowContainer!.GetVisualDescendants().OfType<TitleBarPanel>().Single();
		DragOntoGuide<DockGuideCenter>(h, floatingTitleBar, left.ParentToolWindowContainer!, "drag-guides");

		Assert.False(right.IsFloating);
		Assert.Same(left.ParentContainer, right.ParentContainer);
		Assert.Empty(h.Site.GetVisualDescendants().OfType<FloatingWindowControl>());
		h.Shot("drag-docked");
	}

	[AvaloniaFact]
	public void A_floating_document_dropped_on_an_inner_guide_splits_the_tabbed_mdi() {
		var h = new DockSiteHarness();
		h.Tool("Tool", Dock.Right).Open();
		var a = h.Document("A");
		var b = h.Document("B");
		a.Open();
		b.Open();
		b.Float();
		h.Pump();

		var floating = h.Site.GetVisualDescendants().OfType<FloatingWindowControl>().Single();
		DragOntoGuide<DockGuideInnerRight>(h, floating.GetVisualDescendants().OfType<ChromedTitleBar>().First(), a.ParentContainer!, "split-guides");

		Assert.Equal(DockingWindowState.Document, b.GetCurrentState());
		Assert.NotSame(a.ParentContainer, b.ParentContainer);
		Assert.True(h.BoundsOf(b.ParentContainer!).Left >= h.BoundsOf(a.ParentContainer!).Right);
		Assert.True(h.BoundsOf(h.Site.PrimaryDockHost!.Workspace!).Contains(h.BoundsOf(b.ParentContainer!)));
		h.Shot("split");
	}
}
