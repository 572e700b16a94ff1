namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Marks a bar item control whose container bindings a <see cref="BarMainMenu"/> clears in place of the base clearing.
/// </summary>
public interface IItemControl {
}
