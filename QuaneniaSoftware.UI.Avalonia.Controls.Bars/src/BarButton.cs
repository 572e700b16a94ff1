using System;
using System.Linq;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Automation.Peers;
using Avalonia.Controls.Metadata;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Reactive;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a button that can execute a command and inherits from the classic <see cref="Button"/> control.
/// </summary>
[PseudoClasses(":layout-orientation-vertical")]
[PseudoClasses(":layout-mode-classic", ":layout-mode-simplified")]
[PseudoClasses(":image-only", ":label-only", ":image-and-label")]
[PseudoClasses(":variant-small", ":variant-medium", ":variant-large")]

public class BarButton : Button, IVariantSizeItem, ISupportsCoerceKeyTipText, ISupportsCoerceLabel {
	
	// Fields
	private Control? attachedInputEventsTarget;
	
	// Properties
	/// <summary>
	/// Identifies the <c>CanCloneToRibbonQuickAccessToolBar</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> CanCloneToRibbonQuickAccessToolBarProperty = BarControlService.CanCloneToRibbonQuickAccessToolBarProperty
		.AddOwner<BarButton>(new StyledPropertyMetadata<bool>(true));

	/// <summary>
	/// Identifies the <c>HasLabel</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> HasLabelProperty = BarControlService.HasLabelProperty
		.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <c>IconResolved</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<object?> IconResolvedProperty = BarControlService.IconResolvedProperty
		.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <c>InputGesture</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<KeyGesture?> InputGestureProperty = BarControlService.InputGestureProperty
		.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <c>IsInputGestureTextVisible</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsInputGestureTextVisibleProperty = BarControlService.IsInputGestureTextVisibleProperty
		.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <c>Key</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyProperty = BarControlService.KeyProperty
		.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <c>KeyTipText</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty = KeyTipService.KeyTipTextProperty
		.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <c>Label</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty
		.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <c>LargeIcon</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<object?> LargeIconProperty = BarControlService.LargeIconProperty
		.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <c>MediumIcon</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<object?> MediumIconProperty = BarControlService.MediumIconProperty
		.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <c>ScreenTipFooter</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<object?> ScreenTipFooterProperty = ScreenTipService.ScreenTipFooterProperty
		.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <c>ScreenTipHeader</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<object?> ScreenTipHeaderProperty = ScreenTipService.ScreenTipHeaderProperty
		.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <c>SmallIcon</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<object?> SmallIconProperty = BarControlService.SmallIconProperty
		.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <c>Title</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> TitleProperty = BarControlService.TitleProperty
		.AddOwner<BarButton>();

	/// <summary>
	/// Identifies the <c>ToolBarItemCollapseBehavior</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<ItemCollapseBehavior> ToolBarItemCollapseBehaviorProperty = BarControlService.ToolBarItemCollapseBehaviorProperty
		.AddOwner<BarButton>();
	
	/// <summary>
	/// Identifies the <c>ToolBarItemVariantBehavior</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<ItemVariantBehavior> ToolBarItemVariantBehaviorProperty = BarControlService.ToolBarItemVariantBehaviorProperty
		.AddOwner<BarButton>();
	
	/// <summary>
	/// Identifies the <c>VariantSize</c> dependency property.
	/// </summary>
	public static readonly StyledProperty<VariantSize> VariantSizeProperty = BarControlService.VariantSizeProperty
		.AddOwner<BarButton>();
	
	/// <summary>
	/// Set when the flyout is opened through a key tip. Reset on every flyout close.
	/// </summary>
	private bool wasPopupOpenedWithKeyboard;
	
