using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;

/// <summary>
/// The advanced tab control's job: pinned tabs first, overflow with its menu, the new-tab button, closing and drag-reordering
/// tabs, all through its theme and the pointer.
/// </summary>
public class AdvancedTabControlTests {

	internal static (Window Window, AdvancedTabControl Tabs) Show(AdvancedTabControl tabs, double width = 420) {
		var window = new Window { Width = width, Height = 160, Content = tabs };
		ThemeProperties.SetIsAnimationEnabled(window, false);
		window.Show();
		Render(window);
		return (window, tabs);
	}

	internal static void Render(Window window) {
		Dispatcher.UIThread.RunJobs();
		AvaloniaHeadlessPlatform.ForceRenderTimerTick();
		Dispatcher.UIThread.RunJobs();
	}

	internal static AdvancedTabItem Tab(AdvancedTabControl tabs, string header) => tabs.Items.OfType<AdvancedTabItem>().Single(x => (string?)x.Header == header);

	internal static T Part<T>(Visual root, string name) where T : Control => root.GetVisualDescendants().OfType<T>().First(x => x.Name == name);

	internal static Point Center(Visual visual, Window window) => visual.TranslatePoint(new Point(visual.Bounds.Width / 2, visual.Bounds.Height / 2), window)!.Value;

	internal static void Click(Window window, Point point, MouseButton button = MouseButton.Left) {
		window.MouseDown(point, button);
		window.MouseUp(point, button);
		Render(window);
	}

	[AvaloniaFact]
	public void PinsOverflowsAddsClosesAndReordersTabs() {
		var tabs = new AdvancedTabControl {
			HasNewTabButton = true, HasTabCloseButtons = true, CanTabsDrag = true, CanTabsPin = true, IsActive = true,
			TabOverflowBehavior = TabOverflowBehavior.ScrollWithMenu,
		};
		for (var i = 0; i < 6; i++)
			tabs.Items.Add(new AdvancedTabItem { Header = $"Doc {i}", Content = $"Content {i}", LayoutKind = (i == 4) ? TabLayoutKind.Pinned : TabLayoutKind.Normal });
		var added = 0;
		tabs.NewTabRequested += (s, e) => tabs.SelectedItem = tabs.Items[tabs.Items.Add(new AdvancedTabItem { Header = $"New {++added}" })];
		var closing = new List<object?>();
		tabs.TabClosing += (s, e) => closing.Add(e.TabItem?.Header);
		var reordered = new List<object?>();
		tabs.TabDragReordered += (s, e) => reordered.Add(e.TabItem?.Header);
		var (window, _) = Show(tabs);

		// The pinned tab leads the strip; the tabs overflow it, so the menu button shows and lists every tab
		Assert.Equal(0, Tab(tabs, "Doc 4").Bounds.X);
		Assert.True(Tab(tabs, "Doc 0").Bounds.X > 0);
		Assert.True(tabs.IsOverflowed);
		Assert.True(tabs.Classes.Contains(":overflowed"));
		var menuButton = Part<Button>(tabs, "PART_MenuButton");
		Assert.True(menuButton.IsEffectivelyVisible);
		Click(window, Center(menuButton, window));
		var menu = Assert.IsType<MenuFlyout>(menuButton.Flyout);
		Assert.True(menu.IsOpen);
		Assert.Equal(new object?[] { "Doc 0", "Doc 1", "Doc 2", "Doc 3", "Doc 4", "Doc 5" }, menu.Items.OfType<MenuItem>().Select(x => x.Header));

		// Picking the last tab in the menu selects it and scrolls it into view
		var last = menu.Items.OfType<MenuItem>().Last();
		last.Command!.Execute(last.CommandParameter);
		menu.Hide();
		Render(window);
		Assert.Same(Tab(tabs, "Doc 5"), tabs.SelectedItem);
		Assert.True(Part<ScrollableOverflowPresenter>(tabs, "PART_HeaderPresenter").ScrollOffset > 0);
		Assert.True(ScrollableOverflowPresenter.IsDescendantVisibleWithin(Tab(tabs, "Doc 5")));

		// The new-tab button asks for a tab, which the handler adds
		Click(window, Center(Part<NewTabButton>(tabs, "PART_NewTabButton"), window));
		Assert.Equal(1, added);
		Assert.Equal("New 1", (tabs.SelectedItem as AdvancedTabItem)?.Header);

		// The close button of the selected tab closes it; its pin button pins it, which moves it to the front
		var newTab = Tab(tabs, "New 1");
		Click(window, Center(Part<Button>(newTab, "PART_CloseButton"), window));
		Assert.Equal(new object?[] { "New 1" }, closing);
		Assert.DoesNotContain(newTab, tabs.Items);
		tabs.SelectedItem = Tab(tabs, "Doc 1");
		window.Width = 900;
		Render(window);
		Click(window, Center(Part<Button>(Tab(tabs, "Doc 1"), "PART_PinButton"), window));
		Assert.Equal(TabLayoutKind.Pinned, Tab(tabs, "Doc 1").LayoutKind);
		Assert.True(Tab(tabs, "Doc 1").Bounds.X < Tab(tabs, "Doc 0").Bounds.X);

		// Dragging a normal tab past its neighbour reorders the items
		var doc0 = Tab(tabs, "Doc 0");
		var start = Center(doc0, window);
		window.MouseDown(start, MouseButton.Left);
		for (var x = 10; x <= doc0.Bounds.Width + 20; x += 10)
			window.MouseMove(start + new Point(x, 0));
		window.MouseUp(start + new Point(doc0.Bounds.Width + 20, 0), MouseButton.Left);
		Render(window);
		Assert.Equal(new object?[] { "Doc 0" }, reordered);
		Assert.Equal(new object?[] { "Doc 1", "Doc 2", "Doc 0", "Doc 3", "Doc 4", "Doc 5" }, tabs.Items.OfType<AdvancedTabItem>().Select(x => x.Header));
		Assert.Same(doc0, tabs.SelectedItem);
		Assert.True(doc0.Bounds.X > Tab(tabs, "Doc 2").Bounds.X);
	}

}
