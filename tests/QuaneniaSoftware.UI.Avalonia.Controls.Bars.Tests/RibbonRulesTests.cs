using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using Xunit;
using static QuaneniaSoftware.UI.Avalonia.Controls.Bars.Tests.RibbonTests;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Tests;

/// <summary>
/// The rules the ribbon's jobs rest on.
/// </summary>
public class RibbonRulesTests {

	private static RibbonQuickAccessToolBar Qat(Ribbon ribbon) => (RibbonQuickAccessToolBar)ribbon.QuickAccessToolBarContent;

	private static BarMenuItem MenuItem(BarPopupButtonBase button, string label)
		=> button.Items.OfType<BarMenuItem>().Single(x => x.Label == label);

	[AvaloniaFact]
	public void QuickAccessToolBarGoesWhereItsLocationAndModeSay() {
		// An item added before the ribbon is shown stays in its toolbar
		var ribbon = NewRibbon();
		var paste = (BarButton)((RibbonGroup)((RibbonTabItem)ribbon.Items[0]!).Items[0]!).Items[0]!;
		ribbon.AddToQuickAccessToolBar(paste);
		DockPanel.SetDock(ribbon, Dock.Top);
		var window = new Window { Content = new DockPanel { Children = { ribbon } } };
		window.Show();
		Layout(window);
		var qat = Qat(ribbon);
		Assert.Single(qat.Items);

		// Without a title bar to host it, above the ribbon means above the tab row
		ContentPresenter Host() => (ContentPresenter)qat.GetVisualParent()!;
		Assert.Equal("PART_QatAbovePresenter", Host().Name);
		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Below;
		Layout(window);
		Assert.Equal("PART_QatBelowPresenter", Host().Name);

		// A collapsed ribbon hides its toolbar, and a hidden toolbar leaves its host
		ribbon.IsCollapsed = true;
		Layout(window);
		Assert.False(qat.IsEffectivelyVisible);
		Assert.False(Find<RibbonTabHeader>(window).IsEffectivelyVisible);
		ribbon.IsCollapsed = false;
		ribbon.QuickAccessToolBarMode = RibbonQuickAccessToolBarMode.Hidden;
		Layout(window);
		Assert.Null(qat.GetVisualParent());

		// Adding an item shows a hidden toolbar again
		ribbon.AddToQuickAccessToolBar(Find<BarButton>(window, x => x.Label == "Cut"));
		Assert.Equal(RibbonQuickAccessToolBarMode.Visible, ribbon.QuickAccessToolBarMode);
	}

	[AvaloniaFact]
	public void QuickAccessToolBarTakesOnlyKeyedItemsItsHandlersAccept() {
		var ribbon = NewRibbon();
		var window = Show(ribbon);
		var paste = Find<BarButton>(window, x => x.Label == "Paste");
		Assert.False(ribbon.CanAddToQuickAccessToolBar(new Border()));

		ribbon.QuickAccessToolBarItemAdding += (_, e) => e.Cancel = e.Key == "Cut";
		ribbon.AddToQuickAccessToolBar(Find<BarButton>(window, x => x.Label == "Cut"));
		Assert.Empty(Qat(ribbon).Items);

		ribbon.AddToQuickAccessToolBar(paste);
		Assert.Single(Qat(ribbon).Items);
		Assert.False(ribbon.AddToQuickAccessToolBarCommand.CanExecute(paste));
		Assert.False(ribbon.CanRemoveFromQuickAccessToolBar(paste));
	}

