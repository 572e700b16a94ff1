using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Headless.XUnit;
using Avalonia.Layout;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Tests;

public class BarButtonTests {

	[AvaloniaFact]
	public void SplitButtonRunsItsCommandAndOpensItsMenuFromTheToggle() {
		var executed = new List<object?>();
		var command = new DelegateCommand<object?>(executed.Add);
		var menuItem = new BarMenuItem("Paste special") { Command = command, CommandParameter = "special" };
		var split = new BarSplitButton { Label = "Paste", VariantSize = VariantSize.Large, Command = command, CommandParameter = "paste" };
		split.Items.Add(menuItem);
		var popup = new BarPopupButton { Label = "Styles", VariantSize = VariantSize.Medium };
		popup.Items.Add(new BarMenuItem("Heading"));
		var window = BarTestHelper.Show(new StackPanel { Orientation = Orientation.Horizontal, Children = { split, popup } });
		Assert.True(window.Renders(split, "split-button"));
		Assert.True(window.Renders(popup));

		window.Click(split.Part<Border>("PART_MainPart"));
		Assert.Equal(["paste"], executed);
		Assert.False(split.IsOpen);

		window.Click(split.Part<Border>("PART_PopupToggle"));
		Assert.True(split.IsOpen);
		Assert.True(window.Renders(menuItem, "split-button-open"));
		window.Click(menuItem);
		Assert.Equal(["paste", "special"], executed);
		Assert.False(split.IsOpen);

		window.Click(popup);
		Assert.True(popup.IsOpen);
	}

	[AvaloniaFact]
	public void ButtonsShowTheirPartsForTheirVariantSize() {
		var icon = new Border { Width = 16, Height = 16 };
		var small = new BarButton { Label = "Bold", SmallIcon = icon };
		var medium = new BarButton { Label = "Bold", SmallIcon = new Border(), VariantSize = VariantSize.Medium };
		var large = new BarPopupButton { Label = "Table styles", VariantSize = VariantSize.Large };
		var collapsed = new BarButton { Label = "Gone", VariantSize = VariantSize.Collapsed };
		var none = new BarPopupButton { Label = "Gone", VariantSize = VariantSize.Collapsed };
		BarTestHelper.Show(new StackPanel { Orientation = Orientation.Horizontal, Children = { small, medium, large, collapsed, none } });

		Assert.False(small.Part<TextBlock>("PART_Label").IsVisible);
		Assert.True(small.Part<ContentPresenter>("PART_Icon").IsVisible);
		Assert.True(medium.Part<TextBlock>("PART_Label").IsVisible);
		Assert.True(medium.Part<ContentPresenter>("PART_Icon").IsVisible);
		Assert.True(large.Part<Primitives.TwoLineLabel>("PART_LargeLabel").IsVisible);
		Assert.Equal(("Table", "styles"), (large.Part<Primitives.TwoLineLabel>("PART_LargeLabel").Line1Text, large.Part<Primitives.TwoLineLabel>("PART_LargeLabel").Line2Text));
		Assert.False(collapsed.IsVisible);
		Assert.False(none.IsVisible);
	}

	[AvaloniaFact]
	public void SplitButtonFollowsItsCommands() {
		var canExecute = false;
		var split = new BarSplitButton { Label = "Paste", Command = new DelegateCommand<object?>(_ => { }, _ => canExecute) };
		split.Items.Add(new BarMenuItem("Paste special"));
		var window = BarTestHelper.Show(split);
		Assert.False(split.IsEffectivelyEnabled);

		// With its own opening command the menu opens while the main command cannot run.
		split.PopupOpeningCommand = new DelegateCommand<object?>(_ => { });
		Assert.True(split.IsEffectivelyEnabled);
		var clicked = false;
		split.Click += (_, _) => clicked = true;
		window.Click(split.Part<Border>("PART_MainPart"));
		Assert.False(clicked);
		window.Click(split.Part<Border>("PART_PopupToggle"));
		Assert.True(split.IsOpen);
	}

	[AvaloniaFact]
	public void ToggleButtonsAreCheckedBeforeTheirCommandRuns() {
		var seen = new List<bool>();
		var toggle = new BarToggleButton { Label = "Bold" };
		toggle.Command = new DelegateCommand<object?>(_ => seen.Add(toggle.IsChecked));
		var splitToggle = new BarSplitToggleButton { Label = "Underline" };
		splitToggle.Command = new DelegateCommand<object?>(_ => seen.Add(splitToggle.IsChecked));
		var window = BarTestHelper.Show(new StackPanel { Children = { toggle, splitToggle } });

		window.Click(toggle);
		window.Click(splitToggle.Part<Border>("PART_MainPart"));
		Assert.Equal([true, true], seen);
		Assert.True(toggle.Classes.Contains(":checked") && splitToggle.Classes.Contains(":checked"));
	}
}
