using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Tests;

/// <summary>
/// The ribbon's jobs, one test each, through the real controls in a <see cref="RibbonWindow"/>.
/// </summary>
public class RibbonTests {

	/// <summary>
	/// A ribbon with a Home tab (Clipboard: Paste, Cut; Font: Bold, Italic), an Insert tab and a contextual Layout tab.
	/// </summary>
	internal static Ribbon NewRibbon() {
		var ribbon = new Ribbon();
		var home = new RibbonTabItem { Label = "Home", KeyTipText = "H" };
		home.Items.Add(Group("Clipboard", "Paste", "Cut"));
		home.Items.Add(Group("Font", "Bold", "Italic"));
		ribbon.Items.Add(home);
		ribbon.Items.Add(new RibbonTabItem { Label = "Insert", Items = { Group("Pictures", "Picture") } });
		ribbon.ContextualTabGroups.Add(new RibbonContextualTabGroup { Key = "Table", Label = "Table Tools" });
		ribbon.Items.Add(new RibbonTabItem { Label = "Layout", ContextualTabGroupKey = "Table" });
		return ribbon;
	}

	internal static RibbonGroup Group(string label, params string[] buttons) {
		var group = new RibbonGroup { Label = label, Key = label };
		foreach (var button in buttons)
			group.Items.Add(new BarButton { Key = button, Label = button, VariantSize = VariantSize.Large });
		return group;
	}

	/// <summary>
	/// Shows the ribbon at the top of a <see cref="RibbonWindow"/>, above a document area.
	/// </summary>
	internal static RibbonWindow Show(Ribbon ribbon, double width = 700) {
		DockPanel.SetDock(ribbon, Dock.Top);
		var window = new RibbonWindow { Title = "Report", Width = width, Height = 400, Content = new DockPanel { Children = { ribbon, new Border { Background = Brushes.White } } } };
		window.Show();
		Layout(window);
		return window;
	}

	internal static void Layout(TopLevel window) {
		for (var pass = 0; pass < 3; pass++) {
			Dispatcher.UIThread.RunJobs();
			window.UpdateLayout();
		}
	}

	internal static T Find<T>(Visual root, Func<T, bool>? match = null) where T : Visual
		=> root.GetVisualDescendants().OfType<T>().First(x => match?.Invoke(x) ?? true);

	internal static void Click(Window window, Visual target) {
		BarTestHelper.Click(window, target);
		Layout(window);
	}

	internal static string[] HeaderLabels(Visual root)
		=> root.GetVisualDescendants().OfType<RibbonTabHeader>().Where(x => x.IsEffectivelyVisible).Select(x => x.Label!).ToArray();

	[AvaloniaFact]
	public void RibbonShowsItsTabsGroupsContextualTabsFooterAndToolBars() {
		var ribbon = NewRibbon();
		ribbon.FooterContent = "Saved";
		ribbon.TabRowToolBarContent = new RibbonTabRowToolBar { Items = { new BarButton { Label = "Share" } } };
		ribbon.AddToQuickAccessToolBar((AvaloniaObject)((RibbonGroup)((RibbonTabItem)ribbon.Items[0]!).Items[0]!).Items[0]!);
		((RibbonApplicationButton)ribbon.ApplicationButtonContent).Label = "Start";
		var window = Show(ribbon);
		Assert.Equal("Start", Find<RibbonApplicationButton>(window).Label);

		// The first tab is selected; the contextual tab shows only while its group does
		Assert.Equal(0, ribbon.SelectedIndex);
		Assert.Equal(["Home", "Insert"], HeaderLabels(window));
		Assert.True(Find<RibbonGroup>(window, x => x.Label == "Font").IsEffectivelyVisible);
		((RibbonContextualTabGroup)ribbon.ContextualTabGroups[0]!).IsVisible = true;
		Layout(window);
		Assert.Equal(["Home", "Insert", "Layout"], HeaderLabels(window));

		// The label of the contextual tab's group stands above the tab, and the title bar shows the window's title
		var layout = Find<RibbonTabHeader>(window, x => x.Label == "Layout");
		var groupLabel = Find<TextBlock>(window, x => (x.Text == "Table Tools") && x.IsEffectivelyVisible).TranslatePoint(default, layout)!.Value;
		Assert.InRange(groupLabel.X, 0, layout.Bounds.Width);
		Assert.True(groupLabel.Y < Find<TextBlock>(layout, x => x.Text == "Layout").TranslatePoint(default, layout)!.Value.Y);
		Assert.True(Find<TextBlock>(Find<RibbonTitleBar>(window), x => x.Text == "Report").IsEffectivelyVisible);

		// The tabs, the groups, the footer and both toolbars are drawn
		Assert.All(new Visual[] {
			Find<RibbonTabHeader>(window, x => x.Label == "Home"),
			Find<RibbonGroup>(window, x => x.Label == "Font"),
			Find<RibbonFooterControl>(window),
			Find<BarButton>(window, x => x.Label == "Share"),
			Find<RibbonQuickAccessToolBar>(window),
			layout,
		}, x => Assert.True(window.Renders(x, "ribbon"), x.ToString()));

		// A click on a header selects its tab, which shows its own groups
		Click(window, Find<RibbonTabHeader>(window, x => x.Label == "Insert"));
		Assert.Equal(1, ribbon.SelectedIndex);
		Assert.False(Find<RibbonGroup>(window, x => x.Label == "Font").IsEffectivelyVisible);
		Assert.True(Find<RibbonGroup>(window, x => x.Label == "Pictures").IsEffectivelyVisible);

		// The footer's close button clears it
		Click(window, Find<Button>(Find<RibbonFooterControl>(window)));
		Assert.Null(ribbon.FooterContent);
		Assert.False(ribbon.IsFooterVisible);
	}

