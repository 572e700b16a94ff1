using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Tests;

public class ScreenTipTests {

	[AvaloniaFact]
	public void ButtonShowsAScreenTipWithItsLabelGestureContentAndFooter() {
		var button = new BarButton { Label = "Paste", InputGesture = new KeyGesture(Key.V, KeyModifiers.Control), ScreenTipFooter = "Press F1 for help" };
		ToolTip.SetTip(button, "Add content from the clipboard.");
		var window = BarTestHelper.Show(new StackPanel { Children = { button } });
		var tip = Assert.IsType<ScreenTip>(ToolTip.GetTip(button));
		Assert.Equal("Paste (Ctrl+V)", tip.Header);

		ToolTip.SetIsOpen(button, true);
		Dispatcher.UIThread.RunJobs();
		Assert.Same(tip, ScreenTipService.Current.CurrentScreenTip);
		Assert.Equal(["Paste (Ctrl+V)", "Add content from the clipboard.", "Press F1 for help"],
			tip.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text));
		Assert.True(window.Renders(tip, "screen-tip"));
	}

	[AvaloniaFact]
	public void ImplicitTipIsShownOnlyWhenItTellsMoreThanTheVisibleLabel() {
		var labelOnly = new BarButton { Label = "Save..." };
		var withGesture = new BarButton { Label = "Save...", InputGesture = new KeyGesture(Key.S, KeyModifiers.Control) };
		var withContent = new BarPopupButton { Label = "Colour..." };
		ToolTip.SetTip(withContent, "Pick a colour.");
		BarTestHelper.Show(new StackPanel { Children = { labelOnly, withGesture, withContent } });

		Assert.Null(ToolTip.GetTip(labelOnly));
		var gestureTip = Assert.IsType<ScreenTip>(ToolTip.GetTip(withGesture));
		Assert.Equal(("Save (Ctrl+S)", null), (gestureTip.Content, gestureTip.Header));
		var contentTip = Assert.IsType<ScreenTip>(ToolTip.GetTip(withContent));
		Assert.Equal(("Colour", "Pick a colour."), (contentTip.Header, contentTip.Content));
	}
}
