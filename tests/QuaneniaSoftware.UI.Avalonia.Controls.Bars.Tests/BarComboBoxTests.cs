using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Tests;

public class BarComboBoxTests {

	private static readonly string[] Fruits = ["Apple", "Apricot", "Banana"];

	private static void Type(Window window, string text, Key? key = null) {
		window.KeyTextInput(text);
		if (key is { } k)
			window.KeyPress(k, RawInputModifiers.None, PhysicalKey.None, null);
		Dispatcher.UIThread.RunJobs();
	}

	[AvaloniaFact]
	public void EditableComboBoxCompletesTheTypedTextAndCommitsIt() {
		var executed = new List<object?>();
		var combo = new BarComboBox { IsEditable = true, ItemsSource = Fruits, Command = new DelegateCommand<object?>(executed.Add) };
		var committed = 0;
		combo.TextCommitted += (_, _) => committed++;
		var window = BarTestHelper.Show(new StackPanel { Children = { combo } });
		var textBox = combo.Part<EmbeddedTextBox>("PART_TextBox");
		window.Click(textBox);

		Type(window, "ap");
		Assert.Equal("apple", combo.Text);
		Assert.Equal("ple", textBox.SelectedText);
		Type(window, "r");
		Assert.Equal("apricot", combo.Text);
		Assert.True(window.Renders(combo, "combo-completion"));

		Type(window, "", Key.Enter);
		Assert.Equal("Apricot", combo.SelectedItem);
		Assert.Equal("Apricot", combo.Text);
		Assert.Equal(["Apricot"], executed);
		Assert.Equal(1, committed);
	}

	[AvaloniaFact]
	public void UnmatchedTextIsRevertedUnlessAllowedAndNonEditableBoxesSearchAsYouType() {
		var unmatched = new List<object?>();
		var combo = new BarComboBox { IsEditable = true, ItemsSource = Fruits, IsUnmatchedTextAllowed = false };
		var list = new BarComboBox { ItemsSource = Fruits };
		var window = BarTestHelper.Show(new StackPanel { Children = { combo, list } });
		window.Click(combo.Part<EmbeddedTextBox>("PART_TextBox"));
		Type(window, "Cherry", Key.Enter);
		Assert.Equal("", combo.Text);

		combo.IsUnmatchedTextAllowed = true;
		combo.UnmatchedTextCommand = new DelegateCommand<object?>(unmatched.Add);
		window.Click(combo.Part<EmbeddedTextBox>("PART_TextBox"));
		Type(window, "Cherry", Key.Enter);
		Assert.Equal(["Cherry"], unmatched);
		Assert.Null(combo.SelectedItem);

		list.Focus();
		Type(window, "b");
		Assert.Equal("Banana", list.SelectedItem);
		Assert.Equal("Banana", list.Text);
	}

	[AvaloniaFact]
	public void ArrowKeysInTheTextBoxMoveThroughTheGalleryBeforeTheMenuItemsBelowIt() {
		var combo = new BarComboBox { IsEditable = true, ItemsSource = Fruits, BelowMenuItems = new List<object> { new BarMenuItem("More") } };
		var window = BarTestHelper.Show(new StackPanel { Children = { combo } });
		window.Click(combo.Part<EmbeddedTextBox>("PART_TextBox"));
		window.Click(combo.Part<Control>("PART_DropDownButton"));
		window.KeyPress(Key.Down, RawInputModifiers.None, PhysicalKey.None, null);
		Assert.Equal("Apple", combo.Text);
		window.KeyPress(Key.Down, RawInputModifiers.None, PhysicalKey.None, null);
		Assert.Equal("Apricot", combo.Text);
	}

	[AvaloniaFact]
	public void BarTextBoxRunsItsCommandOnEnterAndRevertsOnEscape() {
		var executed = new List<object?>();
		var textBox = new BarTextBox { Text = "10", Command = new DelegateCommand<object?>(executed.Add), CommandParameter = "size" };
		var window = BarTestHelper.Show(new StackPanel { Orientation = global::Avalonia.Layout.Orientation.Horizontal, Children = { textBox } });
		Assert.Equal(textBox.RequestedWidth, textBox.Bounds.Width);
		Assert.True(window.Renders(textBox, "bar-text-box"));

		window.Click(textBox);
		textBox.SelectAll();
		Type(window, "12", Key.Enter);
		Assert.Equal(["size"], executed);
		textBox.Focus();
		textBox.SelectAll();
		Type(window, "99", Key.Escape);
		Assert.Equal("12", textBox.Text);
	}
}
