using Avalonia;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Provides the base class of the switchers that Ctrl+Tab opens to move between the windows of a dock site, the most
/// recently active first.
/// </summary>
public abstract class SwitcherBase : TemplatedControl {

	/// <summary>Identifies the <see cref="SelectedWindow"/> property.</summary>
	public static readonly DirectProperty<SwitcherBase, DockingWindow?> SelectedWindowProperty =
		AvaloniaProperty.RegisterDirect<SwitcherBase, DockingWindow?>(nameof(SelectedWindow), x => x.SelectedWindow, (x, v) => x.SelectedWindow = v);

	private readonly bool hasUserInterface;
	private DockingWindow? selectedWindow;
	private IReadOnlyList<DockingWindow> windows = Array.Empty<DockingWindow>();

	/// <summary>
	/// Initializes a new instance of the <see cref="SwitcherBase"/> class.
	/// </summary>
	/// <param name="hasUserInterface">A value indicating whether the switcher shows its windows; otherwise, the selected window activates at once.</param>
	protected SwitcherBase(bool hasUserInterface) {
		this.hasUserInterface = hasUserInterface;
	}

	/// <summary>Gets the dock site whose windows the switcher shows, while it is open.</summary>
	protected DockSite? DockSite { get; private set; }

	/// <summary>Gets a value indicating whether the switcher is open.</summary>
	public bool IsOpen { get; private set; }

	/// <summary>Gets or sets the selected window.</summary>
	public DockingWindow? SelectedWindow {
		get => this.selectedWindow;
		set {
			var oldValue = this.selectedWindow;
			if (this.SetAndRaise(SelectedWindowProperty, ref this.selectedWindow, value))
				this.OnSelectedWindowChanged(oldValue!, value!);
		}
	}

	/// <summary>Gets the windows of the switcher, the most recently active first.</summary>
	public IReadOnlyList<DockingWindow> Windows => this.windows;

	/// <summary>
	/// Closes the switcher; a switcher that shows its windows activates the selected one.
	/// </summary>
	public void Close() {
		if (!this.IsOpen)
			return;

		this.IsOpen = false;
		this.OnClosed();
		var window = this.SelectedWindow;
		this.DockSite = null;
		if (this.hasUserInterface)
			window?.Activate(true);
	}

	/// <summary>
	/// Opens the switcher on the windows of a dock site and selects the one after the active window.
	/// </summary>
	/// <param name="dockSite">The dock site.</param>
	/// <param name="isReverse">A value indicating whether the last window is selected instead.</param>
	internal void Open(DockSite dockSite, bool isReverse) {
		this.windows = dockSite.GetOpenToolWindows().Concat(dockSite.GetOpenDocumentWindows())
			.Distinct()
			.OrderByDescending(x => x.LastActiveDateTime)
			.ToArray();
		if (this.windows.Count == 0)
			return;

		this.DockSite = dockSite;
		this.selectedWindow = null;
		if (this.hasUserInterface) {
			this.IsOpen = true;
			this.OnOpened();
		}
		this.SelectedWindow = (this.windows.Count == 1) ? this.windows[0] : (isReverse ? this.windows[this.windows.Count - 1] : this.windows[1]);
	}

	/// <summary>
	/// Selects the next window, or the previous one.
	/// </summary>
	/// <param name="isReverse">A value indicating whether the previous window is selected.</param>
	internal void SelectNext(bool isReverse) {
		if (this.windows.Count == 0)
			return;

		var index = (this.SelectedWindow is { } window) ? this.windows.ToList().IndexOf(window) : -1;
		index = isReverse ? index - 1 : index + 1;
		if (index < 0)
			index = this.windows.Count - 1;
		else if (index >= this.windows.Count)
			index = 0;
		this.SelectedWindow = this.windows[index];
	}

	/// <summary>
	/// Called when the switcher closes.
	/// </summary>
	protected virtual void OnClosed() {
	}

	/// <summary>
	/// Called when the switcher opens.
	/// </summary>
	protected virtual void OnOpened() {
	}

	/// <summary>
	/// Called when the selected window changes.
	/// </summary>
	/// <param name="oldValue">The old value.</param>
	/// <param name="newValue">The new value.</param>
	protected virtual void OnSelectedWindowChanged(DockingWindow oldValue, DockingWindow newValue) {
	}

}
