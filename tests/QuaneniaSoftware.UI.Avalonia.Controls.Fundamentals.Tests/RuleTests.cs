using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Fundamentals.Tests;

/// <summary>
/// The rules that the jobs of the Fundamentals controls rest on.
/// </summary>
public class RuleTests {

	[AvaloniaTheory]
	[InlineData(150, false, "99+", true)]
	[InlineData(5, false, "5", true)]
	[InlineData(0, false, "0", false)]
	[InlineData(0, true, "0", true)]
	[InlineData(-1, false, "", false)]
	public void NumericBadgeShowsItsCountAndIsActiveForIt(int count, bool isActiveWhenZero, string content, bool isActive) {
		var badge = new NumericBadge { IsActiveWhenZero = isActiveWhenZero, Count = count, HorizontalAlignment = HorizontalAlignment.Center };
		Ui.Show(badge);
		Assert.Equal(content, badge.Content);
		Assert.Equal(isActive, badge.IsActive);
		Assert.Equal(!isActive, badge.Classes.Contains(":hide"));
	}

	[AvaloniaTheory]
	[InlineData(BadgeKind.Default, null, true)]
	[InlineData(BadgeKind.Default, "new", false)]
	[InlineData(BadgeKind.Dot, "new", true)]
	[InlineData(BadgeKind.Content, null, false)]
	public void BadgeIsADotByItsKindAndContent(BadgeKind kind, string? content, bool isDot) {
		var badge = new Badge { Kind = kind, Content = content, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
		Ui.Show(badge);
		Assert.Equal(isDot, badge.Classes.Contains(":dot"));
		if (isDot)
			Assert.Equal(new Size(badge.DotLength, badge.DotLength), badge.Bounds.Size);
	}

	[AvaloniaTheory]
	[InlineData(AdornmentHorizontalAlignment.Left, AdornmentVerticalAlignment.Top, -8, -8)]
	[InlineData(AdornmentHorizontalAlignment.Center, AdornmentVerticalAlignment.Center, 42, 8)]
	[InlineData(AdornmentHorizontalAlignment.RightInside, AdornmentVerticalAlignment.BottomInside, 84, 16)]
	[InlineData(AdornmentHorizontalAlignment.LeftOutside, AdornmentVerticalAlignment.BottomOutside, -16, 32)]
	public void BadgeServicePlacesTheBadgeByItsAlignments(AdornmentHorizontalAlignment horizontal, AdornmentVerticalAlignment vertical, double left, double top) {
		var target = new Border { Width = 100, Height = 32, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
		Ui.Show(target);
		var badge = new Badge { Content = "1", Width = 16, Height = 16 };
		BadgeService.SetHorizontalAlignment(target, horizontal);
		BadgeService.SetVerticalAlignment(target, vertical);
		BadgeService.SetBadge(target, badge);
		Ui.Settle();
		Assert.Equal((left, top), (Canvas.GetLeft(badge), Canvas.GetTop(badge)));

		target.IsVisible = false;
		Assert.False(badge.IsVisible);
		BadgeService.SetBadge(target, null);
		Assert.Null(badge.FindAncestorOfType<AdornerLayer>());
	}

	[AvaloniaTheory]
	[InlineData(MessageBoxButtons.OK, new[] { MessageBoxResult.OK }, MessageBoxResult.OK)]
	[InlineData(MessageBoxButtons.OK | MessageBoxButtons.Cancel, new[] { MessageBoxResult.OK, MessageBoxResult.Cancel }, MessageBoxResult.Cancel)]
	[InlineData(MessageBoxButtons.Yes | MessageBoxButtons.No, new[] { MessageBoxResult.Yes, MessageBoxResult.No }, null)]
	[InlineData(MessageBoxButtons.Abort | MessageBoxButtons.Retry | MessageBoxButtons.Ignore, new[] { MessageBoxResult.Abort, MessageBoxResult.Retry, MessageBoxResult.Ignore }, MessageBoxResult.Ignore)]
	[InlineData(MessageBoxButtons.Yes | MessageBoxButtons.No | MessageBoxButtons.Cancel | MessageBoxButtons.Help, new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel, MessageBoxResult.Help }, MessageBoxResult.Cancel)]
	public void PromptMakesItsStandardButtonsAndCloseResult(MessageBoxButtons buttons, MessageBoxResult[] results, MessageBoxResult? closeResult) {
		var prompt = new UserPromptControl { Content = "Continue?", StandardButtons = buttons };
		var items = prompt.ButtonItems!.OfType<Button>().ToArray();
		Assert.Equal(results, items.Select(UserPromptControl.GetButtonResult));
		Assert.All(items, b => Assert.Contains("buttonresult-" + UserPromptControl.GetButtonResult(b).ToString().ToLowerInvariant(), b.Classes));
		Assert.Equal(results.Length > 1, items[0].Classes.Contains("accent"));
		Assert.Equal(closeResult, prompt.CloseResult);
	}

	[AvaloniaFact]
	public void PromptRespondingCanCancelOrReplaceTheResult() {
		var prompt = new UserPromptControl { Content = "Continue?" };
		prompt.Responding += (_, e) => {
			if (MessageBoxResult.No.Equals(e.Response))
				e.Cancel = true;
			else
				e.Response = MessageBoxResult.Retry;
		};
		prompt.Result = MessageBoxResult.No;
		Assert.IsNotType<MessageBoxResult>(prompt.Result);
		prompt.Result = MessageBoxResult.Yes;
		Assert.Equal(MessageBoxResult.Retry, prompt.Result);
	}

	[AvaloniaTheory]
	[InlineData(MessageBoxButtons.OK | MessageBoxButtons.Cancel, true)]
	[InlineData(MessageBoxButtons.Yes | MessageBoxButtons.No, false)]
	public async Task EscapeClosesAnOverlayPromptOnlyWithACloseResult(MessageBoxButtons buttons, bool closes) {
		var window = Ui.Show(new TextBlock(), 500, 300);
		var result = MessageBox.Show(window, "Continue?", null, buttons, configure: b => b.WithDisplayMode(UserPromptDisplayMode.Overlay));
		Ui.Settle();

		window.KeyPress(Key.Escape, RawInputModifiers.None);
		Ui.Settle();
		Assert.True(WindowOverlayManager.TryFind(window, out var manager) != closes);
		if (closes)
			Assert.Equal(MessageBoxResult.Cancel, await result);
		else
			window.Click(manager!.GetVisualDescendants().OfType<Button>().Single(b => AutomationProperties.GetAutomationId(b) == "No"));
	}

	[AvaloniaTheory]
	[InlineData(0, 0, 0, false, 1, 360)]
	[InlineData(0, 100, 30, true, 0.3, 90)]
	public void CircularProgressBarSweepsByItsPercentage(double minimum, double maximum, double value, bool isIndeterminate, double percentage, double sweep) {
		var bar = new CircularProgressBar { Minimum = minimum, Maximum = maximum, Value = value, IsIndeterminate = isIndeterminate, ProgressTextFormat = "{0}/{3}" };
		Assert.Equal(percentage, bar.TemplateSettings.Percentage, 6);
		Assert.Equal(sweep, bar.TemplateSettings.SweepAngle, 6);
		Assert.Equal($"{value}/{maximum}", bar.TemplateSettings.ProgressText);
		Assert.Equal(isIndeterminate, bar.Classes.Contains(":no-progress-text"));
		Assert.Equal(isIndeterminate, bar.Classes.Contains(":indeterminate"));
	}

	[AvaloniaTheory]
	[InlineData(2, 60, ResizeOperation.Left)]
	[InlineData(198, 60, ResizeOperation.Right)]
	[InlineData(100, 2, ResizeOperation.Top)]
	[InlineData(100, 118, ResizeOperation.Bottom)]
	[InlineData(7, 2, ResizeOperation.TopLeft)]
	[InlineData(195, 8, ResizeOperation.TopRight)]
	[InlineData(2, 115, ResizeOperation.BottomLeft)]
	[InlineData(192, 117, ResizeOperation.BottomRight)]
	[InlineData(100, 60, ResizeOperation.None)]
	public void WindowControlFindsTheResizeZoneUnderAPoint(double x, double y, ResizeOperation operation) {
		var control = new WindowControl { Width = 200, Height = 120 };
		Ui.Show(new Canvas { Children = { control } });
		Assert.Equal(operation, control.HitTestResizeOperation(new Point(x, y)));
		control.CanResize = false;
		Assert.Equal(ResizeOperation.None, control.HitTestResizeOperation(new Point(x, y)));
	}

	private sealed class AdjustingWindowControl : WindowControl {
		public List<ResizeOperation> Operations { get; } = [];

		protected override Type StyleKeyOverride => typeof(WindowControl);

		public override Rect GetAdjustedBounds(Rect bounds, ResizeOperation resizeOperation) {
			Operations.Add(resizeOperation);
			return bounds;
		}
	}

	[AvaloniaFact]
	public void WindowControlTellsItsBoundsAdjusterWhetherItMovesOrResizes() {
		var control = new AdjustingWindowControl { Title = "Tool", Width = 200, Height = 120 };
		var window = Ui.Show(new Canvas { Children = { control } });
		void Drag(Point from) {
			window.MouseDown(from, MouseButton.Left);
			window.MouseMove(from + new Point(10, 0));
			window.MouseUp(from + new Point(10, 0), MouseButton.Left);
		}

		Drag(control.Part<ChromedTitleBar>("PART_TitleBar").TranslatePoint(new Point(20, 10), window)!.Value);
		Drag(control.TranslatePoint(new Point(198, 60), window)!.Value);
		Assert.Equal(new[] { ResizeOperation.Move, ResizeOperation.Right }, control.Operations);
	}

	[AvaloniaFact]
	public void WindowControlClosesUnlessCancelledAndMinimizesToItsTitleBar() {
		var control = new WindowControl { Title = "Tool", Width = 200, Height = 120, Content = "Content" };
		Ui.Show(new Canvas { Children = { control } });
		var closed = 0;
		control.Closed += (_, _) => closed++;
		control.Closing += (_, e) => e.Cancel = closed == 0;

		control.CloseCommand.Execute(null);
		Assert.Equal(0, closed);
		control.Close();
		Assert.Equal(0, closed);
		control.CanClose = false;
		Assert.False(control.CloseCommand.CanExecute(null));

		control.WindowState = WindowState.Minimized;
		Ui.Settle();
		Assert.Equal(WindowControl.MinimizedWidth, control.Bounds.Width);
		Assert.False(control.Part<Border>("PART_InnerBorder").IsVisible);
		control.WindowState = WindowState.Normal;
		Ui.Settle();
		Assert.Equal(new Size(200, 120), control.Bounds.Size);
	}

	[AvaloniaTheory]
	[InlineData(4, 160, false, 1, 0)]
	[InlineData(1, 0, true, 1, 0)]
	public void MultiColumnPanelFitsItsColumnsToWidthAndContent(int count, double minColumnWidth, bool canRemoveEmptyColumns, int columns, double lastLeft) {
		var panel = new MultiColumnPanel { HorizontalSpacing = 10, MinColumnWidth = minColumnWidth, CanRemoveEmptyColumns = canRemoveEmptyColumns, Width = 300, VerticalAlignment = VerticalAlignment.Top };
		for (var i = 0; i < count; i++)
			panel.Children.Add(new Border { Height = 50 });
		Ui.Show(panel);
		Assert.Equal(columns, panel.Children.Select(c => c.Bounds.X).Distinct().Count());
		Assert.Equal(lastLeft, panel.Children[^1].Bounds.X);
		Assert.Equal((300 - (columns - 1) * 10) / columns, panel.Children[0].Bounds.Width);
	}

	[AvaloniaTheory]
	[InlineData(600, false)]
	[InlineData(220, true)]
	public void InfoBarWrapsWhenOneRowDoesNotFit(double width, bool isWrapped) {
		var bar = new InfoBar { Title = "Update", Message = "A new version is ready to install.", Action = new Button { Content = "Restart" }, Width = width };
		Ui.Show(bar, 700);
		Assert.Equal(isWrapped, bar.IsWrapped);
		Assert.Equal(isWrapped, bar.Classes.Contains(":wrapped"));
		var action = bar.Part<ContentPresenter>("PART_ActionPresenter");
		var message = bar.Part<TextBlock>("PART_MessageElement");
		Assert.Equal(isWrapped, action.Bounds.Y > message.Bounds.Y);
	}

	[AvaloniaFact]
	public void InfoBarArrangedNarrowerThanItMeasuredGivesItsLastPartNoWidth() {
		var bar = new InfoBar { Title = "Update", Message = "A new version is ready to install." };
		Ui.Show(bar, 700);
		bar.Measure(Size.Infinity);
		bar.Arrange(new Rect(0, 0, 100, bar.DesiredSize.Height));
		Assert.False(bar.IsWrapped);
		Assert.Equal(0, bar.Part<TextBlock>("PART_MessageElement").Bounds.Width);
	}

	[AvaloniaTheory]
	[InlineData(AvatarGroupOverflowKind.Popup, 2, 2, true)]
	[InlineData(AvatarGroupOverflowKind.Inline, 2, 2, true)]
	[InlineData(AvatarGroupOverflowKind.None, 2, 2, false)]
	public void AvatarGroupOverflowsPastItsInlineCountOnlyWhenItMay(AvatarGroupOverflowKind kind, int maxInlineCount, int overflowed, bool isOverflowed) {
		var group = new AvatarGroup { ItemsSource = new[] { "A", "B", "C", "D" }, OverflowKind = kind, MaxInlineCount = maxInlineCount };
		var window = Ui.Show(group, 600);
		Assert.Equal(overflowed, group.OverflowedItemCount);
		Assert.Equal(isOverflowed, group.IsOverflowed);
		if (kind == AvatarGroupOverflowKind.Inline) {
			window.Click(group.Part<ToggleButton>("PART_OverflowButton"));
			var inline = group.Part<AvatarGroupInlinePanel>("PART_OverflowPanel");
			Assert.True(inline.IsEffectivelyVisible);
			Assert.Equal(2, inline.Children.Count);
		}
	}
}
