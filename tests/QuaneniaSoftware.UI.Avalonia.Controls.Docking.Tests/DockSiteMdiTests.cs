using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Layout;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;

public class DockSiteMdiTests {

	[AvaloniaFact]
	public void Tabbed_mdi_documents_arrange_in_a_grid_and_in_one_group_and_float() {
		var h = new DockSiteHarness();
		h.Tool("Tools", Dock.Left).Open();
		var docs = new[] { h.Document("A"), h.Document("B"), h.Document("C"), h.Document("D") };
		foreach (var doc in docs)
			doc.Open();
		Assert.Single(docs.Select(x => x.ParentContainer).Distinct());

		h.Site.ArrangeDocumentsGrid(Orientation.Horizontal, 2);
		h.Shot("mdi-grid");
		var cells = docs.Select(x => h.BoundsOf(x.ParentContainer!)).ToArray();
		Assert.Equal(4, docs.Select(x => x.ParentContainer).OfType<TabbedMdiContainer>().Distinct().Count());
		Assert.Equal(2, cells.Select(x => x.X).Distinct().Count());
		Assert.Equal(2, cells.Select(x => x.Y).Distinct().Count());

		h.Site.ArrangeDocumentsInOneGroup();
		Assert.Single(docs.Select(x => x.ParentContainer).Distinct());

		docs[3].Float();
		h.Shot("mdi-float");
		Assert.True(docs[3].IsFloating);
		var floating = h.Site.GetVisualDescendants().OfType<FloatingWindowControl>().Single();
		Assert.Equal("D", floating.Title);
		Assert.True(floating.Bounds.Width > 50 && floating.GetVisualDescendants().Contains(docs[3]));

		docs[3].MoveToMdi();
		h.Pump();
		Assert.Equal(DockingWindowState.Document, docs[3].GetCurrentState());
		Assert.Empty(h.Site.GetVisualDescendants().OfType<FloatingWindowControl>());
	}

	[AvaloniaFact]
	public void Standard_mdi_windows_move_resize_minimize_and_maximize() {
		var h = new DockSiteHarness(new StandardMdiHost { AreMaximizedWindowFramesVisible = true });
		var a = h.Document("A");
		var b = h.Document("B");
		a.Open();
		b.Open();
		h.Shot("stdmdi");
		var control = h.Site.GetVisualDescendants().OfType<StandardMdiWindowControl>().Single(x => x.Title == "A");
		Assert.True(control.Bounds.Width > 50 && control.GetVisualDescendants().Contains(a));

		// Drag the title bar: the window moves; drag the bottom-right corner: it grows.
		var before = a.StandardMdiBounds;
		var titleBar = control.GetVisualDescendants().OfType<ChromedTitleBar>().First();
		h.Drag(h.BoundsOf(titleBar).Center, new Vector(40, 30));
		Assert.Equal(before.Position + new Vector(40, 30), a.StandardMdiBounds.Position);
		h.Drag(h.BoundsOf(control).BottomRight - new Vector(2, 2), new Vector(50, 20));
		Assert.Equal(new Size(before.Width + 50, before.Height + 20), a.StandardMdiBounds.Size);

		// The title bar's buttons maximize (filling the host), restore and minimize.
		h.Click(titleBar.GetVisualDescendants().OfType<Button>().First(x => x.Name == "PART_MaximizeButton"));
		Assert.Equal(WindowState.Maximized, a.StandardMdiWindowState);
		Assert.Equal(h.BoundsOf(h.Site.GetVisualDescendants().OfType<StandardMdiHost>().Single()).Size, control.Bounds.Size);
		h.Shot("stdmdi-max");
		h.Click(titleBar.GetVisualDescendants().OfType<Button>().First(x => x.Name == "PART_RestoreButton"));
		Assert.Equal(WindowState.Normal, a.StandardMdiWindowState);
		h.Click(titleBar.GetVisualDescendants().OfType<Button>().First(x => x.Name == "PART_MinimizeButton"));
		Assert.Equal(WindowState.Minimized, a.StandardMdiWindowState);
		Assert.True(control.Bounds.Height < 50);
		h.Shot("stdmdi-min");
	}

	[AvaloniaFact]
	public void A_standard_mdi_window_opened_maximized_fills_the_host_as_it_resizes() {
		var h = new DockSiteHarness(new StandardMdiHost());
		var a = h.Document("A");
		a.StandardMdiWindowState = WindowState.Maximized;
		a.Open();
		h.Pump();
		var control = h.Site.GetVisualDescendants().OfType<StandardMdiWindowControl>().Single();
		var host = h.Site.GetVisualDescendants().OfType<StandardMdiHost>().Single();
		Assert.Equal(h.BoundsOf(host), h.BoundsOf(control));

		h.Window.Width = 700;
		h.Pump();
		Assert.Equal(h.BoundsOf(host), h.BoundsOf(control));
	}
}