	[AvaloniaFact]
	public void MenusAddToTheToolBarAndMoveIt() {
		var ribbon = NewRibbon();
		var window = Show(ribbon);

		// The context menu of a control offers to add it
		var point = Find<BarButton>(window, x => x.Label == "Bold").TranslatePoint(new Point(8, 8), window)!.Value;
		window.MouseDown(point, MouseButton.Right);
		window.MouseUp(point, MouseButton.Right);
		Layout(window);
		Click(window, Find<BarMenuItem>(window, x => x.Label == "Add to Quick Access Toolbar"));
		Assert.Equal("Bold", BarControlService.GetKey((AvaloniaObject)Assert.Single(Qat(ribbon).Items)!));

		// The customize menu moves the toolbar below the ribbon and then shows its labels
		var customize = Find<RibbonQuickAccessToolBarCustomizeButton>(window);
		customize.Open();
		MenuItem(customize, "Show below the ribbon").Command!.Execute(RibbonQuickAccessToolBarLocation.Below);
		Assert.Equal(RibbonQuickAccessToolBarLocation.Below, ribbon.QuickAccessToolBarLocation);
		customize.Close();
		customize.Open();
		Assert.Contains(customize.Items.OfType<BarMenuItem>(), x => x.Label == "Show above the ribbon");
		MenuItem(customize, "Show command labels").Command!.Execute(null);
		Assert.True(ribbon.AllowLabelsOnQuickAccessToolBar);
	}

	[AvaloniaFact]
	public void OptionsMenuSetsTheLayoutAndTheMinimizedState() {
		var ribbon = NewRibbon();
		var window = Show(ribbon);
		var options = Find<RibbonOptionsButton>(window);
		Click(window, options);
		Assert.True(options.IsOpen);
		Click(window, Find<BarMenuItem>(window, x => x.Label == "Simplified ribbon"));
		Assert.Equal(RibbonLayoutMode.Simplified, ribbon.LayoutMode);
		Assert.Equal(RibbonLayoutMode.Simplified, Find<RibbonGroup>(window).LayoutMode);

		options.Open();
		MenuItem(options, "Show tabs only").Command!.Execute(true);
		Assert.True(ribbon.IsMinimized);
		options.Close();
		ribbon.CanChangeLayoutMode = false;
		options.Open();
		Assert.DoesNotContain(options.Items.OfType<BarMenuItem>(), x => x.Label == "Classic ribbon");
	}

	[AvaloniaFact]
	public void DoubleClickMinimizesAndTheSelectedTabThenOpensInAPopup() {
		var ribbon = NewRibbon();
		var window = Show(ribbon);
		var home = Find<RibbonTabHeader>(window, x => x.Label == "Home");
		Click(window, home);
		Click(window, home);
		Assert.True(ribbon.IsMinimized);
		Assert.DoesNotContain(window.GetVisualDescendants().OfType<RibbonGroup>(), x => x.IsEffectivelyVisible);

		// A click (away from the last one) on the selected tab shows its groups in a popup, and Escape closes it
		void ClickAt(Point point) {
			window.MouseDown(point, MouseButton.Left);
			window.MouseUp(point, MouseButton.Left);
			Layout(window);
		}
		var onHome = home.TranslatePoint(new Point(home.Bounds.Width - 4, 4), window)!.Value;
		ClickAt(onHome);
		Assert.True(ribbon.IsMinimizedPopupOpen);
		Assert.True(Find<RibbonGroup>(window, x => x.Label == "Font").IsEffectivelyVisible);
		window.KeyPress(Key.Escape, RawInputModifiers.None);
		Layout(window);
		Assert.False(ribbon.IsMinimizedPopupOpen);

		// A click outside the popup closes it too
		ClickAt(home.TranslatePoint(new Point(4, 4), window)!.Value);
		Assert.True(ribbon.IsMinimizedPopupOpen);
		ClickAt(new Point(300, 350));
		Assert.False(ribbon.IsMinimizedPopupOpen);

		// A ribbon that cannot be minimized is restored
		ribbon.IsMinimizable = false;
		Assert.False(ribbon.IsMinimized);
	}

