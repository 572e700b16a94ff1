using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Tests;

public class StandaloneToolBarTests {

	[AvaloniaFact]
	public void ToolBarMovesTheItemsThatDoNotFitToItsOverflowMenu() {
		var executed = new List<object?>();
		var command = new DelegateCommand<object?>(executed.Add);
		var toolBar = new StandaloneToolBar();
		for (var i = 1; i <= 6; i++)
			toolBar.Items.Add(new BarButton { Label = $"Command {i}", Command = command, CommandParameter = i });
		var window = BarTestHelper.Show(new StackPanel { Children = { toolBar } }, 800);
		var overflowButton = toolBar.Part<StandaloneToolBarOverflowButton>("PART_OverflowButton");
		Assert.False(toolBar.IsOverflowed);
		Assert.False(overflowButton.IsVisible);
		Assert.True(window.Renders(toolBar, "toolbar"));

		toolBar.Width = 250;
		Dispatcher.UIThread.RunJobs();
		Assert.True(toolBar.IsOverflowed);
		var last = (Control)toolBar.Items[5]!;
		Assert.IsType<StandaloneToolBarOverflowPanel>(last.GetVisualParent());
		Assert.IsType<StandaloneToolBarPanel>(((Control)toolBar.Items[0]!).GetVisualParent());
		window.Click(overflowButton);
		Assert.True(window.Renders(last, "toolbar-overflow"));
		// Using an item of the menu closes it, so that it does not stay over the bar
		window.Click(last);
		Assert.Equal([6], executed);
		Assert.False(overflowButton.Flyout!.IsOpen);

		toolBar.Width = double.NaN;
		Dispatcher.UIThread.RunJobs();
		Assert.False(toolBar.IsOverflowed);
		Assert.IsType<StandaloneToolBarPanel>(last.GetVisualParent());
	}

	[AvaloniaFact]
	public void VerticalToolBarOverflowsWhatCannotStandVerticallyAndTheSeparatorAfterIt() {
		var combo = new BarComboBox { ItemsSource = new[] { "Arial" } };
		var separator = new BarSeparator();
		var button = new BarButton { Label = "Bold" };
		var standing = new BarSeparator();
		var toolBar = new StandaloneToolBar { Orientation = Orientation.Vertical, Items = { new BarButton { Label = "Italic" }, combo, separator, button, standing, new BarButton { Label = "Underline" } } };
		BarTestHelper.Show(toolBar);
		Assert.True(toolBar.IsOverflowed);
		Assert.IsType<StandaloneToolBarOverflowPanel>(combo.GetVisualParent());
		Assert.IsType<StandaloneToolBarOverflowPanel>(separator.GetVisualParent());
		Assert.IsType<StandaloneToolBarPanel>(button.GetVisualParent());
		Assert.Equal(Orientation.Horizontal, BarControlService.GetItemLayoutOrientation(combo));
		Assert.Equal(Orientation.Vertical, BarControlService.GetItemLayoutOrientation(button));
		// A separator takes the orientation it is laid out in
		Assert.True(standing.Classes.Contains(":vertical"));
		Assert.True(separator.Classes.Contains(":horizontal"));
		Assert.False(separator.Classes.Contains(":vertical"));
	}
}
