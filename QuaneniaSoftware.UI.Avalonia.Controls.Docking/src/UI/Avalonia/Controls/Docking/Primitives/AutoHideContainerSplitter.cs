using Avalonia.Controls;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the splitter at the inner edge of the auto-hide popup, which resizes the tool window container it shows.
/// </summary>
public class AutoHideContainerSplitter : SplitterBase {

	private ToolWindowContainer? container;
	private Dock dock = Dock.Left;

	/// <summary>
	/// Returns the tool window container that the splitter resizes.
	/// </summary>
	/// <returns>The container.</returns>
	internal ToolWindowContainer? GetContainer() => this.container;

	/// <summary>
	/// Sets the tool window container that the splitter resizes.
	/// </summary>
	/// <param name="value">The container.</param>
	internal void SetContainer(ToolWindowContainer? value) {
		this.container = value;
		this.UpdateElements();
	}

	/// <summary>
	/// Returns the side of the dock host where the popup is.
	/// </summary>
	/// <returns>The side.</returns>
	internal Dock GetDock() => this.dock;

	/// <summary>
	/// Sets the side of the dock host where the popup is.
	/// </summary>
	/// <param name="value">The side.</param>
	internal void SetDock(Dock value) {
		this.dock = value;
		this.UpdateElements();
	}

	/// <summary>
	/// Sets the position of the splitter in the content area of the dock host, which the popup computes as it arranges.
	/// </summary>
	/// <param name="value">The position.</param>
	internal void SetPositionInContentArea(double value) => this.SetPosition(value);

	/// <summary>
	/// Creates the drag of the splitter, which resizes the container live.
	/// </summary>
	/// <returns>The drag, or <see langword="null"/> when the splitter has no container.</returns>
	internal override DragOperation CreateSplitDragProcessor()
		=> (this.container?.DockHost is { } dockHost) ? new ToolWindowSplitter(dockHost, this, this.dock, false, true) : null!;

	/// <summary>
	/// Places the container before the splitter when the popup is at the left or top, and after it otherwise.
	/// </summary>
	private void UpdateElements() {
		var isBefore = (this.dock == Dock.Left) || (this.dock == Dock.Top);
		this.ElementBefore = isBefore ? this.container : null;
		this.ElementAfter = isBefore ? null : this.container;
	}

}