	[AvaloniaFact]
	public void HidingAContextualGroupHidesItsTabsAndMovesTheSelection() {
		var ribbon = NewRibbon();
		var window = Show(ribbon);
		var group = (RibbonContextualTabGroup)ribbon.ContextualTabGroups[0]!;
		var layout = (RibbonTabItem)ribbon.Items[2]!;
		Assert.False(layout.IsVisible);
		group.IsVisible = true;
		Layout(window);
		ribbon.SelectedIndex = 2;
		Layout(window);
		Assert.True(Find<RibbonTabHeader>(window, x => x.Label == "Layout").IsContextualTab);

		group.IsVisible = false;
		Layout(window);
		Assert.False(layout.IsVisible);
		Assert.Equal(0, ribbon.SelectedIndex);

		// An item whose container is no tab gets no header, and the headers after it keep their order
		ribbon.ItemContainerTemplateSelector = new NoteSelector();
		ribbon.Items.Insert(0, "note");
		Layout(window);
		Assert.Equal(["Home", "Insert"], HeaderLabels(window));
	}

	private sealed class NoteSelector : IItemContainerTemplateSelector {
		public IDataTemplate? SelectTemplate(object? item, ItemsControl parentItemsControl)
			=> (item is string) ? new FuncDataTemplate<string>((_, _) => new Border()) : null;
	}

	[AvaloniaFact]
	public void SimplifiedLayoutMovesCollapsedControlsToTheTabOrGroupMenu() {
		var ribbon = NewRibbon();
		ribbon.LayoutMode = RibbonLayoutMode.Simplified;
		var window = Show(ribbon, 140);
		var tabOverflow = Find<RibbonTabItemOverflowButton>(window, x => x.IsEffectivelyVisible);
		Assert.Equal(VariantSize.Collapsed, Find<BarButton>(window, x => x.Label == "Italic").VariantSize);
		tabOverflow.Open();
		Assert.Contains(tabOverflow.Items.OfType<BarMenuItem>(), x => x.Label == "Italic");
		// Each group's overflowed controls stand once under its heading, with no separator after them
		Assert.Equal(["Font"], tabOverflow.Items.OfType<BarMenuHeading>().Select(x => x.Label));
		Assert.IsNotType<BarMenuSeparator>(tabOverflow.Items[^1]);
		tabOverflow.Close();

		// A group that overflows to itself shows its collapsed controls in its own menu
		var font = Find<RibbonGroup>(window, x => x.Label == "Font");
		font.OverflowsToSelf = true;
		window.Width = 700;
		Layout(window);
		window.Width = 140;
		Layout(window);
		Assert.True(font.IsOverflowButtonVisible);
		Assert.False(tabOverflow.IsEffectivelyVisible);
		var groupOverflow = Find<RibbonGroupOverflowButton>(font);
		groupOverflow.Open();
		Assert.Contains(groupOverflow.Items.OfType<BarMenuItem>(), x => x.Label == "Italic");
	}

	[AvaloniaFact]
	public void WideningAfterNarrowingGivesBackTheLargestLayoutThatFits() {
		// With icons, medium buttons side by side are wider than large ones, so a smaller variant is not always narrower
		var ribbon = NewRibbon();
		var icon = new DrawingImage(new GeometryDrawing { Brush = Brushes.Teal, Geometry = new RectangleGeometry(new Rect(0, 0, 16, 16)) });
		var groups = ((RibbonTabItem)ribbon.Items[0]!).Items.Cast<RibbonGroup>().ToArray();
		foreach (var button in groups.SelectMany(x => x.Items.Cast<BarButton>()))
			button.SmallIcon = icon;
		var window = Show(ribbon, 240);
		Assert.All(groups, x => Assert.Equal(VariantSize.Large, x.VariantSize));

		window.Width = 180;
		Layout(window);
		Assert.All(groups, x => Assert.Equal(VariantSize.Small, x.VariantSize));
		window.Width = 240;
		Layout(window);
		Assert.All(groups, x => Assert.Equal(VariantSize.Large, x.VariantSize));
	}

	[AvaloniaFact]
	public void AnEmptyControlGroupTakesNoRoomInItsGroup() {
		var ribbon = NewRibbon();
		var font = (RibbonGroup)((RibbonTabItem)ribbon.Items[0]!).Items[1]!;
		font.Items.Insert(0, new RibbonControlGroup());
		var window = Show(ribbon);
		Assert.Equal(0, Find<BarButton>(window, x => x.Label == "Bold").Bounds.X);
		Assert.Equal(Find<RibbonGroupPanel>(font).Bounds.Width, Find<BarButton>(window, x => x.Label == "Italic").Bounds.Right);
	}

