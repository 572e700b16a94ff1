namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;

/// <summary>
/// Represents a <see cref="RibbonTab"/> header item in a <see cref="Ribbon"/>.
/// </summary>
/// <remarks>
/// <para>
/// This class is intended for internal use only.  For working with ribbon tabs,
/// use <see cref="Ribbon"/>, <see cref="RibbonTabItem"/>, <see cref="RibbonTabHeader"/>,
/// and <see cref="RibbonTab"/>.
/// </para>
/// <para>
/// A <see cref="Ribbon"/> contains one <see cref="RibbonTabHeader"/> for each <see cref="RibbonTabItem"/> (which represents a <see cref="RibbonTab"/>).
/// </para>
/// </remarks>
[TemplatePart("PART_SelectionElement", typeof(Control))]
[ToolboxItem(false)]
[PseudoClasses(":selected")]
[PseudoClasses(":truncated")]
[PseudoClasses(":contextual")]
public class RibbonTabHeader : TemplatedControl, ISupportsCoerceKeyTipText {
	/// <summary>
	/// Identifies the RibbonTabHeader.ContextualTabGroup avalonia property.
	/// </summary>
	public static readonly StyledProperty<RibbonContextualTabGroup> ContextualTabGroupProperty =	AvaloniaProperty.Register<RibbonTabHeader, RibbonContextualTabGroup>(nameof(ContextualTabGroup));

	/// <summary>
	/// Identifies the <see cref="IsContentTruncatedProperty"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsContentTruncatedProperty = AvaloniaProperty.Register<RibbonTabHeader, bool>(nameof(IsContentTruncated));

	/// <summary>
	/// Identifies the <see cref="IsContextualTabProperty"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsContextualTabProperty = AvaloniaProperty.Register<RibbonTabHeader, bool>(nameof(IsContextualTab));

	/// <summary>
	/// Identifies the <see cref="IsFirstTabInContextualTabGroupProperty"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsFirstTabInContextualTabGroupProperty = AvaloniaProperty.Register<RibbonTabHeader, bool>(nameof(IsFirstTabInContextualTabGroup));
	
	/// <summary>
	/// Identifies the <see cref="IsLastTabInContextualTabGroupProperty"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsLastTabInContextualTabGroupProperty = AvaloniaProperty.Register<RibbonTabHeader, bool>(nameof(IsLastTabInContextualTabGroup));
	
	/// <summary>
	/// Identifies the RibbonTabHeader.IsSelected avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsSelectedProperty = SelectingItemsControl.IsSelectedProperty.AddOwner<RibbonTabHeader>();
	
	/// <summary>
	/// Identifies the RibbonTabHeader.IsTabContentVisible avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsTabContentVisibleProperty = RibbonTabHeaderItemsControl.IsTabContentVisibleProperty.AddOwner<RibbonTabHeader>();

	/// <summary>
	/// Identifies the RibbonTabHeader.Key avalonia property.
	/// </summary>
	public static readonly StyledProperty<string> KeyProperty = BarControlService.KeyProperty.AddOwner<RibbonTabHeader>();
	
	/// <summary>
	/// Identifies the RibbonTabHeader.KeyTipText avalonia property.
	/// </summary>
	public static readonly StyledProperty<string> KeyTipTextProperty = KeyTipService.KeyTipTextProperty.AddOwner<RibbonTabHeader>();

	/// <summary>
	/// Identifies the RibbonTabHeader.Label avalonia property.
	/// </summary>
	public static readonly StyledProperty<string> LabelProperty = BarControlService.LabelProperty.AddOwner<RibbonTabHeader>();
	
	/// <summary>
	/// Identifies the <see cref="MaxPaddingExtentProperty"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<double> MaxPaddingExtentProperty = AvaloniaProperty.Register<RibbonTabHeader, double>(nameof(MaxPaddingExtent), 9d);

