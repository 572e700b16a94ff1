using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.Input;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using Xunit;
using Xunit.Abstractions;
using static QuaneniaSoftware.UI.Avalonia.Controls.Bars.Tests.RibbonTests;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Tests;

public class RibbonScratch(ITestOutputHelper output) {
	void Save(TopLevel w, string name) { AvaloniaHeadlessPlatform.ForceRenderTimerTick(); w.CaptureRenderedFrame()!.Save("/tmp/rib/" + name + ".png"); }
	void Dump(Visual root) {
		foreach (var v in root.GetVisualDescendants()) {
			var d = 0; for (var p = v.GetVisualParent(); p != null && p != root; p = p.GetVisualParent()) d++;
			output.WriteLine(new string(' ', d) + v.GetType().Name + " " + v.Bounds + " " + (v as StyledElement)?.Name + (v.IsVisible ? "" : " HIDDEN"));
		}
	}
	[AvaloniaFact]
	public void Job1() {
		var ribbon = NewRibbon();
		ribbon.FooterContent = "Saved";
		ribbon.TabRowToolBarContent = new RibbonTabRowToolBar { Items = { new BarButton { Label = "Share" } } };
		ribbon.AddToQuickAccessToolBar((AvaloniaObject)((RibbonGroup)((RibbonTabItem)ribbon.Items[0]!).Items[0]!).Items[0]!);
		((RibbonContextualTabGroup)ribbon.ContextualTabGroups[0]!).IsVisible = true;
		var window = Show(ribbon);
		Save(window, "job1");
		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Below;
		ribbon.AllowLabelsOnQuickAccessToolBar = true;
		Layout(window);
		Save(window, "job1b");
	}
	[AvaloniaFact]
	public void Job2() {
		var ribbon = NewRibbon();
		var window = Show(ribbon, 700);
		window.Width = 130;
		Layout(window);
		Save(window, "job2");
		foreach (var g in window.GetVisualDescendants().OfType<RibbonGroup>()) output.WriteLine(g.Label + " " + g.VariantSize + " " + g.IsEffectivelyVisible);
		var group = window.GetVisualDescendants().OfType<RibbonGroup>().First(g => g.Label == "Font");
		output.WriteLine("COLLAPSED"); Dump(group);
		group.IsPopupOpen = true;
		Layout(window);
		Save(window, "job2b");
		ribbon.LayoutMode = RibbonLayoutMode.Simplified;
		window.Width = 700;
		Layout(window);
		Save(window, "job2c");
		window.Width = 150;
		Layout(window);
		Save(window, "job2d");
		foreach (var g in window.GetVisualDescendants().OfType<BarButton>()) output.WriteLine(g.Label + " " + g.VariantSize + " " + g.IsEffectivelyVisible);
		Dump(window);
	}
	[AvaloniaFact]
	public void Job4() {
		var ribbon = NewRibbon();
		var recent = new RecentDocumentControl();
		recent.Items.Add(new RecentDocumentItem { Location = new Uri("file:///home/kim/Budget.xlsx"), LastOpenedDateTime = DateTime.Now.AddDays(-3) });
		recent.Items.Add(new RecentDocumentItem { Location = new Uri("file:///home/kim/Notes.txt"), LastOpenedDateTime = DateTime.Now });
		recent.Items.Add(new RecentDocumentItem { Location = new Uri("file:///home/kim/Plan.docx"), IsPinned = true });
		var tasks = new TaskTabControl { Items = { new TaskTabItem { Label = "Recent", Content = recent }, new TaskTabItem { Label = "Computer", Content = "Browse" } } };
		ribbon.BackstageContent = new RibbonBackstage { Items = {
			new RibbonBackstageTabItem { Label = "Info", Content = "Document info" },
			new RibbonBackstageTabItem { Label = "Open", Content = tasks },
			new RibbonBackstageHeaderSeparator(),
			new RibbonBackstageHeaderButton { Label = "Save" },
			new RibbonBackstageHeaderButton { Label = "Options", [RibbonBackstage.HeaderAlignmentProperty] = RibbonBackstageHeaderAlignment.Bottom },
		} };
		var window = Show(ribbon, 700);
		Click(window, Find<RibbonApplicationButton>(window));
		output.WriteLine("open " + ribbon.IsBackstageOpen);
		((RibbonBackstage)ribbon.BackstageContent).SelectedIndex = 1;
		Layout(window);
		Save(window, "job4");
		window.KeyPress(Key.Escape, RawInputModifiers.None);
		Layout(window);
		output.WriteLine("open after esc " + ribbon.IsBackstageOpen);
		Save(window, "job4b");
	}
	[AvaloniaFact]
	public void Job5() {
		var ribbon = NewRibbon();
		var window = Show(ribbon, 700);
		window.KeyPress(Key.LeftAlt, RawInputModifiers.Alt);
		window.KeyRelease(Key.LeftAlt, RawInputModifiers.None);
		Layout(window);
		Save(window, "job5");
		foreach (var k in window.GetVisualDescendants().OfType<KeyTip>()) output.WriteLine("tip " + k.Text + " " + k.IsEffectivelyVisible);
		window.KeyTextInput("H");
		Layout(window);
		Save(window, "job5b");
		foreach (var k in window.GetVisualDescendants().OfType<KeyTip>()) output.WriteLine("tip2 " + k.Text + " " + k.IsEffectivelyVisible);
	}
}
