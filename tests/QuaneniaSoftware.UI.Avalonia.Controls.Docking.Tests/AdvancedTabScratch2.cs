using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Xunit;
using Xunit.Abstractions;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;

public class ProbeTabControl : AdvancedTabControl {
	public ITestOutputHelper? Out;
	protected override void PrepareContainerForItemOverride(Control element, object? item, int index) {
		Out?.WriteLine($"prepare {index}: parent={element.Parent} icfc={ItemsControl.ItemsControlFromItemContainer(element)} sel={SelectedIndex}");
		base.PrepareContainerForItemOverride(element, item, index);
		Out?.WriteLine($"  after prepare {index}: isSet={element.IsSet(TabItem.IsSelectedProperty)} val={element.GetValue(TabItem.IsSelectedProperty)}");
	}
	protected override void ContainerForItemPreparedOverride(Control c, object? item, int index) {
		Out?.WriteLine($"  prepared {index}: isSet={c.IsSet(TabItem.IsSelectedProperty)} val={c.GetValue(TabItem.IsSelectedProperty)}");
		base.ContainerForItemPreparedOverride(c, item, index);
		Out?.WriteLine($"  after prepared {index}: sel={SelectedIndex}");
	}
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
		base.OnPropertyChanged(change);
		if (change.Property == SelectedIndexProperty) Out?.WriteLine($"SelectedIndex {change.OldValue}->{change.NewValue} ");
	}
	protected override Type StyleKeyOverride => typeof(AdvancedTabControl);
}

public class AdvancedTabScratch2(ITestOutputHelper output) {
	[AvaloniaFact]
	public void Probe() {
		var tabs = new ProbeTabControl { Out = output, HasTabCloseButtons = true };
		for (var i = 0; i < 3; i++)
			tabs.Items.Add(new AdvancedTabItem { Header = $"D{i}" });
		tabs.ItemsSource = null;
		tabs.SelectedIndex = 1;
		var window = new Window { Width = 500, Height = 200, Content = tabs };
		window.Show();
		Dispatcher.UIThread.RunJobs();
		output.WriteLine($"final {tabs.SelectedIndex}");
		var plain = new TabControl();
		for (var i = 0; i < 3; i++) plain.Items.Add(new TabItem { Header = $"D{i}" });
		plain.SelectedIndex = 1;
		window.Content = plain;
		Dispatcher.UIThread.RunJobs();
		output.WriteLine($"plain final {plain.SelectedIndex}");
		var t2 = new ProbeTabControl { Out = output, HasTabCloseButtons = true, ItemsSource = new[] { "a", "b" } };
		window.Content = t2;
		Dispatcher.UIThread.RunJobs();
	}
}
