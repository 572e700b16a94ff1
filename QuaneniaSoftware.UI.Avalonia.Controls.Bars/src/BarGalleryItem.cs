using System;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.Properties.Shared;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>Represents an item within a bar gallery.</summary>
/// <include file='Configs/BarGalleryItem.xml' path='//Class[@name="BarGalleryItem"]/Docs/*' />
[global::System.ComponentModel.ToolboxItem(false)]
[PseudoClasses(":selected", ":highlighted", ":pressed", ":label-visible")]
public class BarGalleryItem : ContentControl
{
	/// <summary>Identifies the <c>HasHighlight</c> dependency property.</summary>
	public static readonly StyledProperty<bool> HasHighlightProperty =
		AvaloniaProperty.Register<BarGalleryItem, bool>(nameof(HasHighlight), false, false, global::Avalonia.Data.BindingMode.OneWay);

	/// <summary>Identifies the <c>IsHighlighted</c> dependency property.</summary>
	public static readonly StyledProperty<bool> IsHighlightedProperty =
		AvaloniaProperty.Register<BarGalleryItem, bool>(nameof(IsHighlighted), false, false, global::Avalonia.Data.BindingMode.OneWay, null, (b, c) => ((BarGalleryItem)b).HasHighlight || c);

	/// <summary>Identifies the <c>IsPressed</c> dependency property.</summary>
	public static readonly StyledProperty<bool> IsPressedProperty =
		AvaloniaProperty.Register<BarGalleryItem, bool>(nameof(IsPressed), false);

	/// <summary>Identifies the <c>IsSelected</c> dependency property.</summary>
	public static readonly StyledProperty<bool> IsSelectedProperty =
		SelectingItemsControl.IsSelectedProperty.AddOwner<BarGalleryItem>();

	/// <summary>Identifies the <c>KeyTipText</c> dependency property.</summary>
	public static readonly StyledProperty<string> KeyTipTextProperty =
		KeyTipService.KeyTipTextProperty.AddOwner<BarGalleryItem>();

	/// <summary>Identifies the <c>Label</c> dependency property.</summary>
	public static readonly StyledProperty<string> LabelProperty =
		BarControlService.LabelProperty.AddOwner<BarGalleryItem>();

	/// <inheritdoc cref='BarGalleryItem.LayoutBehavior' />
	public static readonly StyledProperty<BarGalleryItemLayoutBehavior> LayoutBehaviorProperty =
		AvaloniaProperty.Register<BarGalleryItem, BarGalleryItemLayoutBehavior>(nameof(LayoutBehavior), BarGalleryItemLayoutBehavior.Default, false, global::Avalonia.Data.BindingMode.OneWay);

	/// <summary>Identifies the <c>ScreenTipFooter</c> dependency property.</summary>
	public static readonly StyledProperty<object> ScreenTipFooterProperty =
		ScreenTipService.ScreenTipFooterProperty.AddOwner<BarGalleryItem>();

	/// <summary>Identifies the <c>ScreenTipHeader</c> dependency property.</summary>
	public static readonly StyledProperty<object> ScreenTipHeaderProperty =
		ScreenTipService.ScreenTipHeaderProperty.AddOwner<BarGalleryItem>();

	/// <summary>Identifies the <c>UseAccentedBorder</c> dependency property.</summary>
	public static readonly StyledProperty<bool> UseAccentedBorderProperty =
		AvaloniaProperty.Register<BarGalleryItem, bool>(nameof(UseAccentedBorder), false, false, global::Avalonia.Data.BindingMode.OneWay, null, (b, c) => ((BarGalleryItem)b).LayoutBehavior == BarGalleryItemLayoutBehavior.MenuItem ? false : c);

	/// <summary>Identifies the <c>UseMenuItemAppearance</c> dependency property.</summary>
	public static readonly StyledProperty<bool> UseMenuItemAppearanceProperty =
		AvaloniaProperty.Register<BarGalleryItem, bool>(nameof(UseMenuItemAppearance), false, false, global::Avalonia.Data.BindingMode.OneWay, null, (b, c) => ((BarGalleryItem)b).LayoutBehavior == BarGalleryItemLayoutBehavior.MenuItem ? true : c);

