using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Xunit;
using static QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests.AdvancedTabControlTests;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;

/// <summary>
/// The rules the advanced tab control's job rests on: how its panel lays out and shrinks the tab kinds, its keyboard
/// shortcuts, when a tab closes, how a bound list reorders, and the template settings of the strip placement.
/// </summary>
public class AdvancedTabRulesTests {

	private static AdvancedTabControl Create(params (string Header, TabLayoutKind Kind)[] tabs) {
		var control = new AdvancedTabControl();
		foreach (var (header, kind) in tabs)
			control.Items.Add(new AdvancedTabItem { Header = header, Content = header, LayoutKind = kind });
		return control;
	}

	[AvaloniaFact]
	public void PanelOrdersTheKindsAndShrinksOnlyTabsThatAreNotPinned() {
		var (window, tabs) = Show(Create(("Preview tab", TabLayoutKind.Preview), ("Normal one", TabLayoutKind.Normal), ("Pinned tab", TabLayoutKind.Pinned), ("Normal two", TabLayoutKind.Normal)), 900);
		var natural = tabs.Items.OfType<AdvancedTabItem>().ToDictionary(x => x, x => x.Bounds.Width);
		Assert.Equal(new[] { "Pinned tab", "Normal one", "Normal two", "Preview tab" }, tabs.Items.OfType<AdvancedTabItem>().OrderBy(x => x.Bounds.X).Select(x => (string)x.Header!));

		// Shrink (the default) takes the excess from the normal and preview tabs, down to the least extent
		window.Width = 200;
		Render(window);
		Assert.Equal(natural[Tab(tabs, "Pinned tab")], Tab(tabs, "Pinned tab").Bounds.Width);
		Assert.All(tabs.Items.OfType<AdvancedTabItem>().Where(x => x.LayoutKind != TabLayoutKind.Pinned), x => Assert.InRange(x.Bounds.Width, tabs.MinTabExtent, natural[x] - 1));
		Assert.False(tabs.IsOverflowed);

		// Scroll keeps the tabs whole and overflows the strip, with scroll buttons
		tabs.TabOverflowBehavior = TabOverflowBehavior.Scroll;
		Render(window);
		Assert.All(tabs.Items.OfType<AdvancedTabItem>(), x => Assert.Equal(natural[x], x.Bounds.Width));
		Assert.True(tabs.IsOverflowed);
		Assert.True(tabs.AreScrollButtonsVisible);
		Assert.False(tabs.IsMenuButtonVisible);
	}

	[AvaloniaFact]
	public void KeyboardSwitchesTabsAndPicksThemByKind() {
		// A tab selected before the tabs show stays selected
		var tabs = Create(("A", TabLayoutKind.Normal), ("P", TabLayoutKind.Pinned), ("B", TabLayoutKind.Normal), ("C", TabLayoutKind.Normal));
		tabs.SelectedIndex = 3;
		var (window, _) = Show(tabs);
		Assert.Equal("C", (tabs.SelectedItem as AdvancedTabItem)?.Header);
		Tab(tabs, "C").Focus();

		void Press(Key key, RawInputModifiers modifiers, string expected) {
			window.KeyPress(key, modifiers);
			Render(window);
			Assert.Equal(expected, (tabs.SelectedItem as AdvancedTabItem)?.Header);
		}
		// Next and previous follow the tabs as they show, pinned first, and wrap around; digits count within a kind, 9 is the last
		Press(Key.D1, RawInputModifiers.Control | RawInputModifiers.Alt, "P");
		Press(Key.Tab, RawInputModifiers.Control, "A");
		Press(Key.Tab, RawInputModifiers.Control | RawInputModifiers.Shift, "P");
		Press(Key.Tab, RawInputModifiers.Control | RawInputModifiers.Shift, "C");
		Press(Key.D2, RawInputModifiers.Control, "B");
		Press(Key.D9, RawInputModifiers.Control, "C");
		tabs.IsTabKeyboardAccessEnabled = false;
		Press(Key.D1, RawInputModifiers.Control, "C");
	}

