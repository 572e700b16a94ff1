using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;

public class DockSiteLayoutTests {

	[AvaloniaFact]
	public void Tool_windows_dock_on_their_sides_around_the_workspace() {
		var h = new DockSiteHarness();
		var tools = new[] { h.Tool("Left", Dock.Left), h.Tool("Top", Dock.Top), h.Tool("Right", Dock.Right), h.Tool("Bottom", Dock.Bottom) };
		var doc = h.Document("Doc");
		foreach (var tool in tools)
			tool.Open();
		doc.Open();
		h.Shot("layout");

		var workspace = h.BoundsOf(h.Site.PrimaryDockHost!.Workspace!);
		foreach (var tool in tools) {
			Assert.Equal(DockingWindowState.Docked, tool.GetCurrentState());
			Assert.Equal(tool.DefaultDockSide, tool.GetCurrentSide());
			var container = h.BoundsOf(tool.ParentToolWindowContainer!);
			Assert.True(container.Width > 50 && container.Height > 50, tool.Title);
			Assert.True(tool.DefaultDockSide switch {
				Dock.Left => container.Right <= workspace.Left,
				Dock.Right => container.Left >= workspace.Right,
				Dock.Top => container.Bottom <= workspace.Top,
				_ => container.Top >= workspace.Bottom,
			}, tool.Title);
			Assert.True(tool.IsEffectivelyVisible && tool.Bounds.Height > 0, tool.Title);
		}
		Assert.Equal(DockingWindowState.Document, doc.GetCurrentState());
		Assert.True(workspace.Contains(h.BoundsOf(doc)));
	}
}