	/// <summary>
	/// Initializes static members of the <see cref="BarGalleryItem"/> class.
	/// </summary>
	static BarGalleryItem() {
		// Configure 3rd party dependency properties
		FocusableProperty.OverrideDefaultValue(typeof(BarGalleryItem), true);
		// A change of layout behavior can alter the measured size, so it invalidates measure
		// rather than only re-rendering.
		Layoutable.AffectsMeasure<BarGalleryItem>(LayoutBehaviorProperty);
		// Pointer, focus and capture handlers write only HasHighlight; IsHighlighted is coerced
		// from it, so the two are kept in step through this handler.
		HasHighlightProperty.Changed.AddClassHandler<BarGalleryItem>((x, e) => x.OnHasHighlightChanged(e));
		IsHighlightedProperty.Changed.AddClassHandler<BarGalleryItem>((x, e) => x.OnIsHighlightedChanged(e));
		IsPressedProperty.Changed.AddClassHandler<BarGalleryItem>((x, e) => x.OnIsPressedChanged(e));
		IsSelectedProperty.Changed.AddClassHandler<BarGalleryItem>((x, e) => x.OnIsSelectedChanged(e));
		LayoutBehaviorProperty.Changed.AddClassHandler<BarGalleryItem>((x, e) => x.OnLayoutBehaviorChanged(e));
		UseMenuItemAppearanceProperty.Changed.AddClassHandler<BarGalleryItem>((x, e) => x.OnUseMenuItemAppearanceChanged(e));
		// The label-visible pseudo-class depends on an attached property owned elsewhere, so its
		// changes must also refresh the pseudo-classes here.
		BarControlService.IsLabelVisibleProperty.Changed.AddClassHandler<BarGalleryItem>((x, e) => x.OnIsLabelVisibleChanged(e));
		ScreenTipService.ConfigureScreenTipProperties<BarGalleryItem>();
		// Key tips route through the service's events; the handlers check that the item itself is
		// the source so tips of nested elements are ignored.
		KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarGalleryItem>(static (sender, e) => (sender as BarGalleryItem)?.OnKeyTipInvoked(e));
		KeyTipService.KeyTipOpeningEvent.AddClassHandler<BarGalleryItem>(static (sender, e) => (sender as BarGalleryItem)?.OnKeyTipOpening(e));
	}

	///	<include file='Configs/BarGalleryItem.xml' path='//Property[@name="HasHighlight"]/Docs/*' />
	public bool HasHighlight {
		get => GetValue(HasHighlightProperty);
		internal set => SetValue(HasHighlightProperty, value);
	}

	///	<include file='Configs/BarGalleryItem.xml' path='//Property[@name="IsHighlighted"]/Docs/*' />
	public bool IsHighlighted {
		get => GetValue(IsHighlightedProperty);
		set => SetValue(IsHighlightedProperty, value);
	}

	///	<include file='Configs/BarGalleryItem.xml' path='//Property[@name="IsPressed"]/Docs/*' />
	public bool IsPressed {
		get => GetValue(IsPressedProperty);
		private set => SetValue(IsPressedProperty, value);
	}

	///	<include file='Configs/BarGalleryItem.xml' path='//Property[@name="IsSelected"]/Docs/*' />
	public bool IsSelected {
		get => GetValue(IsSelectedProperty);
		set => SetValue(IsSelectedProperty, value);
	}

	///	<include file='Configs/BarGalleryItem.xml' path='//Property[@name="KeyTipText"]/Docs/*' />
	public string? KeyTipText {
		get => GetValue(KeyTipTextProperty);
		set => SetValue(KeyTipTextProperty, value);
	}

	///	<include file='Configs/BarGalleryItem.xml' path='//Property[@name="Label"]/Docs/*' />
	public string? Label {
		get => GetValue(LabelProperty);
		set => SetValue(LabelProperty, value);
	}

	///	<include file='Configs/BarGalleryItem.xml' path='//Property[@name="LayoutBehavior"]/Docs/*' />
	public BarGalleryItemLayoutBehavior LayoutBehavior {
		get => GetValue(LayoutBehaviorProperty);
		set => SetValue(LayoutBehaviorProperty, value);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new BarGalleryItemAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnGotFocus(GotFocusEventArgs e) {
		base.OnGotFocus(e);
		this.HasHighlight = true;
	}

	/// <inheritdoc/>
	protected override void OnKeyDown(KeyEventArgs e) {
		// Handle the event if not already handled and the sender is not part of the gallery item itself (like an image, etc.)
		if (!e.Handled && e.Source == this) {
			// Process the key
			Key key = e.Key;
			// Enter clicks on key down, while Space only shows the pressed state here and clicks
			// on key up, matching button behavior.
			switch (key) {
				// Keyboard activation of the gallery item via enter key
				case Key.Enter:
					e.Handled = true;
					this.OnItemClick();
					break;
				// Set visual pressed state when space key down received
				case Key.Space:
					// Alt+Space is left unhandled so it can reach the window or system menu
					// instead of pressing the item.
					if ((e.KeyModifiers & KeyModifiers.Alt) != KeyModifiers.Alt) {
						IsPressed = true;
						e.Handled = true;
					}
					break;
			}
		}
		base.OnKeyDown(e);
	}

	/// <summary>
	/// Invoked whenever an application event occurs that affects the <see cref='BarGalleryItem'/>.
	/// </summary>
	/// <param name="e">A <see cref="KeyTipInvokedEventArgs"/> with data about the event.</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
		// Check for a gallery item-initiated KeyTip
		if (e.Source == this) {
			e.Handled = true;
			// Allowing focus restore lets the key-tip service return focus after the click runs.
			e.CanRestoreFocus = true;

			// Perform the click event
			OnItemClick();
		}
	}

