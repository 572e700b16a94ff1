using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Xunit;
using Xunit.Abstractions;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;

public class AdvancedTabScratch(ITestOutputHelper output) {
	[AvaloniaFact]
	public void Scratch() {
		var tabs = new AdvancedTabControl { HasNewTabButton = true, HasTabCloseButtons = true, CanTabsPin = true, CanTabsDrag = true, IsActive = true, TabOverflowBehavior = TabOverflowBehavior.ScrollWithMenu };
		for (var i = 0; i < 8; i++)
			tabs.Items.Add(new AdvancedTabItem { Header = $"Document {i}", Content = new TextBlock { Text = $"Content {i}" }, LayoutKind = i == 3 ? TabLayoutKind.Pinned : TabLayoutKind.Normal });
		tabs.SelectedIndex = 1;
		var window = new Window { Width = 500, Height = 200, Content = tabs };
		ThemeProperties.SetIsAnimationEnabled(window, false);
		window.Show();
		Dispatcher.UIThread.RunJobs();
		AvaloniaHeadlessPlatform.ForceRenderTimerTick();
		window.CaptureRenderedFrame()!.Save("/tmp/tabs/a.png");
		foreach (var v in tabs.GetVisualDescendants().OfType<Control>().Where(x => x.Name?.StartsWith("PART_") == true || x is AdvancedTabItem))
			output.WriteLine($"{v.GetType().Name} {v.Name} {v.Bounds} vis={v.IsVisible}");
		foreach (var t in tabs.Items.OfType<AdvancedTabItem>()) output.WriteLine($"{t.Header} {string.Join(",", t.Classes)} sel={t.IsSelected} closable={t.CanClose} logicalParent={((global::Avalonia.LogicalTree.ILogical)t).LogicalParent}");
		output.WriteLine($"selIndex={tabs.SelectedIndex} overflowed={tabs.IsOverflowed} menu={tabs.IsMenuButtonVisible}");
	}
}
