using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents the window that shows a floating <see cref="UI.Avalonia.Controls.Docking.DockHost"/>.
/// </summary>
internal interface IWindowHost {

	/// <summary>
	/// Gets the <see cref="UI.Avalonia.Controls.Docking.DockHost"/> shown in the window.
	/// </summary>
	DockHost? DockHost { get; }

	/// <summary>
	/// Ends any drag of the window and refreshes it.
	/// </summary>
	void Refresh();

	/// <summary>
	/// Shows the window.
	/// </summary>
	/// <param name="snapToScreen">A value indicating whether the window is kept within the screen.</param>
	/// <param name="activate">A value indicating whether the window is activated.</param>
	/// <param name="sizeToContent">A value indicating whether the window takes the size of its content.</param>
	void SetDockState(bool snapToScreen, bool activate, bool sizeToContent);

}
