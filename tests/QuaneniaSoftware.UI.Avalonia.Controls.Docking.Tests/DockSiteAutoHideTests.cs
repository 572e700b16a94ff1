using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;

public class DockSiteAutoHideTests {

	[AvaloniaFact]
	public void A_pinned_off_tool_window_shows_in_the_side_strip_and_opens_in_a_popup() {
		var h = new DockSiteHarness();
		var tool = h.Tool("Explorer", Dock.Left);
		tool.Open();
		h.Document("Doc").Open();
		h.Pump();
		Button Pin() => tool.ParentToolWindowContainer!.GetVisualDescendants().OfType<Button>().Single(x => x.Name == "PART_AutoHideButton");

		h.Click(Pin());
		Assert.Equal(DockingWindowState.AutoHide, tool.GetCurrentState());
		Assert.Null(TopLevel.GetTopLevel(tool));
		var tab = h.Site.GetVisualDescendants().OfType<AutoHideTabItem>().Single();
		Assert.True(tab.IsEffectivelyVisible && h.BoundsOf(tab).Left < 30);
		// A container left behind for the way back takes no room: it does not show beside the grown workspace.
		Assert.All(h.Site.GetVisualDescendants().OfType<ToolWindowContainer>(), x => Assert.Equal(default, x.Bounds.Size));
		h.Shot("autohide");

		h.Click(tab);
		h.Shot("autohide-popup");
		Assert.True(tool.IsAutoHidePopupOpen && h.Site.PrimaryDockHost!.IsAutoHidePopupOpen);
		Assert.True(TopLevel.GetTopLevel(tool) == h.Window && tool.Bounds.Width > 100);

		// The pin of the container in the popup docks it back.
		h.Click(Pin());
		Assert.Equal(DockingWindowState.Docked, tool.GetCurrentState());
		Assert.Equal(Dock.Left, tool.GetCurrentSide());
		Assert.False(h.Site.PrimaryDockHost!.IsAutoHidePopupOpen);
		Assert.Empty(h.Site.GetVisualDescendants().OfType<AutoHideTabItem>());
	}
}
