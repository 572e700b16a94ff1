using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;

public class DockSiteSwitcherTests {

	[AvaloniaFact]
	public void Ctrl_tab_opens_the_switcher_over_the_site_and_releasing_ctrl_activates_the_choice() {
		var h = new DockSiteHarness();
		var tool = h.Tool("Tool", Dock.Left);
		var a = h.Document("A");
		var b = h.Document("B");
		tool.Open();
		a.Open();
		b.Open();
		h.Pump();
		var switcher = new StandardSwitcher();
		h.Site.Switcher = switcher;
		a.Activate(true);
		b.Activate(true);

		// The most recent window after the active one comes first; each Tab goes one further.
		h.Window.KeyPressQwerty(PhysicalKey.Tab, RawInputModifiers.Control);
		h.Shot("switcher");
		Assert.True(switcher.IsOpen);
		Assert.Same(a, switcher.SelectedWindow);
		Assert.Equal(new[] { "B", "A", "Tool" }, h.Window.GetVisualDescendants().OfType<StandardSwitcherItem>().Select(x => x.Content));
		h.Window.KeyPressQwerty(PhysicalKey.Tab, RawInputModifiers.Control);
		Assert.Same(tool, switcher.SelectedWindow);

		h.Window.KeyReleaseQwerty(PhysicalKey.ControlLeft, RawInputModifiers.None);
		h.Pump();
		Assert.False(switcher.IsOpen);
		Assert.Same(tool, h.Site.ActiveWindow);
		Assert.Empty(h.Window.GetVisualDescendants().OfType<StandardSwitcherItem>());
	}
}