	/// <summary>
	/// Identifies the <see cref="MinPaddingExtentProperty"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<double> MinPaddingExtentProperty = AvaloniaProperty.Register<RibbonTabHeader, double>(nameof(MinPaddingExtent), 4d);
	
	/// <summary>
	/// Identifies the RibbonTabHeader.ScreenTipFooter avalonia property.
	/// </summary>
	public static readonly StyledProperty<object?> ScreenTipFooterProperty = ScreenTipService.ScreenTipFooterProperty.AddOwner<RibbonTabHeader>();

	/// <summary>
	/// Identifies the RibbonTabHeader.ScreenTipHeader avalonia property.
	/// </summary>
	public static readonly StyledProperty<object?> ScreenTipHeaderProperty = ScreenTipService.ScreenTipHeaderProperty.AddOwner<RibbonTabHeader>();

	/// <summary>
	/// Identifies the <see cref="SeparatorOpacityProperty"/> avalonia property.
	/// </summary>
	public static readonly DirectProperty<RibbonTabHeader, double> SeparatorOpacityProperty = AvaloniaProperty.RegisterDirect<RibbonTabHeader, double>(nameof(SeparatorOpacity), b => b.SeparatorOpacity);

	/// <summary>
	/// Identifies the RibbonTabHeader.Title avalonia property.
	/// </summary>
	public static readonly StyledProperty<string> TitleProperty = BarControlService.TitleProperty.AddOwner<RibbonTabHeader>();

	private double separatorOpacity;
	private Control? selectionElement;