	[AvaloniaFact]
	public void GroupsShrinkTheirControlsThenCollapseRightToLeftAsTheWindowNarrowsAndOpenInAPopup() {
		var window = Show(NewRibbon(), 700);
		var clipboard = Find<RibbonGroup>(window, x => x.Label == "Clipboard");
		var font = Find<RibbonGroup>(window, x => x.Label == "Font");
		var paste = Find<BarButton>(window, x => x.Label == "Paste");
		var bold = Find<BarButton>(window, x => x.Label == "Bold");
		Assert.Equal([VariantSize.Large, VariantSize.Large], [clipboard.VariantSize, font.VariantSize]);

		// The groups show their controls at the medium, then the small size, before they collapse
		window.Width = 200;
		Layout(window);
		Assert.Equal([VariantSize.Medium, VariantSize.Medium, VariantSize.Medium, VariantSize.Medium], [clipboard.VariantSize, font.VariantSize, paste.VariantSize, bold.VariantSize]);
		window.Width = 180;
		Layout(window);
		Assert.Equal([VariantSize.Small, VariantSize.Small, VariantSize.Collapsed], [clipboard.VariantSize, paste.VariantSize, font.VariantSize]);
		var collapsedButton = Find<RibbonGroupCollapsedButton>(font);
		Assert.True(collapsedButton.IsEffectivelyVisible);
		Assert.False(bold.IsEffectivelyVisible);

		// The collapsed group's button shows its controls, at their own size, in a popup
		Click(window, collapsedButton);
		Assert.True(font.IsPopupOpen);
		Assert.True(bold.IsEffectivelyVisible);
		Assert.Equal(VariantSize.Large, bold.VariantSize);
		font.IsPopupOpen = false;

		// Narrower still, the tab headers keep their least width and scroll
		window.Width = 100;
		Layout(window);
		Assert.True(Find<ScrollableOverflowPresenter>(Find<RibbonTabHeaderItemsControl>(window)).IsOverflowed);

		window.Width = 700;
		Layout(window);
		Assert.Equal([VariantSize.Large, VariantSize.Large, VariantSize.Large], [clipboard.VariantSize, font.VariantSize, paste.VariantSize]);
		Assert.True(bold.IsEffectivelyVisible);
	}