	/// <summary>
	/// Performs static initialization for the <see cref="BarButton"/> class.
	/// </summary>
	static BarButton() {
		BarControlService.CanResolveIconsProperty.OverrideDefaultValue<BarButton>(true);
		BarControlService.IsLabelVisibleProperty.OverrideDefaultValue<BarButton>(true);
		BarControlService.IsVerticalLayoutOrientationSupportedProperty.OverrideDefaultValue<BarButton>(true);
		// Attaches the coercion that ties visibility to VariantSize.
		IsVisibleProperty.OverrideMetadata<BarButton>(new StyledPropertyMetadata<bool>(true, coerce: HandleIsVisibleCoerce));
		
		// Pseudo-classes depend on these values, so any change to one recomputes them all.
		HasLabelProperty.Changed.AddClassHandler<BarButton>((x, _) => x.InvalidateVisualState());
		IconResolvedProperty.Changed.AddClassHandler<BarButton>((x, _) => x.InvalidateVisualState());
		VariantSizeProperty.Changed.AddClassHandler<BarButton>((x, _) => x.InvalidateVisualState());
		BarControlService.ItemLayoutOrientationProperty.Changed.AddClassHandler<BarButton>((x, _) => x.InvalidateVisualState());
		// Icon resolution is requested again on a layout change. If IconResolved changes, its own
		// handler refreshes the visual state again.
		Ribbon.LayoutModeProperty.Changed.AddClassHandler<BarButton>((x, _) => x.OnLayoutModeChanged());
		
		ScreenTipService.ConfigureScreenTipProperties<BarButton>();
		
		// Routes key tip events to the virtual handlers. The handlers cast the args, so these
		// events must carry the matching argument types.
		KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarButton>((sender, e) => BarButton.HandleKeyTipInvoked(sender, e));
		KeyTipService.KeyTipOpeningEvent.AddClassHandler<BarButton>((sender, e) => BarButton.HandleKeyTipOpening(sender, e));
	}
	
	/// <summary>
	/// Initializes a new instance of the <see cref="BarButton"/> class.
	/// </summary>
	public BarButton() {
		QuaneniaSoftware.Properties.Bars.AssemblyInfo.Instance.ValidateLicense(this);
		// Runs the Key coercion once at construction, because coercion otherwise runs only when a
		// value changes.
		CoerceValue(KeyProperty);
		// Sets the initial pseudo-classes, since the class handlers fire only on later changes.
		InvalidateVisualState();
	}

