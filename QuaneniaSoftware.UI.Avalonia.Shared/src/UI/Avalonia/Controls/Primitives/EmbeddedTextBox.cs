using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents the text box embedded in another control, such as an editable combo box, which lets its host react
/// after each text input has been applied.
/// </summary>
public class EmbeddedTextBox : TextBox {

	/// <summary>
	/// Occurs after text input has been applied to the text.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? PostTextInput;

	/// <inheritdoc/>
	protected override Type StyleKeyOverride => typeof(TextBox);

	/// <inheritdoc/>
	protected override void OnTextInput(TextInputEventArgs e) {
		base.OnTextInput(e);
		this.PostTextInput?.Invoke(this, new RoutedEventArgs());
	}

}
