using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Fundamentals.Tests;

/// <summary>
/// One test a job of the Fundamentals controls, through the controls and their themes.
/// </summary>
public class JobTests {

	[AvaloniaTheory]
	[InlineData(InfoBarSeverity.Information)]
	[InlineData(InfoBarSeverity.Success)]
	[InlineData(InfoBarSeverity.Warning)]
	[InlineData(InfoBarSeverity.Error)]
	public void InfoBarOfEachSeverityClosesFromItsCloseButton(InfoBarSeverity severity) {
		var bar = new InfoBar { Severity = severity, Title = "Sync", Message = "Your files are up to date.", VerticalAlignment = VerticalAlignment.Top };
		InfoBarClosingEventArgs? closing = null;
		var closed = 0;
		bar.Closing += (_, e) => closing = e;
		bar.Closed += (_, _) => closed++;
		var window = Ui.Show(bar, 500, 120);
		window.Render("infobar-" + severity);

		Assert.IsAssignableFrom<IImage>(bar.Icon);
		Assert.True(bar.Part<ContentPresenter>("PART_IconPresenter").IsVisible);
		Assert.Contains(":" + severity.ToString().ToLowerInvariant(), bar.Classes);

		window.Click(bar.Part<Button>("PART_CloseButton"));
		Assert.Equal(InfoBarCloseReason.CloseButton, closing?.Reason);
		Assert.Equal(1, closed);
		Assert.False(bar.IsOpen);
		Assert.False(bar.IsVisible);
	}

	[AvaloniaFact]
	public void InfoBarCloseCancelledByClosingStaysOpen() {
		var bar = new InfoBar { Title = "Sync" };
		var closed = 0;
		bar.Closing += (_, e) => e.Cancel = true;
		bar.Closed += (_, _) => closed++;
		Ui.Show(bar);

		bar.IsOpen = false;
		Assert.True(bar.IsOpen);
		Assert.True(bar.IsVisible);
		Assert.Equal(0, closed);
	}

	[AvaloniaFact]
	public void AvatarGroupOverflowsIntoItsPopup() {
		var group = new AvatarGroup { ItemsSource = new[] { "AB", "CD", "EF", "GH", "IJ", "KL" }, Width = 150, HorizontalAlignment = HorizontalAlignment.Left };
		var window = Ui.Show(group);

		Assert.Equal(3, group.OverflowedItemCount);
		Assert.True(group.IsOverflowed);
		var button = group.Part<ToggleButton>("PART_OverflowButton");
		Assert.True(button.IsVisible);
		Assert.Equal("+3", button.Content);
		Assert.Equal(3, group.GetRealizedContainers().Count(c => c.GetVisualParent() is AvatarGroupPanel));

		window.Click(button);
		window.Render("avatargroup");
		var overflow = group.GetVisualDescendants().OfType<Popup>().Single();
		Assert.True(overflow.IsOpen);
		Assert.Equal(new[] { "GH", "IJ", "KL" }, ((Panel)overflow.Child!.GetVisualDescendants().OfType<AvatarGroupOverflowPanel>().Single()).Children.Select(c => ((Avatar)c).Content));
	}

	[AvaloniaFact]
	public void ImageAvatarIsDrawnRound() {
		var bitmap = new WriteableBitmap(new PixelSize(40, 40), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul);
		using (var buffer = bitmap.Lock())
			Marshal.Copy(Enumerable.Repeat(unchecked((int)0xFFFF0000), 40 * 40).ToArray(), 0, buffer.Address, 40 * 40);
		var vector = new DrawingImage(new GeometryDrawing { Brush = Brushes.Blue, Geometry = new RectangleGeometry(new Rect(0, 0, 40, 40)) });
		var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
		panel.Children.Add(new Avatar { Content = bitmap });
		panel.Children.Add(new Avatar { Content = vector });
		var window = Ui.Show(panel, 100, 100);

		Assert.Equal(Colors.Red, window.PixelAt(new Point(20, 20)));
		Assert.Equal(Colors.Blue, window.PixelAt(new Point(60, 20)));
		// Outside the circles, inside rounded squares.
		Assert.True(window.PixelAt(new Point(6, 6)).G > 128);
		Assert.True(window.PixelAt(new Point(46, 6)).G > 128);
	}

