using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the window control that shows a document in a <see cref="StandardMdiHost"/>.
/// </summary>
public class StandardMdiWindowControl : HostWindowControlBase {

	/// <summary>Identifies the <see cref="ContextContent"/> property.</summary>
	public static readonly StyledProperty<object?> ContextContentProperty = AvaloniaProperty.Register<StandardMdiWindowControl, object?>(nameof(ContextContent));

	/// <summary>Identifies the <see cref="ContextContentTemplate"/> property.</summary>
	public static readonly StyledProperty<IDataTemplate?> ContextContentTemplateProperty = AvaloniaProperty.Register<StandardMdiWindowControl, IDataTemplate?>(nameof(ContextContentTemplate));

	/// <summary>Identifies the <see cref="IsReadOnly"/> property.</summary>
	public static readonly StyledProperty<bool> IsReadOnlyProperty = AvaloniaProperty.Register<StandardMdiWindowControl, bool>(nameof(IsReadOnly));

	private StandardMdiHost? standardMdiHost;

	/// <summary>Gets or sets the context content shown in the title bar.</summary>
	public object? ContextContent { get => GetValue(ContextContentProperty); set => SetValue(ContextContentProperty, value); }

	/// <summary>Gets or sets the template of the context content.</summary>
	public IDataTemplate? ContextContentTemplate { get => GetValue(ContextContentTemplateProperty); set => SetValue(ContextContentTemplateProperty, value); }

	/// <summary>Gets or sets a value indicating whether the document is read-only.</summary>
	public bool IsReadOnly { get => GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

	/// <summary>
	/// Returns the MDI host of the window control.
	/// </summary>
	/// <returns>The MDI host, if any.</returns>
	internal StandardMdiHost? GetStandardMdiHost() => this.standardMdiHost;

	/// <summary>
	/// Sets the MDI host of the window control.
	/// </summary>
	/// <param name="value">The MDI host.</param>
	internal void SetStandardMdiParentHost(StandardMdiHost? value) => this.standardMdiHost = value;

	/// <summary>
	/// Brings the document to the front when the window control is activated.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnActivated(RoutedEventArgs e) {
		base.OnActivated(e);
		if (this.DataContext is DockingWindow window) {
			this.standardMdiHost?.BringToFront(window);
			if (window.DockSite is { } dockSite)
				dockSite.ActiveWindow = window;
		}
	}

	/// <summary>
	/// Fills the MDI host's visible area when the window control is maximized.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnStateChanged(RoutedEventArgs e) {
		base.OnStateChanged(e);
		if ((this.WindowState != WindowState.Maximized) || (this.GetParentElementForRelativePointerLocation() is not { } parent))
			return;

		var size = (parent is ScrollViewer scrollViewer) ? scrollViewer.Viewport : parent.Bounds.Size;
		this.LayoutBounds = new Rect(size);
	}

	/// <summary>
	/// Closes the document through its dock site instead of closing the window control.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnClosing(CancelRoutedEventArgs e) {
		base.OnClosing(e);
		if (e.Cancel || (this.DataContext is not DockingWindow window))
			return;

		e.Cancel = true;
		window.Close();
	}

}
