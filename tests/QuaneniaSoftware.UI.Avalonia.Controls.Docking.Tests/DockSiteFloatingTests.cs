using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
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

	[AvaloniaFact]
	public void A_document_tab_torn_off_into_a_native_window_drags_it_with_the_pointer() {
		var h = new DockSiteHarness(isHosted: false);
		var a = h.Document("A");
		var b = h.Document("B");
		a.Open();
		b.Open();
		h.Pump();
		var tab = h.Site.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().Single(x => x.DataContext == b);
		var point = h.BoundsOf(tab).TopLeft + new Vector(10, 12);
		h.Window.MouseDown(point, MouseButton.Left);
		h.Pump();
		h.Window.MouseMove(point += new Vector(0, 60), RawInputModifiers.LeftMouseButton);
		h.Pump();
		var window = Assert.IsAssignableFrom<ChromedWindow>(TopLevel.GetTopLevel(b));

		// The input keeps arriving at the dock site's window, which keeps the pointer captured: the floating window keeps
		// its place under the pointer.
		IInputElement? captured = null;
		h.Window.AddHandler(InputElement.PointerMovedEvent, (_, e) => captured = e.Pointer.Captured, handledEventsToo: true);
		var grips = new List<PixelVector>();
		for (var i = 0; i < 3; i++) {
			h.Window.MouseMove(point += new Vector(10, 20), RawInputModifiers.LeftMouseButton);
			h.Pump();
			grips.Add(window.Position - h.Window.PointToScreen(point));
		}
		Assert.Same(h.Window, captured);
		Assert.Single(grips.Distinct());
		h.Window.MouseUp(point, MouseButton.Left);
		h.Pump();
		Assert.True(b.IsFloating);
	}

	[AvaloniaFact]
	public void The_tab_of_a_document_alone_in_a_native_window_tears_it_off_into_a_window_in_its_place() {
		var h = new DockSiteHarness(isHosted: false);
		var doc = h.Document("Doc");
		doc.Open();
		doc.Float();
		h.Pump();
		var source = Assert.IsAssignableFrom<ChromedWindow>(TopLevel.GetTopLevel(doc));
		var place = source.PointToScreen(doc.ParentContainer!.TranslatePoint(default, source)!.Value);
		var tab = source.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().Single();
		var point = tab.TranslatePoint(new Point(10, 12), source)!.Value;
		source.MouseDown(point, MouseButton.Left);
		h.Pump();
		source.MouseMove(point + new Vector(0, 20), RawInputModifiers.LeftMouseButton);
		h.Pump();

		// The window that the document leaves closes; the new one stays under the pointer, where the container was
		var window = Assert.IsAssignableFrom<ChromedWindow>(TopLevel.GetTopLevel(doc));
		Assert.NotSame(source, window);
		Assert.Equal(place, window.Position);
		window.KeyPress(Key.Escape, RawInputModifiers.LeftMouseButton, PhysicalKey.Escape, null);
		h.Pump();
	}

	[AvaloniaFact]
	public void Escape_during_a_tab_tear_off_puts_the_document_back_in_its_tab_group() {
		var h = new DockSiteHarness();
		var a = h.Document("A");
		var b = h.Document("B");
		a.Open();
		b.Open();
		h.Pump();
		var group = a.ParentContainer;
		var point = h.BoundsOf(h.Site.GetVisualDescendants().OfType<DockingWindowContainerTabItem>().Single(x => x.DataContext == b)).TopLeft + new Vector(10, 12);
		h.Window.MouseDown(point, MouseButton.Left);
		h.Pump();
		for (var i = 1; i <= 3; i++) {
			h.Window.MouseMove(point + new Vector(20 * i, 60 * i), RawInputModifiers.LeftMouseButton);
			h.Pump();
		}
		Assert.True(b.IsFloating);

		h.Window.KeyPress(Key.Escape, RawInputModifiers.LeftMouseButton, PhysicalKey.Escape, null);
		h.Pump();
		Assert.Same(group, b.ParentContainer);
		Assert.Empty(h.Site.GetVisualDescendants().OfType<FloatingWindowControl>());
		h.Window.MouseUp(point + new Vector(60, 180), MouseButton.Left);
		h.Pump();
		Assert.Same(group, b.ParentContainer);
	}
}