	[AvaloniaFact]
	public void TabsCloseUnlessCancelledOrNotClosable() {
		var (window, tabs) = Show(Create(("A", TabLayoutKind.Normal), ("B", TabLayoutKind.Normal), ("C", TabLayoutKind.Normal)));
		tabs.HasTabCloseButtons = true;
		tabs.TabClosing += (s, e) => e.Cancel = (string?)e.TabItem?.Header == "A";
		Tab(tabs, "B").CanClose = false;
		Render(window);

		Assert.False(Tab(tabs, "A").Close());
		Assert.DoesNotContain(":closable", Tab(tabs, "B").Classes);
		Assert.False(Tab(tabs, "B").Close());
		Assert.Equal(3, tabs.Items.Count);

		// A middle click closes a tab only when the control allows it
		var c = Tab(tabs, "C");
		Click(window, Center(c, window), MouseButton.Middle);
		Assert.Contains(c, tabs.Items);
		tabs.CanTabsCloseOnMiddleClick = true;
		Click(window, Center(c, window), MouseButton.Middle);
		Assert.DoesNotContain(c, tabs.Items);

		// A tab of a bound list closes by leaving the list
		var list = new ObservableCollection<string> { "X", "Y" };
		tabs.Items.Clear();
		tabs.ItemsSource = list;
		Render(window);
		Assert.True(((AdvancedTabItem)tabs.ContainerFromIndex(1)!).Close());
		Assert.Equal(new[] { "X" }, list);
	}

	[AvaloniaFact]
	public void DragReordersABoundListWithinTheTabKind() {
		var list = new ObservableCollection<string> { "Pinned", "One", "Two", "Three" };
		var tabs = new AdvancedTabControl { ItemsSource = list, CanTabsDrag = true };
		var (window, _) = Show(tabs, 600);
		var pinned = (AdvancedTabItem)tabs.ContainerFromIndex(0)!;
		pinned.LayoutKind = TabLayoutKind.Pinned;
		Render(window);

		void Drag(AdvancedTabItem tab, double by) {
			var start = Center(tab, window);
			window.MouseDown(start, MouseButton.Left);
			for (var x = Math.Sign(by) * 10d; Math.Abs(x) <= Math.Abs(by); x += Math.Sign(by) * 10)
				window.MouseMove(start + new Point(x, 0));
			window.MouseUp(start + new Point(by, 0), MouseButton.Left);
			Render(window);
		}
		// A normal tab moves among the normal tabs; a pinned tab can't leave the pinned ones
		Drag((AdvancedTabItem)tabs.ContainerFromIndex(3)!, -400);
		Assert.Equal(new[] { "Pinned", "Three", "One", "Two" }, list);
		Assert.Equal("Three", tabs.SelectedItem);
		Drag((AdvancedTabItem)tabs.ContainerFromIndex(0)!, 400);
		Assert.Equal(new[] { "Pinned", "Three", "One", "Two" }, list);
	}

	[AvaloniaFact]
	public void DragLeavesABoundArrayAsItIs() {
		var array = new[] { "One", "Two", "Three" };
		var tabs = new AdvancedTabControl { ItemsSource = array, CanTabsDrag = true };
		var (window, _) = Show(tabs, 600);
		var start = Center(tabs.ContainerFromIndex(2)!, window);
		window.MouseDown(start, MouseButton.Left);
		for (var x = 10; x <= 300; x += 10)
			window.MouseMove(start - new Point(x, 0));
		window.MouseUp(start - new Point(300, 0), MouseButton.Left);
		Render(window);
		Assert.Equal(new[] { "One", "Two", "Three" }, array);
	}

	[AvaloniaFact]
	public void ATabThatIsItsOwnItemInheritsTheDataContext() {
		var tabs = Create(("A", TabLayoutKind.Normal));
		tabs.DataContext = "Model";
		Show(tabs);
		Assert.Equal("Model", Tab(tabs, "A").DataContext);
	}

	[AvaloniaFact]
	public void TemplateSettingsFollowTheStripPlacementAndTheSelectedFirstTab() {
		var (window, tabs) = Show(Create(("A", TabLayoutKind.Normal), ("B", TabLayoutKind.Normal)));
		tabs.BorderThickness = new Thickness(1, 2, 3, 4);
		tabs.CornerRadius = new CornerRadius(4);
		Render(window);
		var settings = tabs.TemplateSettings;
		Assert.Equal(new Thickness(1, 2, 3, 4), settings.RotatedBorderThickness);
		Assert.Equal(new CornerRadius(0, 4, 4, 4), settings.RotatedCornerRadius);

		// With the second tab selected the near corner is rounded again; a highlight squares the corners on its side
		tabs.SelectedIndex = 1;
		tabs.HighlightThickness = new Thickness(0, 2, 0, 0);
		tabs.TabStripPlacement = Dock.Bottom;
		Render(window);
		Assert.Equal(new Thickness(1, 4, 3, 2), settings.RotatedBorderThickness);
		Assert.Equal(new Thickness(0, 0, 0, 2), settings.RotatedHighlightThickness);
		Assert.Equal(new CornerRadius(4, 4, 0, 0), settings.RotatedCornerRadius);
		Assert.True(tabs.Classes.Contains(":bottom"));
		Assert.True(Tab(tabs, "B").TranslatePoint(default, tabs)!.Value.Y > tabs.Bounds.Height / 2);
	}

}