	[AvaloniaFact]
	public void QuickAccessToolBarAddsMovesLabelsAndRemovesItems() {
		var ribbon = NewRibbon();
		var window = Show(ribbon);
		var qat = (RibbonQuickAccessToolBar)ribbon.QuickAccessToolBarContent;
		var paste = Find<BarButton>(window, x => x.Label == "Paste");
		ribbon.AddToQuickAccessToolBarCommand.Execute(paste);
		Layout(window);
		var copy = Assert.IsType<BarButton>(Assert.Single(qat.Items));
		Assert.NotSame(paste, copy);
		Assert.Equal("Paste", copy.Key);
		Assert.False(ribbon.AddToQuickAccessToolBarCommand.CanExecute(paste));

		// Above the ribbon the toolbar is in the window's title bar, without labels
		Assert.NotNull(qat.FindAncestorOfType<RibbonTitleBar>());
		Assert.Equal(VariantSize.Small, copy.VariantSize);

		// Below the ribbon, it shows the labels it is allowed
		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Below;
		ribbon.AllowLabelsOnQuickAccessToolBar = true;
		Layout(window);
		Assert.Null(qat.FindAncestorOfType<RibbonTitleBar>());
		Assert.Same(ribbon, qat.FindAncestorOfType<Ribbon>());
		Assert.Equal(VariantSize.Medium, copy.VariantSize);
		Assert.True(window.Renders(copy, "ribbon-qat-below"));

		Assert.True(ribbon.RemoveFromQuickAccessToolBarCommand.CanExecute(copy));
		ribbon.RemoveFromQuickAccessToolBarCommand.Execute(copy);
		Assert.Empty(qat.Items);
	}

	[AvaloniaFact]
	public void ApplicationButtonOpensTheBackstageAndEscapeClosesIt() {
		var ribbon = NewRibbon();
		var recent = new RecentDocumentControl { Items = {
			new RecentDocumentItem { Location = new Uri("file:///home/kim/Budget.xlsx"), LastOpenedDateTime = DateTime.Now.AddDays(-3) },
			new RecentDocumentItem { Location = new Uri("file:///home/kim/Notes.txt") },
			new RecentDocumentItem { Location = new Uri("file:///home/kim/Plan.docx"), LastOpenedDateTime = DateTime.Now.AddDays(-9), IsPinned = true },
		} };
		var backstage = new RibbonBackstage { Items = {
			new RibbonBackstageTabItem { Label = "Open", Content = new TaskTabControl { Items = { new TaskTabItem { Label = "Recent", Content = recent } } } },
			new RibbonBackstageHeaderSeparator(),
			new RibbonBackstageHeaderButton { Label = "Save" },
		} };
		ribbon.BackstageContent = backstage;
		var window = Show(ribbon);

		Click(window, Find<RibbonApplicationButton>(window));
		Assert.True(ribbon.IsBackstageOpen);
		Assert.True(backstage.IsOpen);
		Assert.True(window.Renders(backstage, "ribbon-backstage"));

		// The recent documents are ordered pinned first, then by date, under their group headers
		var items = recent.Items.Cast<RecentDocumentItem>().ToArray();
		Assert.Equal(["Plan.docx", "Notes.txt", "Budget.xlsx"], items.Select(x => x.DocumentName));
		Assert.Equal([SR.GetString(SRName.UIRecentDocumentGroupPinnedText), SR.GetString(SRName.UIRecentDocumentGroupTodayText), SR.GetString(SRName.UIRecentDocumentGroupOlderText)],
			items.Select(RecentDocumentControl.GetGroupHeader));
		Assert.True(Find<RecentDocumentItem>(window).IsEffectivelyVisible);

		// The pin button pins a document without opening it
		var notes = items[1];
		var opened = 0;
		notes.Click += (_, _) => opened++;
		Click(window, Find<Button>(notes));
		Assert.True(notes.IsPinned);
		Assert.Equal(0, opened);
		Click(window, notes);
		Assert.Equal(1, opened);

		window.KeyPress(Key.Escape, RawInputModifiers.None);
		Layout(window);
		Assert.False(ribbon.IsBackstageOpen);
		Assert.Null(backstage.GetVisualRoot());

		// The backstage's own close button closes it too
		ribbon.IsBackstageOpen = true;
		Layout(window);
		Click(window, Find<RibbonBackstageCloseButton>(window));
		Assert.False(ribbon.IsBackstageOpen);
	}

	internal static string[] KeyTips(Visual root)
		=> root.GetVisualDescendants().OfType<KeyTip>().Where(x => x.IsEffectivelyVisible).Select(x => x.Text).Order().ToArray();

