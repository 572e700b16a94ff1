using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Threading;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents the layer, in a top level's overlay layer, that shows <see cref="OverlayHost"/> controls over the whole
/// window, the last shown on top.
/// </summary>
/// <remarks>
/// The manager is created by the first <see cref="Show"/> and removed when its last overlay is hidden; hiding an
/// overlay gives the focus back to the element that had it before the overlay was shown.
/// </remarks>
public class WindowOverlayManager : Panel {

	/// <summary>
	/// The element that had the focus before each overlay was shown.
	/// </summary>
	private readonly Dictionary<OverlayHost, IInputElement?> previousFocusedElements = new();

	/// <summary>
	/// Gets the overlays that are shown, from bottom to top.
	/// </summary>
	public IEnumerable<OverlayHost> Overlays => this.Children.OfType<OverlayHost>();

	/// <inheritdoc/>
	protected override Size ArrangeOverride(Size finalSize) {
		foreach (var child in this.Children)
			child.Arrange(new Rect(finalSize));
		return finalSize;
	}

	/// <summary>
	/// Hides an overlay shown over a top level.
	/// </summary>
	/// <param name="topLevel">The top level.</param>
	/// <param name="host">The overlay to hide.</param>
	public static void Hide(TopLevel topLevel, OverlayHost host) {
		if (!TryFind(topLevel, out var manager) || !manager.Children.Remove(host))
			return;

		manager.previousFocusedElements.Remove(host, out var previousFocusedElement);
		if (manager.Children.Count == 0)
			(manager.Parent as Panel)?.Children.Remove(manager);
		previousFocusedElement?.Focus();
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size availableSize) {
		foreach (var child in this.Children)
			child.Measure(availableSize);

		// The layer covers the whole window
		return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
	}

	/// <summary>
	/// Shows an overlay over a top level, above the overlays already shown, and moves the focus into it.
	/// </summary>
	/// <param name="topLevel">The top level.</param>
	/// <param name="host">The overlay to show.</param>
	/// <exception cref="InvalidOperationException">The top level has no overlay layer.</exception>
	public static void Show(TopLevel topLevel, OverlayHost host) {
		ArgumentNullException.ThrowIfNull(topLevel);
		ArgumentNullException.ThrowIfNull(host);

		if (!TryFind(topLevel, out var manager)) {
			var overlayLayer = OverlayLayer.GetOverlayLayer(topLevel) ?? throw new InvalidOperationException("The top level has no overlay layer.");
			manager = new WindowOverlayManager();
			overlayLayer.Children.Add(manager);
		}
		if (manager.Children.Contains(host))
			return;

		manager.previousFocusedElements[host] = topLevel.FocusManager?.GetFocusedElement();
		manager.Children.Add(host);

		// The content gets the focus once it has been laid out
		Dispatcher.UIThread.Post(() => {
			if (!host.IsKeyboardFocusWithin)
				((IInputElement?)host.GetFirstFocusableVisualDescendant() ?? host).Focus();
		}, DispatcherPriority.Loaded);
	}

	/// <summary>
	/// Finds the overlay manager of a top level.
	/// </summary>
	/// <param name="topLevel">The top level, or <c>null</c>.</param>
	/// <param name="manager">The manager, if found.</param>
	/// <returns><c>true</c> if the top level shows overlays; otherwise <c>false</c>.</returns>
	public static bool TryFind(TopLevel? topLevel, [NotNullWhen(true)] out WindowOverlayManager? manager) {
		manager = (topLevel is not null) ? OverlayLayer.GetOverlayLayer(topLevel)?.Children.OfType<WindowOverlayManager>().FirstOrDefault() : null;
		return manager is not null;
	}

}
