using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;

public class DockSiteSerializationTests {

	[AvaloniaFact]
	public void A_saved_layout_restores_docked_auto_hidden_floating_windows_and_documents_in_a_new_site() {
		var first = new DockSiteHarness();
		var left = first.Tool("Left", Dock.Left);
		var right = first.Tool("Right", Dock.Right);
		var bottom = first.Tool("Bottom", Dock.Bottom);
		var doc = first.Document("Doc");
		foreach (var window in new DockingWindow[] { left, right, bottom, doc })
			window.Open();
		right.AutoHide();
		bottom.Float();
		var closed = first.Tool("Closed", Dock.Top);
		closed.Open();
		closed.Close();
		first.Pump();
		var xml = new DockSiteLayoutSerializer().SaveToString(first.Site);
		first.Window.Close();

		// A new session makes its windows again as the layout names them.
		var second = new DockSiteHarness();
		var serializer = new DockSiteLayoutSerializer();
		serializer.DeserializeWindow += (_, e) => {
			if (e.Node.Kind == DockingWindowItemKind.Document)
				second.Site.DocumentWindows.Add((DocumentWindow)(e.Window = new DocumentWindow { Title = e.Node.Title }));
			else
				second.Site.ToolWindows.Add((ToolWindow)(e.Window = new ToolWindow { Title = e.Node.Title }));
		};
		serializer.LoadFromString(second.Site, xml);
		second.Shot("layout-restored");

		DockingWindow Find(DockingWindow original) => second.Site.FindDockingWindow(original.UniqueId)!;
		Assert.Equal(Dock.Left, ((ToolWindow)Find(left)).GetCurrentSide());
		Assert.Equal(DockingWindowState.AutoHide, Find(right).GetCurrentState());
		Assert.Equal(Dock.Right, ((ToolWindow)Find(right)).GetCurrentSide());
		Assert.True(Find(bottom).IsFloating && Find(bottom).IsOpen);
		Assert.Equal(DockingWindowState.Document, Find(doc).GetCurrentState());
		Assert.Equal("Doc", Find(doc).Title);
		Assert.Single(second.Site.GetVisualDescendants().OfType<FloatingWindowControl>());

		// A window closed before the save comes back where it was.
		Assert.False(Find(closed).IsOpen);
		Find(closed).Open();
		second.Pump();
		Assert.Equal(Dock.Top, ((ToolWindow)Find(closed)).GetCurrentSide());
	}
}