	/// <summary>
	/// Invoked whenever an application event occurs that affects the <see cref='BarGalleryItem'/>.
	/// </summary>
	/// <param name="e">A <see cref="KeyTipOpeningEventArgs"/> with data about the event.</param>
	protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
		// Check for a gallery item-initiated KeyTip
		if (e.Source != this)
			return;

		// Offset from the left side of the item
		e.HorizontalAlignment = KeyTipHorizontalAlignment.KeyTipLeftAtTargetLeft;
		// The tip is shifted 16 units right from the item's left edge and pinned to its bottom
		// edge.
		e.HorizontalOffset = 16d;

		// Offset from the bottom side of the item
		e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipBottomAtTargetBottom;
	}

	/// <inheritdoc/>
	protected override void OnKeyUp(KeyEventArgs e) {
		// Handle the event if the sender is not part of the gallery item itself (like an image, etc.)
		if (e.Source == this) {
			// Process the key
			switch (e.Key) {
				// Keyboard activation of the gallery item via space key
				case Key.Space:
					// The pressed state is always cleared on Space up, even with Alt held, so the
					// visual state cannot remain stuck.
					IsPressed = false;
					if (!e.KeyModifiers.HasFlag(KeyModifiers.Alt)) {
						e.Handled = true;
						this.OnItemClick();
					}
					break;
			}
		}
		base.OnKeyUp(e);
	}

	/// <inheritdoc/>
	protected override void OnLostFocus(RoutedEventArgs e) {
		// Only the item's own loss of focus clears the highlight; focus moving between child
		// elements does not.
		base.OnLostFocus(e);

		// Ensure the gallery item is no longer highlighted
		if (e?.Source == this)
			this.HasHighlight = false;
	}

	/// <inheritdoc/>
	protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e) {
		base.OnPointerCaptureLost(e);

		// Ensure the gallery item is no longer highlighted
		if (e.Source == this)
			this.HasHighlight = false;
	}

	/// <inheritdoc/>
	protected override void OnPointerExited(PointerEventArgs e) {
		// Leaving the item cancels a pending press, so releasing outside it never clicks.
		this.HasHighlight = false;

		IsPressed = false;

		base.OnPointerExited(e);
	}

	/// <inheritdoc/>
	protected override void OnPointerMoved(PointerEventArgs e) {
		// Moving the pointer re-establishes the highlight after it was cleared by keyboard or
		// focus changes while the pointer stayed over the item.
		if (e.IsPointerOver(this))
			this.HasHighlight = true;

		base.OnPointerMoved(e);
	}

	/// <inheritdoc/>
	protected override void OnPointerPressed(PointerPressedEventArgs e) {
		// Presses are only taken when the item is hosted in a gallery, because a click is reported
		// only through that gallery.
		if (!e.Handled && ParentGallery != null) {
			IsPressed = true;
			e.Handled = true;
		}

		base.OnPointerPressed(e);
	}

	/// <inheritdoc/>
	protected override void OnPointerReleased(PointerReleasedEventArgs e) {
		// A click happens only if the press began on this item and was not cancelled by leaving
		// it.
		if (!e.Handled && IsPressed) {
			e.Handled = true;
			OnItemClick();
		}

		IsPressed = false;

		base.OnPointerReleased(e);
	}

	///	<include file='Configs/BarGalleryItem.xml' path='//Property[@name="ScreenTipFooter"]/Docs/*' />
	public object? ScreenTipFooter {
		get => GetValue(ScreenTipFooterProperty);
		set => SetValue(ScreenTipFooterProperty, value);
	}

	///	<include file='Configs/BarGalleryItem.xml' path='//Property[@name="ScreenTipHeader"]/Docs/*' />
	public object? ScreenTipHeader {
		get => GetValue(ScreenTipHeaderProperty);
		set => SetValue(ScreenTipHeaderProperty, value);
	}

	///	<summary>Returns a <see cref='System.String'/> that represents the current object.</summary>
	/// <returns>A <see cref='System.String'/> that represents the current object.</returns>
	public override string ToString() => this.GetType().FullName + "[Label='" + this.Label + "']";

	///	<include file='Configs/BarGalleryItem.xml' path='//Property[@name="UseAccentedBorder"]/Docs/*' />
	public bool UseAccentedBorder {
		get => GetValue(UseAccentedBorderProperty);
		set => SetValue(UseAccentedBorderProperty, value);
	}

	///	<include file='Configs/BarGalleryItem.xml' path='//Property[@name="UseMenuItemAppearance"]/Docs/*' />
	public bool UseMenuItemAppearance {
		get => GetValue(UseMenuItemAppearanceProperty);
		set => SetValue(UseMenuItemAppearanceProperty, value);
	}

	/// <summary>
	/// Invoked when the value of the <see cref="HasHighlight"/> dependency property changes.
	/// </summary>
	/// <param name="e"><see cref="AvaloniaPropertyChangedEventArgs"/> with information about the event.</param>
	/// <include file='Configs/BarGalleryItem.xml' path='//Method[@name="OnHasHighlightChanged(AvaloniaPropertyChangedEventArgs)"]/Docs/*' />
	private void OnHasHighlightChanged(AvaloniaPropertyChangedEventArgs e) {
		// IsHighlighted is coerced to true while HasHighlight is true, so it must be re-evaluated
		// whenever HasHighlight changes.
		this.CoerceValue(IsHighlightedProperty);

		BarGalleryBase? parentGallery = ParentGallery;
		// The gallery is told about both gaining and losing highlight, which keeps its
		// highlighted-item tracking in step with this item.
		parentGallery?.UpdateHighlightedItem(this, true.Equals(e.NewValue));
	}

	/// <summary>
	/// Invoked when the value of <see cref='BarGalleryItem.IsHighlighted'/> has changed.
	/// </summary>
	/// <param name="e">The event data.</param>
	private void OnIsHighlightedChanged(AvaloniaPropertyChangedEventArgs e) => UpdatePseudoClasses();

	/// <summary>
	/// Invoked when the value of <see cref='BarGalleryItem.IsPressed'/> has changed.
	/// </summary>
	/// <param name="e">The event data.</param>
	private void OnIsPressedChanged(AvaloniaPropertyChangedEventArgs e) => UpdatePseudoClasses();

	/// <summary>
	/// Invoked when the value of <see cref='BarGalleryItem.IsSelected'/> has changed.
	/// </summary>
	/// <param name="e">The event data.</param>
	private void OnIsSelectedChanged(AvaloniaPropertyChangedEventArgs e) => UpdatePseudoClasses();

	/// <summary>
	/// Invoked when the value of <see cref='BarControlService.IsLabelVisibleProperty'/> has changed.
	/// </summary>
	/// <param name="e">The event data.</param>
	private void OnIsLabelVisibleChanged(AvaloniaPropertyChangedEventArgs e) => UpdatePseudoClasses();

	/// <summary>
	/// Invoked when the value of <see cref='BarGalleryItem.LayoutBehaviorProperty'/> has changed.
	/// </summary>
	/// <param name="e">The event data.</param>
	private void OnLayoutBehaviorChanged(AvaloniaPropertyChangedEventArgs e) {
		// Both appearance properties are coerced from LayoutBehavior: MenuItem forces
		// UseAccentedBorder false and UseMenuItemAppearance true. Without recoercion they keep
		// stale values after the behavior changes.
		this.CoerceValue(UseAccentedBorderProperty);
		this.CoerceValue(UseMenuItemAppearanceProperty);
	}

	/// <summary>
	/// Invoked when the value of <see cref='BarGalleryItem.UseMenuItemAppearanceProperty'/> has changed.
	/// </summary>
	/// <param name="e">The event data.</param>
	private void OnUseMenuItemAppearanceChanged(AvaloniaPropertyChangedEventArgs e) => UpdatePseudoClasses();

	/// <summary>
	/// Gets the parent gallery.
	/// </summary>
	/// <value>The parent gallery.</value>
	internal BarGalleryBase? ParentGallery => ItemsControl.ItemsControlFromItemContainer(this) as BarGalleryBase;

	/// <summary>
	/// Performs click behavior on the item.
	/// </summary>
	private void OnItemClick() {
		// Focus goes back to the main scope before the gallery is notified, so the click handler
		// runs with focus already restored.
		BarsFocusManager.RestoreFocusToMainFocusScope(this);

		BarGalleryBase? parentGallery = ParentGallery;
		parentGallery?.NotifyItemClick(this);
	}

	/// <summary>
	/// Process the pseudo-classes state for the item.
	/// </summary>
	private void UpdatePseudoClasses() {
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":highlighted", IsHighlighted);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":pressed", IsPressed);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":selected", IsSelected);
		// The menu-item appearance always shows the label, whatever the label-visible setting
		// says.
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":label-visible", UseMenuItemAppearance || BarControlService.GetIsLabelVisible(this));
	}
}