	/// <summary>
	/// Gets the number of variant steps, for which this <see cref="IVariantSizeItem"/> provides UI representations.
	/// </summary>
	int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) => 1;

	/// <summary>
	/// Returns a value indicating if the <see cref="IVariantSizeItem"/> supports a particular <see cref="VariantSize"/>.
	/// </summary>
	bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) {
		// In a Simplified layout, support depends on the toolbar collapse and variant behaviors.
		// The return below belongs to this if.
		if ((container is AvaloniaObject) && (Ribbon.GetLayoutMode((AvaloniaObject)container) == RibbonLayoutMode.Simplified))
				return BarControlService.IsToolBarVariantSizeSupportedByBehavior(ToolBarItemCollapseBehavior, ToolBarItemVariantBehavior, variantSize);
		
		// Classic layout, or a container that is not an AvaloniaObject: every size above Hidden is
		// supported.
		return variantSize > VariantSize.Hidden;
	}
	
	/// <summary>
	/// Returns the desired size for the item, as adjusted for the specified <see cref="VariantSize"/>.
	/// </summary>
	global::Avalonia.Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, global::Avalonia.Size availableSize) {
		// Rejects a null container before it is used to build the measure constraint.
		if (container == null)
			throw new ArgumentNullException(nameof(container));
		
		// Measure with the size ascent of the container
		Measure(container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize)));
		
		// Return the desired size
		return DesiredSize;
	}

	/// <summary>
	/// Gets or sets the current variant step index.
	/// </summary>
	int IVariantSizeItem.VariantStepIndex { get => 0; set { } }

	/// <summary>
	/// A Hidden variant size forces IsVisible to false whatever value was set. Other sizes pass the
	/// value through.
	/// </summary>
	private static bool HandleIsVisibleCoerce(AvaloniaObject d, bool value) {
		if (((BarButton)d).VariantSize == VariantSize.Hidden)
			return false;
		else
			return value;
	}

	/// <summary>
	/// Only a Flyout whose content is a Control qualifies. Any other flyout, or no flyout, returns
	/// null, and the key tip then clicks the button instead.
	/// </summary>
	private Control? GetAttachedInputEventsTarget() {
		if (Flyout is Flyout flyout) {
			if (flyout.Content is Control content)
				return content;
		}
		
		return null;
	}
	
	private static void HandleKeyTipInvoked(object sender, global::Avalonia.Interactivity.RoutedEventArgs e) {
		if (sender is BarButton)
			((BarButton)sender).OnKeyTipInvoked((KeyTipInvokedEventArgs)e);
	}
	
	private static void HandleKeyTipOpening(object sender, global::Avalonia.Interactivity.RoutedEventArgs e) {
		if (sender is BarButton)
			((BarButton)sender).OnKeyTipOpening((KeyTipOpeningEventArgs)e);
	}

	private void OnLayoutModeChanged() {
		BarControlService.RequestCoerceIconResolvedPropertyValue(this, false);
		InvalidateVisualState();
	}

	/// <summary>
	/// Rebuilds every pseudo-class from current state. Exactly one of :image-and-label, :image-only
	/// and :label-only is always set. Example: icon and label at Small gives :image-only, at Medium
	/// gives :image-and-label. With no icon and no label, :image-only is still set.
	/// </summary>
	private void InvalidateVisualState() {
		// A layout mode other than Classic or Simplified clears both layout-mode classes.
		var layoutMode = Ribbon.GetLayoutMode(this);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":layout-mode-classic", layoutMode == RibbonLayoutMode.Classic);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":layout-mode-simplified", layoutMode == RibbonLayoutMode.Simplified);
		
		// Hidden, or any size other than the three listed, sets none of the variant classes.
		var variantSize = VariantSize;
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":variant-small", variantSize == VariantSize.Small);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":variant-medium", variantSize == VariantSize.Medium);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":variant-large", variantSize == VariantSize.Large);
		
		var hasIcon = (IconResolved != null);
		// At Small size, an icon hides the label. Without an icon the label always counts.
		var hasLabel = HasLabel && (!hasIcon || (variantSize != VariantSize.Small));
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":image-and-label", hasIcon && hasLabel);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":image-only", !hasLabel);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":label-only", !hasIcon && hasLabel);
		
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":layout-orientation-vertical", BarControlService.GetItemLayoutOrientation(this) == global::Avalonia.Layout.Orientation.Vertical);
	}
	
	/// <summary>
	/// Gets or sets a bool indicating whether the popup was opened with the keyboard.
	/// </summary>
	internal bool WasPopupOpenedWithKeyboard {
		get => wasPopupOpenedWithKeyboard;
		set => wasPopupOpenedWithKeyboard = value;
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="BarButton"/> can be cloned to the Ribbon Quick Access ToolBar.
	/// </summary>
	public bool CanCloneToRibbonQuickAccessToolBar { get => GetValue<bool>(CanCloneToRibbonQuickAccessToolBarProperty); set => SetValue<bool>(CanCloneToRibbonQuickAccessToolBarProperty, value); }
	
	/// <summary>
	/// Gets whether this <see cref="BarButton"/> has a <see cref="Label"/>.
	/// </summary>
	public bool HasLabel { get => GetValue<bool>(HasLabelProperty); private set => SetValue<bool>(HasLabelProperty, value); }
	
	/// <summary>
	/// Gets the resolved icon that will be used in this control.
	/// </summary>
	public object? IconResolved { get => GetValue<object?>(IconResolvedProperty); private set => SetValue<object?>(IconResolvedProperty, value); }
	
	/// <summary>
	/// Gets or sets the <see cref="KeyGesture"/> associated with this <see cref="BarButton"/>.
	/// </summary>
	public KeyGesture? InputGesture { get => GetValue<KeyGesture?>(InputGestureProperty); set => SetValue<KeyGesture?>(InputGestureProperty, value); }
	
	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="InputGesture"/> text is visible.
	/// </summary>
	public bool IsInputGestureTextVisible { get => GetValue<bool>(IsInputGestureTextVisibleProperty); set => SetValue<bool>(IsInputGestureTextVisibleProperty, value); }
	
	/// <summary>
	/// Gets or sets the unique key value to identify a control.
	/// </summary>
	public string? Key { get => GetValue<string?>(KeyProperty); set => SetValue<string?>(KeyProperty, value); }
	
	/// <summary>
	/// Gets or sets the Key Tip text that overrides automatic calculation.
	/// </summary>
	public string? KeyTipText { get => GetValue<string?>(KeyTipTextProperty); set => SetValue<string?>(KeyTipTextProperty, value); }
	
	/// <summary>
	/// Gets or sets the text label that describes this <see cref="BarButton"/>.
	/// </summary>
	public string? Label { get => GetValue<string?>(LabelProperty); set => SetValue<string?>(LabelProperty, value); }
	
	/// <summary>
	/// Gets or sets the icon to use for the <see cref="VariantSize.Large"/> size.
	/// </summary>
	public object? LargeIcon { get => GetValue<object?>(LargeIconProperty); set => SetValue<object?>(LargeIconProperty, value); }
	
	/// <summary>
	/// Gets or sets the icon to use for the <see cref="VariantSize.Medium"/> size.
	/// </summary>
	public object? MediumIcon { get => GetValue<object?>(MediumIconProperty); set => SetValue<object?>(MediumIconProperty, value); }

	/// <summary>
	/// Called when a template is applied.
	/// </summary>
	protected override void OnApplyTemplate(global::Avalonia.Controls.Primitives.TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);
		
		// Icon resolution is requested again only when there is neither a resolved icon nor a
		// label.
		if (IconResolved == null) {
			if (!HasLabel)
				BarControlService.RequestCoerceIconResolvedPropertyValue(this, false);
		}
	}

	/// <summary>
	/// Creates AutomationPeer (http://msdn.microsoft.com/query/dev12.query?appId=Dev12IDEF1&l=EN-US&k=k(System.Windows.Controls.Control.OnCreateAutomationPeer);k(DevLang-csharp)&rd=true) that represents the <see cref="Button"/>.
	/// </summary>
	protected override AutomationPeer? OnCreateAutomationPeer() {
		return new BarButtonAutomationPeer(this);
	}
	
	/// <summary>
	/// Called when the <see cref="Button"/> is clicked.
	/// </summary>
	protected override void OnClick() {
		// The base click runs first so the command executes. Focus goes back to the main scope
		// only when there is no flyout, leaving focus with an opened popup.
		base.OnClick();
		
		// Restore focus
		if (Flyout == null)
			BarsFocusManager.RestoreFocusToMainFocusScope(this);
	}

	/// <summary>
	/// Called when the attached popup is closed.
	/// </summary>
	protected override void OnFlyoutClosed() {
		base.OnFlyoutClosed();
		
		// Reset
		WasPopupOpenedWithKeyboard = false;
		
		// Detach input events from the flyout content
		if (attachedInputEventsTarget != null) {
			// Clearing the field afterwards stops a later close from detaching the same target
			// twice.
			KeyTipService.Current.UpdateAttachedInputEvents(attachedInputEventsTarget, false);
			attachedInputEventsTarget = null;
		}
		
		// Quit if already in the main focus scope
		if (BarsFocusManager.IsInMainFocusScope(this))
			return;
		
		if (!WasPopupOpenedWithKeyboard && IsKeyboardFocusWithin) {
			// Restore focus to the main scope
			BarsFocusManager.RestoreFocusToMainFocusScope();
		}
	}

	/// <summary>
	/// Raises the <see cref="KeyTipService.KeyTipInvokedEvent"/> routed event.
	/// </summary>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
		// Reacts only when this button is the key tip source, not when the event arrives from a
		// descendant.
		if (e.Source == this) {
			// Check if the subelement can be focused
			var target = GetAttachedInputEventsTarget();
			// With flyout content, the key tip opens the flyout and moves the key tip scope into
			// that content instead of running the command.
			if (target != null) {
				// Open the flyout
				WasPopupOpenedWithKeyboard = true;
				OpenFlyout();
				
				// Attach input events to the flyout content
				attachedInputEventsTarget = target;
				// These input hooks are removed again in OnFlyoutClosed, which reads
				// attachedInputEventsTarget.
				KeyTipService.Current.UpdateAttachedInputEvents(attachedInputEventsTarget, true);
				
				// Continue to next scope
				e.Handled = true;
				// The next key tip level is resolved inside the flyout content.
				e.TargetScope = target;
				// Runs when the key tip scope is popped. It closes the flyout and refocuses this
				// button with Tab navigation, so it shows keyboard focus.
				e.PopScopeAction = () => {
					// Close the popup and restore focus
					this.CloseFlyout();
					Focus(NavigationMethod.Tab);
				};
			}
			else {
				// Invoke command
				e.Handled = true;
				// No flyout, so the command runs directly and the key tip service may restore
				// focus afterwards.
				e.CanRestoreFocus = true;
				OnClick();
			}
		}
	}

	/// <summary>
	/// Raises the <see cref="KeyTipService.KeyTipOpeningEvent"/> routed event.
	/// </summary>
	protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e) { }
	
	/// <summary>
	/// Gets or sets the footer description of what a control does, which is displayed in the visual component call a screen tip.
	/// </summary>
	public object? ScreenTipFooter { get => GetValue<object?>(ScreenTipFooterProperty); set => SetValue<object?>(ScreenTipFooterProperty, value); }
	
	/// <summary>
	/// Gets or sets the header of what a control does, which is displayed in the visual component called a screen tip.
	/// </summary>
	public object? ScreenTipHeader { get => GetValue<object?>(ScreenTipHeaderProperty); set => SetValue<object?>(ScreenTipHeaderProperty, value); }
	
	/// <summary>
	/// Gets or sets the icon to use for the <see cref="VariantSize.Small"/> size.
	/// </summary>
	public object? SmallIcon { get => GetValue<object?>(SmallIconProperty); set => SetValue<object?>(SmallIconProperty, value); }
	
	/// <summary>
	/// Gets or sets the title that describes this <see cref="BarButton"/>.
	/// </summary>
	public string? Title { get => GetValue<string?>(TitleProperty); set => SetValue<string?>(TitleProperty, value); }
	
	/// <summary>
	/// Gets or sets a value indicating how this <see cref="BarButton"/> collapses when in a ToolBar.
	/// </summary>
	public ItemCollapseBehavior ToolBarItemCollapseBehavior { get => GetValue<ItemCollapseBehavior>(ToolBarItemCollapseBehaviorProperty); set => SetValue<ItemCollapseBehavior>(ToolBarItemCollapseBehaviorProperty, value); }
	
	/// <summary>
	/// Gets or sets a value indicating how this <see cref="BarButton"/> varies its variant sizes when in a ToolBar.
	/// </summary>
	public ItemVariantBehavior ToolBarItemVariantBehavior { get => GetValue<ItemVariantBehavior>(ToolBarItemVariantBehaviorProperty); set => SetValue<ItemVariantBehavior>(ToolBarItemVariantBehaviorProperty, value); }
	
	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	public override string ToString() => this.GetType().FullName + "[Label='" + Label + "']";

	/// <summary>
	/// Update the data validation state.
	/// </summary>
	protected override void UpdateDataValidation(AvaloniaProperty property, global::Avalonia.Data.BindingValueType state, Exception? error) {
		// Binding errors on Command are dropped and never shown as validation errors. Every other
		// property or state goes to the base class.
		if ((property == Button.CommandProperty) && (state == global::Avalonia.Data.BindingValueType.BindingError)) return;
		
		base.UpdateDataValidation(property, state, error);
	}

	/// <summary>
	/// Gets or sets the <see cref="VariantSize"/> to use in visual representations.
	/// </summary>
	public VariantSize VariantSize { get => GetValue<VariantSize>(VariantSizeProperty); set => SetValue<VariantSize>(VariantSizeProperty, value); }

	/// <summary>
	/// Represents the last initially expanded <see cref="BarButton"/>.
	/// </summary>
	internal static BarButton? LastInitiallyExpandedBarButton;

	/// <summary>
	/// Returns whether no last initially expanded <see cref="BarButton"/> is set.
	/// </summary>
	internal static bool IsLastInitiallyExpandedBarButtonUnset() => LastInitiallyExpandedBarButton == null;

	/// <summary>
	/// Returns the last initially expanded <see cref="BarButton"/>.
	/// </summary>
	internal static BarButton? GetLastInitiallyExpandedBarButton() => LastInitiallyExpandedBarButton;
}
