using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;

public class DockSiteWindowTests {

	[AvaloniaFact]
	public void Windows_open_activate_close_and_come_back_where_they_were() {
		var h = new DockSiteHarness();
		var events = new List<string>();
		var cancel = true;
		h.Site.WindowsOpened += (_, e) => events.Add("opened " + string.Join(",", e.Windows.Select(x => x.Title)));
		h.Site.WindowsClosing += (_, e) => { events.Add("closing"); e.Cancel = cancel; };
		h.Site.WindowsClosed += (_, e) => events.Add("closed " + string.Join(",", e.Windows.Select(x => x.Title)));
		var left = h.Tool("Left", Dock.Left);
		var right = h.Tool("Right", Dock.Right);
		var doc = h.Document("Doc");
		left.Open();
		right.Open();
		doc.Open();
		h.Pump();

		left.Activate(true);
		Assert.Same(left, h.Site.ActiveWindow);
		Assert.True(left.IsActive && left.ParentContainer!.IsActive && !doc.IsActive);

		// The close button of the title bar asks first: a cancelled close leaves the window open.
		Button CloseButton() => right.ParentToolWindowContainer!.GetVisualDescendants().OfType<TitleBarPanel>().Single().Children.OfType<Button>().Single(x => x.Name == "PART_CloseButton");
		h.Click(CloseButton());
		Assert.True(right.IsOpen);
		cancel = false;
		h.Click(CloseButton());
		Assert.False(right.IsOpen);
		Assert.Null(TopLevel.GetTopLevel(right));

		right.Open();
		h.Shot("reopened");
		Assert.Equal(Dock.Right, right.GetCurrentSide());
		Assert.Same(right, h.Site.ActiveWindow);
		Assert.Equal(new[] { "opened Left", "opened Right", "opened Doc", "closing", "closing", "closed Right", "opened Right" }, events);

		// Restore puts a closed window back at its last place too.
		Assert.True(left.Close());
		left.Restore();
		h.Pump();
		Assert.True(left.IsOpen);
		Assert.Equal(Dock.Left, left.GetCurrentSide());
	}
}
