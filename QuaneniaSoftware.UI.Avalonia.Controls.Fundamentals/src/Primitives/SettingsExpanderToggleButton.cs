namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

using global::Avalonia.Controls.Primitives;
using global::Avalonia.Input;

#region SettingsExpanderToggleButton
/// <summary>
/// Represents a <see cref="ToggleButton"/> used as the header of a settings expander.
/// </summary>
public class SettingsExpanderToggleButton : ToggleButton {
    /// <summary>
    /// Handles the KeyDown event.
    /// </summary>
    /// <param name="e">A <see cref="KeyEventArgs" /> that contains event data.</param>
    protected override void OnKeyDown(KeyEventArgs e) {
        // Key presses are handled only when this button itself has focus, so keys that bubble up
        // from focused descendants do not toggle it.
        if (this.IsFocused)
            base.OnKeyDown(e);
    }

    /// <summary>
    /// Handles the KeyUp event.
    /// </summary>
    /// <param name="e">A <see cref="KeyEventArgs" /> that contains event data.</param>
    protected override void OnKeyUp(KeyEventArgs e) {
        // Key releases follow the same focus rule as key presses, so a toggle is never completed
        // by a key pressed elsewhere.
        if (this.IsFocused)
            base.OnKeyUp(e);
    }
}
#endregion
