using System.ComponentModel;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents the backstage of a <see cref="Ribbon"/>: the application menu that covers the window when the
/// <see cref="RibbonApplicationButton"/> is clicked, with tabs, header buttons and separators down its side.
/// </summary>
/// <remarks>
/// The headers are laid out by a <see cref="Primitives.RibbonBackstagePanel"/>; the content of the selected tab is shown
/// beside them. A <see cref="RibbonBackstageCloseButton"/> in the template, or the Escape key, closes the backstage.
/// </remarks>
[ToolboxItem(false)]
public class RibbonBackstage : TabControl {
	/// <summary>
	/// Identifies the <see cref="CanClose"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> CanCloseProperty = AvaloniaProperty.Register<RibbonBackstage, bool>(nameof(CanClose), true);

	/// <summary>
	/// Identifies the HeaderAlignment attached property, which places a header at the top or the bottom of the headers.
	/// </summary>
	public static readonly AttachedProperty<RibbonBackstageHeaderAlignment> HeaderAlignmentProperty =
		AvaloniaProperty.RegisterAttached<RibbonBackstage, Control, RibbonBackstageHeaderAlignment>("HeaderAlignment", RibbonBackstageHeaderAlignment.Top);

	/// <summary>
	/// Identifies the <see cref="IsOpen"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsOpenProperty = AvaloniaProperty.Register<RibbonBackstage, bool>(nameof(IsOpen));

	/// <summary>
	/// Identifies the <see cref="MaxHeaderWidth"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<double> MaxHeaderWidthProperty = AvaloniaProperty.Register<RibbonBackstage, double>(nameof(MaxHeaderWidth), double.PositiveInfinity);

	/// <summary>
	/// Identifies the <see cref="ShouldHideQuickAccessToolBarWhenOpen"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> ShouldHideQuickAccessToolBarWhenOpenProperty = AvaloniaProperty.Register<RibbonBackstage, bool>(nameof(ShouldHideQuickAccessToolBarWhenOpen));

	/// <summary>
	/// Initializes static members of the <see cref="RibbonBackstage"/> class.
	/// </summary>
	static RibbonBackstage() {
		HeaderAlignmentProperty.Changed.AddClassHandler<Control>((x, _) => (x.Parent as Layoutable)?.InvalidateArrange());
		// The ribbon shows and hides the backstage, and follows it when it closes itself
		IsOpenProperty.Changed.AddClassHandler<RibbonBackstage>((x, e) => x.Ribbon?.SetCurrentValue(Ribbon.IsBackstageOpenProperty, e.GetNewValue<bool>()));
		MaxHeaderWidthProperty.Changed.AddClassHandler<RibbonBackstage>((x, _) => x.ItemsPanelRoot?.InvalidateMeasure());
		Button.ClickEvent.AddClassHandler<RibbonBackstage>((x, e) => {
			if (e.Source is RibbonBackstageCloseButton)
				x.Close();
		});
	}

	/// <summary>
	/// Gets or sets a value indicating whether the backstage can be closed by the user.
	/// </summary>
	public bool CanClose {
		get => GetValue(CanCloseProperty);
		set => SetValue(CanCloseProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the backstage is open.
	/// </summary>
	public bool IsOpen {
		get => GetValue(IsOpenProperty);
		set => SetValue(IsOpenProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum width of the headers.
	/// </summary>
	public double MaxHeaderWidth {
		get => GetValue(MaxHeaderWidthProperty);
		set => SetValue(MaxHeaderWidthProperty, value);
	}

	/// <summary>
	/// Gets the <see cref="Ribbon"/> that owns the backstage.
	/// </summary>
	public Ribbon? Ribbon { get; internal set; }

	/// <summary>
	/// Gets or sets a value indicating whether the quick access toolbar in the window's title bar is hidden while the
	/// backstage is open.
	/// </summary>
	public bool ShouldHideQuickAccessToolBarWhenOpen {
		get => GetValue(ShouldHideQuickAccessToolBarWhenOpenProperty);
		set => SetValue(ShouldHideQuickAccessToolBarWhenOpenProperty, value);
	}

	/// <summary>
	/// Gets the value of the HeaderAlignment attached property.
	/// </summary>
	/// <param name="control">The header.</param>
	/// <returns>The alignment of the header.</returns>
	public static RibbonBackstageHeaderAlignment GetHeaderAlignment(Control control) => control.GetValue(HeaderAlignmentProperty);

	/// <summary>
	/// Sets the value of the HeaderAlignment attached property.
	/// </summary>
	/// <param name="control">The header.</param>
	/// <param name="value">The alignment of the header.</param>
	public static void SetHeaderAlignment(Control control, RibbonBackstageHeaderAlignment value) => control.SetValue(HeaderAlignmentProperty, value);

	/// <summary>
	/// Closes the backstage, unless it cannot be closed.
	/// </summary>
	private void Close() {
		if (this.CanClose)
			this.SetCurrentValue(IsOpenProperty, false);
	}

	/// <inheritdoc />
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) => new RibbonBackstageTabItem();

	/// <inheritdoc />
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
		// Header buttons and separators stand among the tabs as themselves
		if (item is RibbonBackstageHeaderButton or RibbonBackstageHeaderSeparator) {
			recycleKey = null;
			return false;
		}
		return base.NeedsContainerOverride(item, index, out recycleKey);
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonBackstageAutomationPeer(this);
}
