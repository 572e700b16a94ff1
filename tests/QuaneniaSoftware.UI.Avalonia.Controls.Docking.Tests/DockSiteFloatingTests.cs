using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;

public class DockSiteFloatingTests {

	[AvaloniaFact]
	public void A_hosted_floating_window_moves_by_its_title_bar() {
		var h = new DockSiteHarness();
		var tool = h.Tool("Tool", Dock.Left);
		tool.Open();
		tool.Float();
		h.Pump();
		var floating = h.Site.GetVisualDescendants().OfType<FloatingWindowControl>().Single();
		Assert.True(tool.IsFloating && floating.GetVisualDescendants().Contains(tool));
		Assert.True(tool.IsEffectivelyVisible && tool.Bounds.Height > 50);

		var before = h.BoundsOf(floating);
		h.Drag(h.BoundsOf(tool.ParentToolWindowContainer!.GetVisualDescendants().OfType<TitleBarPanel>().Single()).TopLeft + new Vector(30, 8), new Vector(-100, -80));
		h.Shot("floating");
		Assert.True(tool.IsFloating);
		Assert.Equal(before.Position + new Vector(-100, -80), h.BoundsOf(floating).Position);
	}

	[AvaloniaFact]
	public void A_native_floating_window_shows_its_document_in_a_chromed_window() {
		var h = new DockSiteHarness(isHosted: false);
		var doc = h.Document("Doc");
		doc.Open();
		doc.Float();
		h.Pump();
		var window = Assert.IsAssignableFrom<ChromedWindow>(TopLevel.GetTopLevel(doc));
		Assert.Equal("Doc", window.Title);
		Assert.True(window.IsVisible && doc.IsEffectivelyVisible && doc.Bounds.Height > 50);
		DockSiteHarness.Save(window, "chromed");

		doc.MoveToMdi();
		h.Pump();
		Assert.False(window.IsVisible);
		Assert.Same(h.Window, TopLevel.GetTopLevel(doc));
	}
}