	[AvaloniaFact]
	public void BadgeServicePlacesABadgeOutsideTheTopRightCorner() {
		var target = new Button { Content = "Inbox", Width = 100, Height = 32, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
		var window = Ui.Show(target, 300, 150);
		var badge = new NumericBadge { Count = 7 };

		BadgeService.SetBadge(target, badge);
		window.Render("badge");

		Assert.Same(AdornerLayer.GetAdornerLayer(target), badge.FindAncestorOfType<AdornerLayer>());
		Assert.Equal("7", badge.Content);
		Assert.True(badge.IsVisible);
		Assert.Equal(100, Canvas.GetLeft(badge));
		Assert.Equal(-badge.Bounds.Height, Canvas.GetTop(badge));
		// The badge lies outside its element, so it must not be clipped to it
		Assert.Equal(Color.Parse("#C42B1C"), window.PixelAt(target.TranslatePoint(new Point(103, -badge.Bounds.Height / 2), window)!.Value));

		// An element dropped with its badge still set is freed
		var dropped = DropBadgedElement();
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		Assert.False(dropped.TryGetTarget(out _));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static WeakReference<Border> DropBadgedElement() {
		var element = new Border();
		BadgeService.SetBadge(element, new NumericBadge { Count = 1 });
		return new(element);
	}

	[AvaloniaFact]
	public void CircularProgressBarDrawsItsValueAsAnArc() {
		var bar = new CircularProgressBar { Value = 25, Width = 80, Height = 80 };
		var window = Ui.Show(bar, 200, 200);
		window.Render("circularprogressbar");

		Assert.Equal(90, bar.TemplateSettings.SweepAngle);
		Assert.Equal(90, bar.Part<Arc>("PART_Indicator").SweepAngle);
		var text = bar.Part<TextBlock>("PART_ProgressText");
		Assert.True(text.IsVisible);
		Assert.Equal(string.Format(bar.ProgressTextFormat, 25, 25d, 0, 100), text.Text);
	}

	[AvaloniaFact]
	public void SegmentedBarSelectsByPointerAndKeysAndMovesItsHighlight() {
		var bar = new SegmentedBar { ItemsSource = new[] { "Day", "Week", "Month" }, IsAnimationEnabled = false, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
		var window = Ui.Show(bar);
		Assert.Equal(0, bar.SelectedIndex);

		var month = (SegmentedBarItem)bar.ContainerFromIndex(2)!;
		window.Click(month);
		window.Render("segmentedbar");
		Assert.Equal(2, bar.SelectedIndex);
		Assert.True(month.IsSelected);
		var highlight = bar.Part<ContentPresenter>("PART_SelectionPresenter");
		Assert.Equal(month.Bounds.Width, highlight.Width);
		Assert.Equal(month.TranslatePoint(default, bar.Part<ItemsPresenter>("PART_ItemsPresenter"))!.Value.X, ((TranslateTransform)highlight.RenderTransform!).X);

		window.KeyPress(Key.Left, RawInputModifiers.None);
		Assert.Equal(1, bar.SelectedIndex);
	}

	[AvaloniaFact]
	public async Task MessageBoxShownAsOverlayReturnsTheButtonPressed() {
		var window = Ui.Show(new TextBlock { Text = "Document" }, 600, 400);
		var result = MessageBox.Show(window, "Save the changes?", "Editor", MessageBoxButtons.Yes | MessageBoxButtons.No, MessageBoxImage.Question,
			configure: b => b.WithDisplayMode(UserPromptDisplayMode.Overlay));
		Dispatcher.UIThread.RunJobs();

		Assert.True(WindowOverlayManager.TryFind(window, out var manager));
		var host = manager.Overlays.OfType<UserPromptOverlayHost>().Single();
		window.Render("messagebox-overlay");
		window.Click(host.GetVisualDescendants().OfType<Button>().Single(b => AutomationProperties.GetAutomationId(b) == "No"));

		Assert.Equal(MessageBoxResult.No, await result);
		Assert.Empty(manager.Overlays);
	}

	[AvaloniaFact]
	public async Task MessageBoxShownAsDialogReturnsTheButtonPressed() {
		var window = Ui.Show(new TextBlock { Text = "Files" }, 600, 400);
		var result = MessageBox.Show(window, "Delete 3 files?", "Files", MessageBoxButtons.OK | MessageBoxButtons.Cancel, MessageBoxImage.Warning);
		Dispatcher.UIThread.RunJobs();

		var dialog = window.OwnedWindows.OfType<UserPromptWindow>().Single();
		Assert.Equal("Files", dialog.Title);
		dialog.Render("messagebox-dialog");
		dialog.Click(dialog.GetVisualDescendants().OfType<Button>().Single(b => AutomationProperties.GetAutomationId(b) == "OK"));

		Assert.Equal(MessageBoxResult.OK, await result);
		Assert.False(dialog.IsVisible);
	}

	[AvaloniaFact]
	public async Task PromptBuiltWithTheBuilderShowsItsPartsAndReturnsACustomButton() {
		var window = Ui.Show(new TextBlock { Text = "Reports" }, 700, 500);
		var result = UserPromptBuilder.Configure()
			.WithOwner(window)
			.WithDisplayMode(UserPromptDisplayMode.Overlay)
			.WithHeaderContent("Export finished")
			.WithContent("The report was written to reports/2024.pdf.")
			.WithStatusIcon(MessageBoxImage.Information)
			.WithCheckBox("_Open the folder")
			.WithExpandedInformation("Show details", "Hide details", "12 pages, 3 charts")
			.WithFooterContent("Exports are kept for 30 days.")
			.WithButton(b => b.WithResult(MessageBoxResult.Retry).WithContent("Export _again"))
			.WithButton(b => b.WithResult(MessageBoxResult.Close))
			.Show();
		Dispatcher.UIThread.RunJobs();
		var prompt = WindowOverlayManager.TryFind(window, out var manager) ? manager.Overlays.OfType<UserPromptOverlayHost>().Single().UserPromptControl : null;
		Assert.NotNull(prompt);
		Visual Area(string id) => prompt!.GetVisualDescendants().OfType<Control>().First(c => AutomationProperties.GetAutomationId(c) == id);

		window.Click(Area("FooterCheckBox"));
		window.Click(Area("ExpandedInformationToggle"));
		window.Render("userprompt");
		Assert.True(prompt!.IsChecked);
		Assert.True(prompt.IsExpanded);
		foreach (var id in new[] { "HeaderArea", "StatusImage", "ContentArea", "ExpandedInformation", "FooterArea" })
			Assert.True(Area(id).IsEffectivelyVisible, id);

		window.Click(prompt.GetVisualDescendants().OfType<Button>().Single(b => b.Classes.Contains("buttonresult-retry")));
		Assert.Equal(MessageBoxResult.Retry, await result);
	}

	[AvaloniaFact]
	public void WindowControlMovesResizesMaximizesAndRestores() {
		var window = Ui.Show(new TextBlock { Text = "Desktop" }, 600, 400);
		// The content takes presses, as an editor does.
		var text = new TextBox { Text = "Tool" };
		var host = new WindowControlOverlayHost { Content = text };
		WindowOverlayManager.Show(window, host);
		Dispatcher.UIThread.RunJobs();
		var control = host.Part<WindowControl>("PART_WindowControl");
		control.Title = "Tool window";
		control.Width = 200;
		control.Height = 120;
		Dispatcher.UIThread.RunJobs();
		var (left, top) = (control.Left, control.Top);

		var grip = control.Part<ChromedTitleBar>("PART_TitleBar").TranslatePoint(new Point(20, 10), window)!.Value;
		window.MouseDown(grip, MouseButton.Left);
		window.MouseMove(grip + new Point(30, 20));
		window.MouseUp(grip + new Point(30, 20), MouseButton.Left);
		Assert.Equal((left + 30, top + 20), (control.Left, control.Top));

		var edge = control.TranslatePoint(new Point(control.Bounds.Width - 2, 60), window)!.Value;
		window.MouseDown(edge, MouseButton.Left);
		window.MouseMove(edge + new Point(40, 0));
		window.MouseUp(edge + new Point(40, 0), MouseButton.Left);
		Assert.Equal(240, control.Width);
		window.Click(text);
		Assert.True(text.IsFocused);
		// The top edge resizes inside the title bar too.
		var topEdge = control.TranslatePoint(new Point(60, 3), window)!.Value;
		window.MouseDown(topEdge, MouseButton.Left);
		window.MouseMove(topEdge - new Point(0, 20));
		window.MouseUp(topEdge - new Point(0, 20), MouseButton.Left);
		Assert.Equal((140, top), (control.Height, control.Top));
		window.Render("windowcontrol");

		control.ToggleWindowState();
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(WindowState.Maximized, control.WindowState);
		Assert.Equal(new Rect(0, 0, 600, 400), control.Bounds);
		window.Render("windowcontrol-maximized");

		control.ToggleWindowState();
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(WindowState.Normal, control.WindowState);
		Assert.Equal(new Rect(left + 30, top, 240, 140), control.LayoutBounds);
	}

	[AvaloniaFact]
	public void MultiColumnPanelFlowsItsChildrenIntoColumns() {
		var panel = new MultiColumnPanel { HorizontalSpacing = 10, VerticalSpacing = 10, Width = 300, VerticalAlignment = VerticalAlignment.Top };
		for (var i = 0; i < 4; i++)
			panel.Children.Add(new Card { Content = $"Card {i + 1}", Height = 50 });
		var window = Ui.Show(panel);
		window.Render("multicolumnpanel");

		Assert.Equal(110, panel.Bounds.Height);
		Assert.Equal(new[] { new Rect(0, 0, 145, 50), new Rect(0, 60, 145, 50), new Rect(155, 0, 145, 50), new Rect(155, 60, 145, 50) },
			panel.Children.Select(c => c.Bounds));
	}

	[AvaloniaFact]
	public void SettingsExpanderOpensFromItsHeader() {
		var expander = new SettingsExpander { Header = "Display" };
		expander.Items.Add(new SettingsCard { Content = "Brightness" });
		expander.Items.Add(new SettingsCard { Content = "Night light" });
		var group = new SettingsGroup { Header = "System", Width = 360, VerticalAlignment = VerticalAlignment.Top };
		group.Items.Add(expander);
		group.Items.Add(new SettingsCard { Content = "Sound" });
		var window = Ui.Show(group);
		var items = expander.Part<Border>("PART_ItemsBorder");
		Assert.False(items.IsVisible);

		window.Click(expander.Part<SettingsExpanderToggleButton>("PART_ExpanderToggleButton"));
		window.Render("settingsexpander");
		Assert.True(expander.IsExpanded);
		Assert.True(items.IsVisible);
		Assert.All(expander.Items.Cast<SettingsCard>(), c => Assert.True(c.IsEffectivelyVisible));
		Assert.Equal(new Thickness(0, 1, 0, 0), ((SettingsCard)expander.Items[1]!).BorderThickness);
		Assert.Equal(ExpandCollapseState.Expanded, ControlAutomationPeer.CreatePeerForElement(expander).GetProvider<IExpandCollapseProvider>()!.ExpandCollapseState);
	}

	[AvaloniaFact]
	public async Task ExceptionPromptShowsTheDetailsAndCopiesThem() {
		var window = Ui.Show(new TextBlock { Text = "Backup" }, 700, 500);
		var error = new IOException("The disk is full.");
		var result = UserPromptBuilder.Configure().WithOwner(window).WithDisplayMode(UserPromptDisplayMode.Overlay).ForException(error).Show();
		Dispatcher.UIThread.RunJobs();
		var prompt = WindowOverlayManager.TryFind(window, out var manager) ? manager.Overlays.OfType<UserPromptOverlayHost>().Single().UserPromptControl : null;
		Assert.Equal("IOException", prompt?.Header);

		window.Click(prompt!.GetVisualDescendants().OfType<ToggleButton>().Single(b => AutomationProperties.GetAutomationId(b) == "ExpandedInformationToggle"));
		var copy = prompt.GetVisualDescendants().OfType<CopyButton>().Single();
		window.Click(copy);
		window.Render("exceptionprompt");
		Assert.Equal(error.ToString(), await window.Clipboard!.GetTextAsync());
		Assert.Contains(":copied", copy.Classes);

		window.KeyPress(Key.Escape, RawInputModifiers.None);
		Assert.Equal(MessageBoxResult.OK, await result);
	}
}
