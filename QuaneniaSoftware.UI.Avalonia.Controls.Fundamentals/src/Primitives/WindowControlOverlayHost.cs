using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Styling;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// A dialog hosting a single control in a window.
/// </summary>
[TemplatePart(WindowControlPartName, typeof(Controls.WindowControl))]
public class WindowControlOverlayHost : OverlayHost {

	/// <summary>
	/// Identifies the <see cref="WindowControlTheme"/> property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme?> WindowControlThemeProperty = AvaloniaProperty.Register<WindowControlOverlayHost, ControlTheme?>(
		nameof(WindowControlTheme)
	);

	private const string WindowControlPartName = "PART_WindowControl";

    /// <summary>
	/// To make sure the window position is only centered the first time.
	/// </summary>
	private bool topLeftSet;

	/// <summary>
	/// Stores the value of the <see cref="WindowControl"/> property.
	/// </summary>
	private Controls.WindowControl? windowControl;

	/// <summary>
	/// Handles state changes of the window by positioning and sizing it in relation to its parent.
	/// </summary>
	private void OnWindowControlStateChanged(object? sender, RoutedEventArgs c) {
		var window = WindowControl;
		if (window != null)
			switch (window.WindowState) {
				case WindowState.Maximized:
					var parent = window.GetVisualParent();
					if (parent == null)
						return;

					// A maximized window fills its visual parent from the origin. Without a
					// parent, its position and size stay unchanged.
					window.Left = 0;
					window.Top = 0;
					window.Width = parent.Bounds.Width;
					window.Height = parent.Bounds.Height;
					break;

				case WindowState.Minimized:
					window.Left = 0;
					window.Top = 0;
					break;
			}
	}

	/// <summary>
	/// Handles post-arrange computations.
	/// </summary>
	/// <param name="finalSize">The size the control should use to arrange its children.</param>
	/// <returns>The actual size that is used after the operation.</returns>
	protected override Size ArrangeOverride(Size finalSize) {
		var result = base.ArrangeOverride(finalSize);
		// Centring happens once, on the first arrange that finds a Canvas ancestor. Later arranges
		// keep whatever position the user dragged to.
		if (!this.topLeftSet) {
			var windowControl = WindowControl;
			if (windowControl != null) {
				var windowControlOverlayersHost = windowControl.FindAncestorOfType<Canvas>();
                if (windowControlOverlayersHost != null) {
					this.topLeftSet = true;
					// For example, a 800 by 600 canvas holding a 300 by 200 window places it at
					// Left 250 and Top 200. A window larger than the canvas gets a negative
					// offset.
					windowControl.Left = (windowControlOverlayersHost.Bounds.Width - windowControl.Bounds.Width) / 2;
					windowControl.Top = (windowControlOverlayersHost.Bounds.Height - windowControl.Bounds.Height) / 2;
				}
			}
		}
		return result;
	}

	/// <inheritdoc />
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);
		// Get throws when the template has no PART_WindowControl, so every template for this host
		// must define that part.
		WindowControl = e.NameScope.Get<Controls.WindowControl>(WindowControlPartName);
	}

	/// <summary>
	/// Called when the <see cref="WindowControl"/> property changes.
	/// </summary>
	/// <param name="oldValue">The old value.</param>
	/// <param name="newValue">The new value.</param>
	protected virtual void OnWindowControlChanged(Controls.WindowControl? oldValue, Controls.WindowControl? newValue) {
		if (oldValue != null) {
			oldValue.StateChanged -= OnWindowControlStateChanged;
		}
		if (newValue != null) {
			newValue.StateChanged += OnWindowControlStateChanged;
		}
    }

	/// <summary>
	/// Gets or sets the <see cref="Controls.WindowControl"/> that is hosted by the overlay.
	/// </summary>
	protected Controls.WindowControl? WindowControl {
		get => windowControl;
		// Each assignment calls OnWindowControlChanged, even when the same window is assigned
		// again.
		private set {
			var oldValue = windowControl;
			windowControl = value;
			OnWindowControlChanged(oldValue, windowControl);
		}
	}
    /// <summary>
	/// Gets or sets the theme to use on the window.
	/// </summary>
	public ControlTheme? WindowControlTheme {
		get { return GetValue(WindowControlThemeProperty); }
		set { SetValue(WindowControlThemeProperty, value); }
	}
}