	[AvaloniaFact]
	public void AltShowsKeyTipsAndTypingOneInvokesIt() {
		var ribbon = NewRibbon();
		var window = Show(ribbon);
		window.KeyPress(Key.LeftAlt, RawInputModifiers.Alt);
		window.KeyRelease(Key.LeftAlt, RawInputModifiers.None);
		Layout(window);
		Assert.Equal(["00", "F", "H", "I", "ZR"], KeyTips(window));

		// Typing a tab's key tip selects the tab and shows the key tips of its controls
		window.KeyTextInput("I");
		Layout(window);
		Assert.Equal(1, ribbon.SelectedIndex);
		Assert.Equal(["P"], KeyTips(window));

		window.KeyPress(Key.Escape, RawInputModifiers.None);
		Layout(window);
		Assert.Equal(["00", "F", "H", "I", "ZR"], KeyTips(window));
		window.KeyPress(Key.Escape, RawInputModifiers.None);
		Layout(window);
		Assert.Empty(KeyTips(window));

		// A key tip of two letters in a nested scope is reached by typing both letters
		var strikeClicks = 0;
		var strike = new BarButton { Label = "Strike", KeyTipText = "WB" };
		strike.Click += (_, _) => strikeClicks++;
		var nested = new StackPanel { Children = { strike } };
		var more = new NestingButton(nested) { Content = "More" };
		KeyTipService.SetKeyTipText(more, "N");
		((RibbonGroup)((RibbonTabItem)ribbon.Items[0]!).Items[1]!).Items.Add(more);
		((DockPanel)window.Content!).Children.Insert(1, nested);
		Layout(window);
		strike.Focus();
		window.KeyPress(Key.LeftAlt, RawInputModifiers.Alt);
		window.KeyRelease(Key.LeftAlt, RawInputModifiers.None);
		window.KeyTextInput("H");
		Layout(window);
		window.KeyTextInput("W");
		window.KeyTextInput("B");
		Layout(window);
		Assert.Equal(1, strikeClicks);
	}

	/// <summary>
	/// A button whose key tip opens the scope of the key tips it holds.
	/// </summary>
	private sealed class NestingButton : Button, IHasNestedKeyTipElements {
		private readonly InputElement nested;

		public NestingButton(InputElement nested) {
			this.nested = nested;
			this.AddHandler(KeyTipService.KeyTipInvokedEvent, (_, e) => e.TargetScope = nested);
		}

		public InputElement GetNestedKeyTipScope() => this.nested;
	}

	[AvaloniaFact]
	public void SerializerRestoresTheLayoutOfAnotherRibbon() {
		var ribbon = NewRibbon();
		var window = Show(ribbon);
		ribbon.AddToQuickAccessToolBar(Find<BarButton>(window, x => x.Label == "Paste"));
		ribbon.AddToQuickAccessToolBar(Find<BarButton>(window, x => x.Label == "Bold"));
		ribbon.QuickAccessToolBarLocation = RibbonQuickAccessToolBarLocation.Below;
		ribbon.AllowLabelsOnQuickAccessToolBar = true;
		ribbon.LayoutMode = RibbonLayoutMode.Simplified;
		ribbon.IsMinimized = true;
		var xml = new RibbonSerializer().Serialize(ribbon);
		Assert.Contains("<Key>Bold</Key>", xml);
		window.Close();

		var other = NewRibbon();
		Show(other);
		new RibbonSerializer().Deserialize(other, xml);
		Assert.Equal(["Paste", "Bold"], ((RibbonQuickAccessToolBar)other.QuickAccessToolBarContent).Items.Select(x => BarControlService.GetKey((AvaloniaObject)x!)));
		Assert.Equal(RibbonQuickAccessToolBarLocation.Below, other.QuickAccessToolBarLocation);
		Assert.True(other.AllowLabelsOnQuickAccessToolBar);
		Assert.Equal(RibbonLayoutMode.Simplified, other.LayoutMode);
		Assert.True(other.IsMinimized);
	}

	[AvaloniaFact]
	public void CustomStringsReplaceTheRibbonsOwnTexts() {
		var window = Show(NewRibbon());
		var customizeButton = Find<RibbonQuickAccessToolBarCustomizeButton>(window);
		string Heading() {
			customizeButton.Open();
			var heading = ((BarMenuHeading)customizeButton.Items[0]!).Label;
			customizeButton.Close();
			return heading!;
		}

		SR.SetCustomString(SRName.UIRibbonMenuHeaderCustomizeQatText, "Pick commands");
		try {
			Assert.Equal("Pick commands", Heading());
		}
		finally {
			SR.RemoveCustomString(SRName.UIRibbonMenuHeaderCustomizeQatText);
		}
		Assert.Equal("Customize Quick Access Toolbar", Heading());
	}
}
