using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the panel that lays out a title bar: children aligned right stack at the right end, the others from the
/// left, and the last of those takes the room that is left.
/// </summary>
public class TitleBarPanel : Panel {

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size availableSize) {
		var width = 0d;
		var height = 0d;
		foreach (var child in this.Children) {
			child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
			if (!child.IsVisible)
				continue;
			width += child.DesiredSize.Width;
			height = Math.Max(height, child.DesiredSize.Height);
		}
		return new Size(double.IsInfinity(availableSize.Width) ? width : Math.Min(width, availableSize.Width), height);
	}

	/// <inheritdoc/>
	protected override Size ArrangeOverride(Size finalSize) {
		var right = finalSize.Width;
		foreach (var child in this.Children.Where(x => x.IsVisible && (x.HorizontalAlignment == HorizontalAlignment.Right)).Reverse()) {
			right = Math.Max(0, right - child.DesiredSize.Width);
			child.Arrange(new Rect(right, 0, child.DesiredSize.Width, finalSize.Height));
		}

		var left = 0d;
		var leftChildren = this.Children.Where(x => x.IsVisible && (x.HorizontalAlignment != HorizontalAlignment.Right)).ToArray();
		for (var index = 0; index < leftChildren.Length; index++) {
			var child = leftChildren[index];
			var width = (index == leftChildren.Length - 1) ? Math.Max(0, right - left) : Math.Min(child.DesiredSize.Width, Math.Max(0, right - left));
			child.Arrange(new Rect(left, 0, width, finalSize.Height));
			left += width;
		}
		return finalSize;
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new TitleBarPanelAutomationPeer(this);

}
