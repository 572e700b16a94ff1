using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents a place in the layout where windows can be docked, attached or inserted.
/// </summary>
public interface DockTarget {

	/// <summary>
	/// Gets the <see cref="UI.Avalonia.Controls.Docking.DockHost"/> of the target.
	/// </summary>
	DockHost? DockHost { get; }

	/// <summary>
	/// Gets the <see cref="UI.Avalonia.Controls.Docking.DockSite"/> of the target.
	/// </summary>
	DockSite? DockSite { get; }

	/// <summary>
	/// Gets a value indicating whether dock guides are shown over the target.
	/// </summary>
	bool HasDockGuides { get; }

	/// <summary>
	/// Gets a value indicating whether a group of windows is inserted in reverse order.
	/// </summary>
	bool RequiresReverseOrderInsertion { get; }

	/// <summary>
	/// Returns the state that a window docked at the specified side of the target gets.
	/// </summary>
	/// <param name="side">The side of the target; otherwise, <see langword="null"/> when the window is attached.</param>
	/// <returns>The state of a window placed there.</returns>
	DockingWindowState GetState(Dock? side);

	/// <summary>
	/// Returns whether the windows of the specified dock host can be attached to the target as tabs.
	/// </summary>
	/// <param name="source">The dock host whose windows are dragged.</param>
	/// <returns><see langword="true"/> if they can be attached; otherwise, <see langword="false"/>.</returns>
	bool SupportsAttach(DockHost source);

	/// <summary>
	/// Returns whether the windows of the specified dock host can be docked at an inner side of the target.
	/// </summary>
	/// <param name="source">The dock host whose windows are dragged.</param>
	/// <returns><see langword="true"/> if they can be docked there; otherwise, <see langword="false"/>.</returns>
	bool SupportsInnerSideDock(DockHost source);

	/// <summary>
	/// Returns whether the windows of the specified dock host can be docked at an outer side of the target.
	/// </summary>
	/// <param name="source">The dock host whose windows are dragged.</param>
	/// <returns><see langword="true"/> if they can be docked there; otherwise, <see langword="false"/>.</returns>
	bool SupportsOuterSideDock(DockHost source);

}
