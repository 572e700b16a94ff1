using Avalonia;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a document window, which opens in the MDI host of a dock site and can float.
/// </summary>
public class DocumentWindow : DockingWindow {

	/// <summary>Identifies the <see cref="FileName"/> property.</summary>
	public static readonly StyledProperty<string?> FileNameProperty = AvaloniaProperty.Register<DocumentWindow, string?>(nameof(FileName));

	/// <summary>Identifies the <see cref="IsReadOnly"/> property.</summary>
	public static readonly StyledProperty<bool> IsReadOnlyProperty = AvaloniaProperty.Register<DocumentWindow, bool>(nameof(IsReadOnly));

	/// <summary>
	/// Initializes a new instance of the <see cref="DocumentWindow"/> class.
	/// </summary>
	public DocumentWindow() : base(DockingWindowState.Document) {
	}

	/// <summary>Gets or sets the name of the file that the document shows.</summary>
	public string? FileName { get => GetValue(FileNameProperty); set => SetValue(FileNameProperty, value); }

	/// <summary>Gets or sets a value indicating whether the document is read-only.</summary>
	public bool IsReadOnly { get => GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

	/// <summary>
	/// Floats the document.
	/// </summary>
	public void Float() => this.DockSite?.DockingManager.FloatDocument(this, null, null);

	/// <summary>
	/// Moves the document back into the MDI host of the dock site.
	/// </summary>
	public void MoveToMdi() => this.DockSite?.DockingManager.DockDocumentWindow(this, this.DockSite.PrimaryDockHost);

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new DocumentWindowAutomationPeer(this);

}
