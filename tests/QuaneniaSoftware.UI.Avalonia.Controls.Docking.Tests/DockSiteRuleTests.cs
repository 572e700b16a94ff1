using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;

public class DockSiteRuleTests {

	[AvaloniaFact]
	public void Closing_destroys_documents_only_when_the_site_says_so_and_hands_the_primary_document_on() {
		var h = new DockSiteHarness();
		var tool = h.Tool("Tool", Dock.Left);
		var a = h.Document("A");
		var b = h.Document("B");
		var c = h.Document("C");
		foreach (var window in new DockingWindow[] { tool, a, b, c })
			window.Open();
		h.Pump();
		b.Activate(true);
		c.Activate(true);

		Assert.True(c.Close());
		Assert.Same(b, h.Site.PrimaryDocument);
		Assert.DoesNotContain(c, h.Site.DocumentWindows);
		Assert.Null(c.DockSite);

		h.Site.AreDocumentWindowsDestroyedOnClose = false;
		Assert.True(b.Close());
		Assert.Contains(b, h.Site.DocumentWindows);
		Assert.Same(a, h.Site.PrimaryDocument);

		// Closing all but the documents keeps the documents open; closed tool windows stay known.
		h.Site.CloseAllWindows(false);
		Assert.False(tool.IsOpen);
		Assert.Contains(tool, h.Site.ToolWindows);
		Assert.True(a.IsOpen);
	}

	[AvaloniaFact]
	public void The_auto_hiding_event_can_cancel_or_move_the_side() {
		var h = new DockSiteHarness();
		var tool = h.Tool("Tool", Dock.Left);
		tool.Open();
		var sides = new List<Dock>();
		var cancel = true;
		h.Site.WindowsAutoHiding += (_, e) => { sides.Add(e.Side); e.Cancel = cancel; e.Side = Dock.Top; };

		tool.AutoHide();
		Assert.Equal(DockingWindowState.Docked, tool.GetCurrentState());
		cancel = false;
		tool.AutoHide();
		Assert.Equal(new[] { Dock.Left, Dock.Left }, sides);
		Assert.Equal(Dock.Top, tool.GetCurrentSide());
		Assert.Contains(tool.ParentToolWindowContainer, h.Site.PrimaryDockHost!.AutoHideTopContainers);
	}

	[AvaloniaFact]
	public void A_splitter_drag_resizes_its_neighbours_down_to_their_minimum() {
		var h = new DockSiteHarness();
		var tool = h.Tool("Tool", Dock.Left);
		tool.ContainerMinSize = new Size(120, 50);
		tool.Open();
		h.Pump();
		var container = tool.ParentToolWindowContainer!;
		var splitter = h.Site.GetVisualDescendants().OfType<SplitContainerSplitter>().Single();
		var width = container.Bounds.Width;

		h.Drag(h.Center(splitter), new Vector(60, 0));
		Assert.Equal(width + 60, container.Bounds.Width);
		h.Drag(h.Center(splitter), new Vector(-400, 0));
		Assert.Equal(120, container.Bounds.Width);
	}

	[AvaloniaFact]
	public void With_live_drag_off_a_dragged_container_shows_a_float_preview_and_moves_only_when_dropped_on_a_guide() {
		var h = new DockSiteHarness();
		h.Site.IsLiveDragEnabled = false;
		var tool = h.Tool("Tool", Dock.Left);
		tool.Open();
		h.Pump();
		var titleBar = tool.ParentToolWindowContainer!.GetVisualDescendants().OfType<TitleBarPanel>().Single();
		var start = h.BoundsOf(titleBar).TopLeft + new Vector(30, 8);

		h.Window.MouseDown(start, MouseButton.Left);
		h.Window.MouseMove(start + new Vector(10, 0), RawInputModifiers.LeftMouseButton);
		h.Window.MouseMove(start + new Vector(400, 100), RawInputModifiers.LeftMouseButton);
		h.Pump();
		var preview = h.Window.GetVisualDescendants().OfType<FloatPreview>().Single();
		Assert.InRange(Point.Distance(h.BoundsOf(preview).TopLeft, new Point(400, 100)), 0, 2);
		var guide = h.Center(h.Window.GetVisualDescendants().OfType<DockGuideOuterRight>().Single());
		h.Window.MouseMove(guide, RawInputModifiers.LeftMouseButton);
		h.Shot("float-preview");
		Assert.Equal(Dock.Left, tool.GetCurrentSide());
		h.Window.MouseUp(guide, MouseButton.Left);
		h.Pump();

		Assert.False(tool.IsFloating);
		Assert.Equal(Dock.Right, tool.GetCurrentSide());
		Assert.Empty(h.Window.GetVisualDescendants().OfType<FloatPreview>());
	}

	[AvaloniaFact]
	public void A_layout_that_is_not_a_dock_site_layout_is_refused_before_anything_changes() {
		var h = new DockSiteHarness();
		var tool = h.Tool("Tool", Dock.Left);
		tool.Open();
		Assert.Throws<ArgumentException>(() => new DockSiteLayoutSerializer().LoadFromString(h.Site, "<Other />"));
		Assert.True(tool.IsOpen);
		Assert.Equal(DockingWindowState.Docked, tool.GetCurrentState());
	}
}