	/// <summary>
	/// Initializes the <see cref="RibbonTabHeader"/> type.
	/// </summary>
	static RibbonTabHeader() {
		// Headers take keyboard focus by default so that Enter, Space and GotFocus notifications
		// can reach the ribbon.
		InputElement.FocusableProperty.OverrideDefaultValue<RibbonTabHeader>(true);

		ContextualTabGroupProperty.Changed.AddClassHandler<RibbonTabHeader>((x, _) => x.HandleContextualTabGroupChanged());
		IsContextualTabProperty.Changed.AddClassHandler<RibbonTabHeader>((x, _) => x.UpdatePseudoClasses());
		IsContentTruncatedProperty.Changed.AddClassHandler<RibbonTabHeader>((x, _) => x.UpdatePseudoClasses());
		// A change in pointer-over state asks the ribbon to re-run the indicator animation, but
		// only for the selected header. Hovering over other headers does nothing here.
		InputElement.IsPointerOverProperty.Changed.AddClassHandler<RibbonTabHeader>((x, _) => x.PerformTabSelectionAnimation());
		IsSelectedProperty.Changed.AddClassHandler<RibbonTabHeader>((x, _) => x.UpdatePseudoClasses());
		IsTabContentVisibleProperty.Changed.AddClassHandler<RibbonTabHeader>((x, _) => x.UpdatePseudoClasses());
		// The padding extents are consumed by the header panel's layout, so a change here must
		// invalidate measure up to that panel. Invalidating only this control would not re-lay out
		// the row of headers.
		MaxPaddingExtentProperty.Changed.AddClassHandler<RibbonTabHeader>((x, _) => x.InvalidateMeasureForVisualAncestorPath<RibbonTabHeaderItemsControlPanel>(true));
		MinPaddingExtentProperty.Changed.AddClassHandler<RibbonTabHeader>((x, _) => x.InvalidateMeasureForVisualAncestorPath<RibbonTabHeaderItemsControlPanel>(true));

		ScreenTipService.ConfigureScreenTipProperties<RibbonTabHeader>();

		KeyTipService.KeyTipInvokedEvent.AddClassHandler<RibbonTabHeader>(OnKeyTipInvoked);
		KeyTipService.KeyTipOpeningEvent.AddClassHandler<RibbonTabHeader>(OnKeyTipOpening);
		// Registered for the tunnel phase so the header sees the press before its template
		// children do. Marking it handled stops them from also reacting to the click that selects
		// the tab.
		InputElement.PointerPressedEvent.AddClassHandler<RibbonTabHeader>(static (sender, args) => {
			// Don't handle a second time
			if (args.Handled)
				return;

			// Select the tab on click
			var header = sender as RibbonTabHeader;
			var position = args.GetCurrentPoint(header);
			// Only a left-button press selects the tab. Other buttons pass through unhandled. The
			// header null check comes after the pointer query because GetCurrentPoint accepts a
			// null element.
			if ((position.Properties.PointerUpdateKind == PointerUpdateKind.LeftButtonPressed)
				&& (header != null)
			) {
				args.Handled = true;
				// ClickCount is forwarded so the ribbon can tell a single click from a double
				// click on the same header. If the header is not inside a Ribbon, the press is
				// still marked handled but nothing is selected.
				header.Ribbon?.NotifyTabHeaderSelected(header, args.ClickCount);
			}
		}, RoutingStrategies.Tunnel);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonTabHeader"/> class.
	/// </summary>
	public RibbonTabHeader() {
		// Class handlers run only on property changes. Calling this here sets the pseudo classes
		// for default values that never raise a change.
		this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Measures this control using the given padding.
	/// </summary>
	/// <param name="availableSize">The available size.</param>
	/// <param name="horizontalPadding">The horizontal padding to use when measuring.</param>
	/// <returns>The measured size.</returns>
	internal Size MeasureWithHorizontalPadding(Size availableSize, double horizontalPadding) {
		var priorPadding = this.Padding;
		// SetCurrentValue replaces only the effective value, so styles and bindings on Padding
		// stay in place. Top and bottom are kept, and left and right both become
		// horizontalPadding. For example, a padding of (9,2,9,3) measured with 4 becomes
		// (4,2,4,3). The new padding stays applied after the call returns.
		this.SetCurrentValue(PaddingProperty, new Thickness(horizontalPadding, priorPadding.Top, horizontalPadding, priorPadding.Bottom));
		// DesiredSize is read straight after Measure, so the result always reflects the padding
		// just set.
		this.Measure(availableSize);
		return this.DesiredSize;
	}

	/// <summary>
	/// Handles when an associated contextual tab group changes.
	/// </summary>
	private void HandleContextualTabGroupChanged() {
		// IsContextualTab is derived only from ContextualTabGroup and has a private setter, so it
		// can never disagree with the group assignment.
		this.IsContextualTab = this.ContextualTabGroup != null;
	}

	/// <summary>
	/// Performs a selection tab animation.
	/// </summary>
	private void PerformTabSelectionAnimation() {
		if (this.IsSelected)
			this.Ribbon?.AnimateTabSelectionIndicator();
	}

	/// <summary>
	/// Handles the <see cref="KeyTipService.KeyTipInvokedEvent"/> class-level event.
	/// </summary>
	/// <param name="sender">The event source.</param>
	/// <param name="e">The event arguments.</param>
	private static void OnKeyTipInvoked(object? sender, RoutedEventArgs e) {
		// The cast relies on KeyTipInvokedEvent always carrying KeyTipInvokedEventArgs. Any other
		// argument type throws here.
		if (sender is RibbonTabHeader header)
			header.OnKeyTipInvoked((KeyTipInvokedEventArgs)e);
	}

	/// <summary>
	/// Handles the <see cref="KeyTipService.KeyTipOpeningEvent"/> class-level event.
	/// </summary>
	/// <param name="sender">The event source.</param>
	/// <param name="e">The event arguments.</param>
	private static void OnKeyTipOpening(object? sender, RoutedEventArgs e) {
		// The cast relies on KeyTipOpeningEvent always carrying KeyTipOpeningEventArgs.
		if (sender is RibbonTabHeader header)
			header.OnKeyTipOpening((KeyTipOpeningEventArgs)e);
	}

	/// <summary>
	/// Gets the owning ribbon.
	/// </summary>
	private Ribbon? Ribbon
		=> BarControlService.GetRootBarControl(this) as Ribbon;

	/// <summary>
	/// Gets the associated <see cref="RibbonTabItem"/>.
	/// </summary>
	private RibbonTabItem? RibbonTabItem
		=> this.DataContext as RibbonTabItem;
	
	/// <summary>
	/// Gets or sets the associated selection element.
	/// </summary>
	internal Control? SelectionElement { 
		get => this.selectionElement; 
		private set => this.selectionElement = value;
	}

	/// <summary>
	/// Updates the pseudo classes.
	/// </summary>
	private void UpdatePseudoClasses() {
		// The :selected pseudo class needs both conditions. A selected tab whose content is hidden
		// is not styled as selected. That is why IsTabContentVisible changes also rerun this
		// method.
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":selected", this.IsSelected && this.IsTabContentVisible);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":truncated", this.IsContentTruncated);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":contextual", this.IsContextualTab);
	}

	/// <summary>
	/// Gets or sets a <see cref="RibbonContextualTabGroup"/> which contains the tab.
	/// </summary>
	public RibbonContextualTabGroup? ContextualTabGroup { 
		get => this.GetValue(ContextualTabGroupProperty); 
		set => this.SetValue(ContextualTabGroupProperty, value);
	}
	
	/// <summary>
	/// Gets a value indicating whether the header content is truncated.
	/// </summary>
	public bool IsContentTruncated { 
		get => this.GetValue(IsContentTruncatedProperty); 
		internal set => this.SetValue(IsContentTruncatedProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether the header is for a contextual tab.
	/// </summary>
	public bool IsContextualTab { 
		get => this.GetValue(IsContextualTabProperty); 
		private set => this.SetValue(IsContextualTabProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the tab is the first in a contextual tab group.
	/// </summary>
	public bool IsFirstTabInContextualTabGroup {
		get => this.GetValue(IsFirstTabInContextualTabGroupProperty);
		set => this.SetValue(IsFirstTabInContextualTabGroupProperty, value);
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether the tab is the last in a contextual tab group.
	/// </summary>
	public bool IsLastTabInContextualTabGroup { 
		get => this.GetValue(IsLastTabInContextualTabGroupProperty); 
		set => this.SetValue(IsLastTabInContextualTabGroupProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the tab is selected.
	/// </summary>
	public bool IsSelected { 
		get => this.GetValue(IsSelectedProperty); 
		set => this.SetValue(IsSelectedProperty, value);
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether the tab content is visible.
	/// </summary>
	public bool IsTabContentVisible { 
		get => this.GetValue(IsTabContentVisibleProperty); 
		internal set => this.SetValue(IsTabContentVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a key that identifies the bar control.
	/// </summary>
	public string? Key { 
		get => this.GetValue(KeyProperty); 
		set => this.SetValue(KeyProperty, value);
	}
	
	/// <summary>
	/// Gets or sets the key tip associated with the attached object.
	/// </summary>
	public string? KeyTipText { 
		get => this.GetValue(KeyTipTextProperty); 
		set => this.SetValue(KeyTipTextProperty, value);
	}
	
	/// <summary>
	/// Gets or sets the label for the bar control.
	/// </summary>
	public string? Label { 
		get => this.GetValue(LabelProperty); 
		set => this.SetValue(LabelProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum extent to use for padding when emphasis is needed.
	/// </summary>
	public double MaxPaddingExtent { 
		get => this.GetValue(MaxPaddingExtentProperty); 
		set => this.SetValue(MaxPaddingExtentProperty, value);
	}

	/// <summary>
	/// Gets or sets the minimum extent to use for padding.
	/// </summary>
	public double MinPaddingExtent {
		get => this.GetValue(MinPaddingExtentProperty);
		set => this.SetValue(MinPaddingExtentProperty, value);
	}

	/// <summary>
	/// Called when the control's template is applied.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		// NameScope.Get throws when the template has no PART_SelectionElement, so a template
		// without it fails when applied.
		this.SelectionElement = e.NameScope.Get<Control>("PART_SelectionElement");
	}

	/// <summary>
	/// When overridden in a derived class, returns class-specific instances of <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The class-specific <see cref="AutomationPeer"/> subclass to return.
	/// </returns>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new RibbonTabHeaderAutomationPeer(this);

	/// <summary>
	/// Invoked when an unhandled <see cref="InputElement.GotFocusEvent"/> attached event
	/// reaches an element in its route that is derived from this class.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	protected override void OnGotFocus(GotFocusEventArgs e) {
		base.OnGotFocus(e);

		// The ribbon is told about focus after the base handling has run. The ribbon is null when
		// the header is not hosted in one.
		this.Ribbon?.NotifyTabHeaderFocused(this);
	}

	/// <summary>
	/// Called before the KeyDown event occurs.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	protected override void OnKeyDown(KeyEventArgs e) {
		base.OnKeyDown(e);
		// Keys already handled by the base class or by an earlier handler must not select the tab
		// again.
		if (e.Handled)
			return;

		if (e.Key is global::Avalonia.Input.Key.Enter or global::Avalonia.Input.Key.Space) {
			// A click count of 0 marks a keyboard selection. The key event is not marked handled,
			// so it keeps routing.
			this.Ribbon?.NotifyTabHeaderSelected(this, 0);
		}
	}

	/// <summary>
	/// When overridden in a derived class, is invoked when the associated key tip is invoked.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
		// Focus is taken and the event is marked handled only when this header raised the key tip.
		// Selection and the scope change below still happen when the event bubbles up from
		// elsewhere.
		if (ReferenceEquals(e.Source, this)) {
			this.Focus();
			e.Handled = true;
		}

		// A click count of 1 makes a key tip behave like a single click.
		this.Ribbon?.NotifyTabHeaderSelected(this, 1);
		// Key tips that follow are scoped to the associated tab item. The scope is null when
		// DataContext is not a RibbonTabItem.
		e.TargetScope = this.RibbonTabItem;
	}

	/// <summary>
	/// When overridden in a derived class, is invoked when the associated key tip opens.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
		if (ReferenceEquals(e.Source, this)) {
			// These settings apply only to this header's own key tip. A header that is scrolled
			// out of view within an overflow presenter gets no visible key tip.
			e.VerticalOffset = 2;
			e.IsVisible = ScrollableOverflowPresenter.IsDescendantVisibleWithin(this);
		}
	}

	/// <summary>
	/// Gets or sets the footer for the screen tip.
	/// </summary>
	public object? ScreenTipFooter { 
		get => this.GetValue(ScreenTipFooterProperty); 
		set => this.SetValue(ScreenTipFooterProperty, value);
	}

	/// <summary>
	/// Gets or sets the header for the screen tip.
	/// </summary>
	public object? ScreenTipHeader { 
		get => this.GetValue(ScreenTipHeaderProperty); 
		set => this.SetValue(ScreenTipHeaderProperty, value);
	}
	
	/// <summary>
	/// Gets or sets the separator opacity.
	/// </summary>
	public double SeparatorOpacity {
		get => this.separatorOpacity; 
		// SetAndRaise raises the property change only when the new value differs from the stored
		// field.
		internal set => this.SetAndRaise(SeparatorOpacityProperty, ref this.separatorOpacity, value);
	}

	/// <summary>
	/// Gets or sets the title for the bar control.
	/// </summary>
	public string? Title { 
		get => this.GetValue(TitleProperty); 
		set => this.SetValue(TitleProperty, value);
	}

	/// <summary>
	/// Returns a <see cref="string"/> that represents the current <see cref="object"/>.
	/// </summary>
	public override string ToString()
		=> this.GetType().FullName + "[Label='" + this.Label + "']";
}