	[AvaloniaFact]
	public void ArrowKeysAfterF10TakeFocusIntoTheRibbonAndDownFromTheTabRowToItsGroups() {
		var ribbon = NewRibbon();
		ribbon.TabRowToolBarContent = new RibbonTabRowToolBar { Items = { new BarButton { Label = "Share" } } };
		var window = Show(ribbon);
		var document = new TextBox();
		((Border)((DockPanel)window.Content!).Children[1]).Child = document;
		document.Focus();
		IInputElement? Focused() => window.FocusManager!.GetFocusedElement();
		void Press(Key key) {
			window.KeyPress(key, RawInputModifiers.None);
			window.KeyRelease(key, RawInputModifiers.None);
			Layout(window);
		}

		Press(Key.F10);
		Press(Key.Down);
		Assert.Same(Find<RibbonTabHeader>(window, x => x.Label == "Home"), Focused());
		Press(Key.Down);
		Assert.IsType<RibbonGroupPanel>(((Visual)Focused()!).GetVisualParent());

		Find<BarButton>(window, x => x.Label == "Share").Focus();
		Press(Key.Down);
		Assert.IsType<RibbonGroupPanel>(((Visual)Focused()!).GetVisualParent());
	}

	[AvaloniaFact]
	public void BackstageThatCannotCloseStaysOpen() {
		var ribbon = NewRibbon();
		var window = Show(ribbon);
		ribbon.IsBackstageOpen = true;
		Assert.False(ribbon.IsBackstageOpen);

		var backstage = new RibbonBackstage { CanClose = false, Items = { new RibbonBackstageTabItem { Label = "Info" } } };
		ribbon.BackstageContent = backstage;
		ribbon.IsBackstageOpen = true;
		Layout(window);
		window.KeyPress(Key.Escape, RawInputModifiers.None);
		Layout(window);
		Assert.True(backstage.IsOpen);
		Assert.False(Find<RibbonBackstageCloseButton>(window).IsEffectivelyEnabled);
	}

	[AvaloniaFact]
	public void RecentDocumentIsNamedAfterItsCurrentFileUnlessGivenAName() {
		var item = new RecentDocumentItem { Location = new Uri("file:///home/kim/Budget.xlsx") };
		item.Location = new Uri("file:///home/kim/Budget 2.xlsx");
		Assert.Equal("Budget 2.xlsx", item.DocumentName);
		item.DocumentName = "Budget";
		item.Location = new Uri("file:///home/kim/Budget 3.xlsx");
		Assert.Equal("Budget", item.DocumentName);
	}

	[AvaloniaFact]
	public void SerializerOptionsLimitWhatIsWrittenAndRead() {
		var ribbon = NewRibbon();
		var window = Show(ribbon);
		ribbon.AddToQuickAccessToolBar(Find<BarButton>(window, x => x.Label == "Cut"));
		var serializer = new RibbonSerializer();
		Assert.Equal(string.Empty, serializer.Serialize(ribbon, RibbonSerializerOptions.None));
		var xml = serializer.Serialize(ribbon, RibbonSerializerOptions.QuickAccessToolBarLocation);
		Assert.DoesNotContain("Cut", xml);

		var restored = serializer.Serialize(ribbon);
		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Below;
		ribbon.AddToQuickAccessToolBar(Find<BarButton>(window, x => x.Label == "Paste"));
		serializer.Deserialize(ribbon, restored, RibbonSerializerOptions.QuickAccessToolBarLocation);
		Assert.Equal(RibbonQuickAccessToolBarLocation.Above, ribbon.QuickAccessToolBarLocation);
		Assert.Equal(2, Qat(ribbon).Items.Count);
		serializer.Deserialize(ribbon, restored.Replace("<Key>Cut</Key>", "<Key>Missing</Key>"));
		Assert.Empty(Qat(ribbon).Items);
	}
}
