using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using System;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;


/// <summary>
/// Represents a text box control for use in bars such as ribbons and toolbars.
/// </summary>
public class BarTextBox : TextBox, ICommandSource, IVariantSizeItem, ISupportsCoerceKeyTipText, ISupportsCoerceLabel, ISupportsStarSizing {

	/// <summary>
	/// Text captured on focus gain and after each commit; compared against Text to decide whether
	/// losing focus should commit and whether Escape has anything to restore.
	/// </summary>
	private string originalText = null!;
	private static readonly Logger logger = LoggerFactory.DefaultInstance.CreateLogger(typeof(BarTextBox));

	/// <summary>
	/// Identifies the <see cref="CanCloneToRibbonQuickAccessToolBar"/> avalonia property. 
	/// </summary>
	public static readonly StyledProperty<bool> CanCloneToRibbonQuickAccessToolBarProperty = BarControlService.CanCloneToRibbonQuickAccessToolBarProperty.AddOwner<BarTextBox>(new StyledPropertyMetadata<bool>(true));

	/// <summary>
	/// Identifies the <see cref="Command"/> avalonia property. 
	/// </summary>
	public static readonly StyledProperty<ICommand?> CommandProperty = AvaloniaProperty.Register<BarTextBox, ICommand?>(nameof(Command), enableDataValidation: true);

	/// <summary>
	/// Identifies the <see cref="CommandParameter"/> avalonia property. 
	/// </summary>
	public static readonly StyledProperty<object?> CommandParameterProperty = AvaloniaProperty.Register<BarTextBox, object?>(nameof(CommandParameter));

	/// <summary>
	/// Identifies the <see cref="IsStarSizingAllowed"/> avalonia property. 
	/// </summary>
	public static readonly StyledProperty<bool> IsStarSizingAllowedProperty = AvaloniaProperty.Register<BarTextBox, bool>(nameof(IsStarSizingAllowed));

	/// <summary>
	/// Identifies the <see cref="Key"/> avalonia property. 
	/// </summary>
	public static readonly StyledProperty<string> KeyProperty = BarControlService.KeyProperty.AddOwner<BarTextBox>();

	/// <summary>
	/// Identifies the <see cref="KeyTipText"/> avalonia property. 
	/// </summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty = KeyTipService.KeyTipTextProperty.AddOwner<BarTextBox>();

	/// <summary>
	/// Identifies the <see cref="Label"/> avalonia property. 
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty.AddOwner<BarTextBox>();

	/// <summary>
	/// Identifies the <see cref="PlaceholderText"/> avalonia property. 
	/// </summary>
	public static readonly StyledProperty<string?> PlaceholderTextProperty = AvaloniaProperty.Register<BarTextBox, string?>(nameof(PlaceholderText));

	/// <summary>
	/// Identifies the <see cref="RequestedWidth"/> avalonia property. 
	/// </summary>
	public static readonly StyledProperty<double> RequestedWidthProperty = AvaloniaProperty.Register<BarTextBox, double>(nameof(RequestedWidth), 110.0, validate: x => x.IsNonnegative());

	/// <summary>
	/// Identifies the <see cref="ScreenTipFooter"/> avalonia property. 
	/// </summary>
	public static readonly StyledProperty<object?> ScreenTipFooterProperty = ScreenTipService.ScreenTipFooterProperty.AddOwner<BarTextBox>();

	/// <summary>
	/// Identifies the <see cref="ScreenTipHeader"/> avalonia property. 
	/// </summary>
	public static readonly StyledProperty<object?> ScreenTipHeaderProperty = ScreenTipService.ScreenTipHeaderProperty.AddOwner<BarTextBox>();

	/// <summary>
	/// Identifies the <see cref="SmallIcon"/> avalonia property. 
	/// </summary>
	public static readonly StyledProperty<object?> SmallIconProperty = BarControlService.SmallIconProperty.AddOwner<BarTextBox>();

	/// <summary>
	/// Identifies the <see cref="Title"/> avalonia property. 
	/// </summary>
	public static readonly StyledProperty<string?> TitleProperty = BarControlService.TitleProperty.AddOwner<BarTextBox>();

	/// <summary>
	/// Identifies the <see cref="ToolBarItemCollapseBehavior"/> avalonia property. 
	/// </summary>
	public static readonly StyledProperty<ItemCollapseBehavior> ToolBarItemCollapseBehaviorProperty = BarControlService.ToolBarItemCollapseBehaviorProperty.AddOwner<BarTextBox>();

	/// <summary>
	/// Identifies the <see cref="VariantSize"/> avalonia property. 
	/// </summary>
	public static readonly StyledProperty<VariantSize> VariantSizeProperty = BarControlService.VariantSizeProperty.AddOwner<BarTextBox>();

	/// <summary>
	/// Initializes the <see cref="BarTextBox"/> class.
	/// </summary>
	static BarTextBox() {
		// The caption is drawn by the hosting panel rather than inside the text box, so the
		// default header placement is external.
		BarControlService.HasExternalHeaderProperty.OverrideDefaultValue<BarTextBox>(true);
		BarControlService.PanelSpacingSuggestionProperty.OverrideDefaultValue<BarTextBox>(PanelSpacingSuggestion.Both);
		// IsEnabled is coerced so a command whose CanExecute returns false disables the box even
		// when the local value is true.
		IsEnabledProperty.OverrideMetadata<BarTextBox>(new StyledPropertyMetadata<bool>(true, coerce: CoerceIsEnabled));
		// IsVisible is coerced to false while VariantSize is Collapsed, so layout can hide the
		// item without touching the user's IsVisible value.
		IsVisibleProperty.OverrideMetadata<BarTextBox>(new StyledPropertyMetadata<bool>(true, coerce: CoerceIsVisible));

		// Register common class handlers
		CommandProperty.Changed.AddClassHandler<BarTextBox>(static (x, e) => x.OnActionPropertyChanged(e));
		// A new parameter can change the command's CanExecute answer, so the cached state is
		// recomputed.
		CommandParameterProperty.Changed.AddClassHandler<BarTextBox>(static (x, e) => x.RequestCanExecute());
		ScreenTipService.ConfigureScreenTipProperties<BarTextBox>();

		// Register event class handlers
		ContextRequestedEvent.AddClassHandler<BarTextBox>(ContextRequested, RoutingStrategies.Direct | RoutingStrategies.Bubble);
		// Direct and Bubble are both listed so a key tip raised on this element or on a descendant
		// reaches the virtual OnKeyTipInvoked.
		KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarTextBox>(KeyTipInvoked, RoutingStrategies.Direct | RoutingStrategies.Bubble);

	}

	/// <summary>
	/// Starts true so the box is enabled before any command has been queried; RequestCanExecute
	/// keeps it current afterwards.
	/// </summary>
	private bool cachedIsCommandExecutable = true;

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	public BarTextBox() {
		QuaneniaSoftware.Properties.Bars.AssemblyInfo.Instance.ValidateLicense(this);
		// Key is coerced once at construction so a key derived from the name is in place before
		// the item is added to a container.
		CoerceValue(KeyProperty);
	}

	/// <summary>
	/// Occurs when whether a command can execute might have changed.
	/// </summary>
	void ICommandSource.CanExecuteChanged(object? sender, EventArgs e) => RequestCanExecute();

	/// <summary>
	/// Returns the variant step count for the specified variant size.
	/// </summary>
	/// <param name="variantSize">The <see cref="VariantSize"/> with which the step count is associated.</param>
	/// <returns>The step count for the specified variant size.</returns>
	int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) => 1;

	/// <summary>
	/// Returns whether the variant size is supported in the specified container.
	/// </summary>
	/// <param name="container">The container containing the <see cref="IVariantSizeItem"/>.</param>
	/// <param name="variantSize">The <see cref="VariantSize"/> to check.</param>
	/// <returns>
	/// <c>true</c> if the variant size is supported in the specified container; otherwise, <c>false</c>.
	/// </returns>
	bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) {
		// In a simplified ribbon layout, support follows ToolBarItemCollapseBehavior with the item
		// treated as always small; in every other container only Collapsed and Small are accepted.
		if ((container is AvaloniaObject avaloniaObject) && (Ribbon.GetLayoutMode(avaloniaObject) == RibbonLayoutMode.Simplified))
			return BarControlService.IsToolBarVariantSizeSupportedByBehavior(this.ToolBarItemCollapseBehavior, ItemVariantBehavior.AlwaysSmall, variantSize);
		return ((variantSize == VariantSize.Collapsed) || (variantSize == VariantSize.Small));
	}

	/// <summary>
	/// Measures the desired size for the item in the provided <see cref="IVariantSizeItemContainer"/>.
	/// </summary>
	/// <param name="container">The container in which measured.</param>
	/// <param name="availableSize">The available size that parent can give to the child. The child can give an arbitrary size.</param>
	/// <returns>The size that is required for the control.</returns>
	Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize) {
		if (container == null)
			throw new ArgumentNullException(nameof(container));

		// Width is unbounded in the container's flow direction so the box reports its full natural
		// extent, and only the cross axis is limited by the container's ascent.
		base.Measure(container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize)));
		return base.DesiredSize;
	}

	/// <summary>
	/// Gets or sets the current item variant step index which is dependent upon the container's <see cref="VariantSize"/>.
	/// </summary>
	int IVariantSizeItem.VariantStepIndex {
		// This item has one variant step per size, so the index is fixed at 0 and any value set by
		// a container is ignored.
		get => 0;
		set { }
	}

	private bool CanExecute {
		get => cachedIsCommandExecutable;
		set {
			// IsEnabled is re-coerced only when the cached result actually flips, which avoids
			// repeated coercion each time CanExecuteChanged fires.
			if (cachedIsCommandExecutable != value) {
				cachedIsCommandExecutable = value;
				CoerceValue(IsEnabledProperty);
			}
		}
	}

	private bool TryInvoke() {
		// The current text becomes the new baseline first, so a later focus loss with no further
		// edits does not run the command a second time.
		SaveOriginalText();
		// The binding source is written before the command runs, so a command that reads the bound
		// value sees the committed text.
		HandleTextBoxValueChange();
		return CommandHelper.Invoke(this.Command, this.CommandParameter, CommandOperation.Execute);
	}

	private static bool CoerceIsEnabled(AvaloniaObject instance, bool baseValue) => ((BarTextBox)instance).CanExecute ? baseValue : false;

	private static bool CoerceIsVisible(AvaloniaObject instance, bool baseValue) => (((BarTextBox)instance).VariantSize == VariantSize.Collapsed ? false : baseValue);

	private void HandleTextBoxValueChange() {
		// The box may be unbound; then there is no source to push to and the command still runs.
		var bindingExpression = BindingOperations.GetBindingExpressionBase(this, TextBox.TextProperty);
		if (bindingExpression == null)
			return;

		bindingExpression.UpdateSource();
	}

	private bool HasTextChanged => (this.originalText != Text);

	private void OnActionPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
		// Handlers are moved only while attached; otherwise the attach and detach overrides wire
		// them, which keeps a detached control from being held by the command's event.
		if (((ILogical)this).IsAttachedToLogicalTree) {
			var (oldValue, newValue) = e.GetOldAndNewValue<ICommand?>();

			// Remove old handler
			if (oldValue is not null)
				oldValue.CanExecuteChanged -= ((ICommandSource)this).CanExecuteChanged;

			// Add new handler
			if (newValue is not null)
				newValue.CanExecuteChanged += ((ICommandSource)this).CanExecuteChanged;
		}

		RequestCanExecute();

		// Tooltip, label and key tip may be derived from the command, so each is coerced again
		// when the command changes.
		ScreenTipService.RequestCoerceToolTipPropertyValue(this);
		BarControlService.RequestCoerceLabelPropertyValue(this);
		KeyTipService.RequestCoerceKeyTipTextPropertyValue(this);
	}

	private static void ContextRequested(object? sender, ContextRequestedEventArgs e) {
		if (sender is not TextBox textBox) return;

		if (!e.TryGetPosition(textBox, out var point)) return;

		// Adjust bounds for padding
		var bounds = new Rect(textBox.Bounds.Size);
		// Border and padding are subtracted on each side to shrink the bounds to the text area.
		// Example: 100 wide, border 1 and padding 4 on each side gives an inner width of 90.
		var inflationWithoutPadding = new Thickness(
			left: -textBox.BorderThickness.Left - textBox.Padding.Left,
			top: -textBox.BorderThickness.Top - textBox.Padding.Top,
			right: -textBox.BorderThickness.Right - textBox.Padding.Right,
			bottom: -textBox.BorderThickness.Bottom - textBox.Padding.Bottom);
		bounds = bounds.Inflate(inflationWithoutPadding);

		// Leave requests within the text area to the text box itself
		if (bounds.Contains(point)) return;

		// A right-click on the border or padding opens the bar's own context menu; the event is
		// marked handled only when that menu opened.
		if (BarControlService.GetRootBarControl(textBox) is { } control && control.OpenContextMenuForElement(textBox))
			e.Handled = true;
	}

	private static void KeyTipInvoked(object? sender, RoutedEventArgs e) {
		if (sender is not BarTextBox source) return;

		source.OnKeyTipInvoked((KeyTipInvokedEventArgs)e);
	}

	private void RefreshText() {
		Text = originalText;
		SelectAll();
	}

	private void SaveOriginalText() {
		this.originalText = Text;
	}

	private double ActualRequestedWidth {
		get {
			var requestedWidth = RequestedWidth;
			var scaleUnit = LayoutSettings.Instance.ScaleUnit;
			// Widths are adjusted for the layout density. With scale unit 4, a requested 110
			// becomes max(0, 0.92857×110 − 4) ≈ 98.14; with unit 8 it becomes 110 + 6 = 116; any
			// other unit uses the requested width as is.
			if (scaleUnit == 4.0)
				return Math.Max(0, 0.9285714285714286 * requestedWidth - (scaleUnit - 2) * 2);
			else if (scaleUnit == 8.0)
				return requestedWidth + (scaleUnit - 2);
			else
				return requestedWidth;
		}
	}

	private void RequestCanExecute() {
		// With no command the box stays enabled, so a text box bound only to Text keeps working.
		if (this.Command != null)
			this.CanExecute = CommandHelper.CanExecute(this.Command, this.CommandParameter);
		else
			this.CanExecute = true;
	}

	/// <summary>
	/// Gets or sets whether the item can be individually cloned or moved to the Quick Access Toolbar.
	/// This property only applies to the Ribbon.
	/// </summary>
	/// <remarks>The avalonia property registered for this property uses the <see cref="BarControlService.CanCloneToRibbonQuickAccessToolBarProperty"/> avalonia property on the <see cref="BarControlService"/> type as its base.</remarks>
	public bool CanCloneToRibbonQuickAccessToolBar {
		get => GetValue(CanCloneToRibbonQuickAccessToolBarProperty);
		set => SetValue(CanCloneToRibbonQuickAccessToolBarProperty, value);
	}

	/// <summary>
	/// Gets or sets the command associated with this text box.
	/// </summary>
	/// <value>The command associated with this text box; the default is <see langword="null"/>.</value>
	/// <remarks>
	/// This is an Avalonia styled property.
	/// </remarks>
	public ICommand? Command {
		get => GetValue(CommandProperty);
		set => SetValue(CommandProperty, value);
	}

	/// <summary>
	/// Gets or sets the command parameter associated with this text box.
	/// </summary>
	/// <value>The command parameter associated with this text box; the default is <see langword="null"/>.</value>
	/// <remarks>
	/// This is an Avalonia styled property.
	/// </remarks>
	public object? CommandParameter {
		get => GetValue(CommandParameterProperty);
		set => SetValue(CommandParameterProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the control can be star sized when rendered in a container that supports this feature.
	/// </summary>
	public bool IsStarSizingAllowed {
		get => GetValue(IsStarSizingAllowedProperty);
		set => SetValue(IsStarSizingAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets the key that uniquely identifies the item within a container.
	/// If the key has not been explicitly set, the key will be the name if specified.
	/// </summary>
	public string Key {
		get => GetValue(KeyProperty);
		set => SetValue(KeyProperty, value);
	}

	/// <summary>
	/// Gets or sets the KeyTip text for this item.
	/// </summary>
	/// <remarks>The avalonia property registered for this property uses the <see cref="KeyTipService.KeyTipTextProperty"/> avalonia property on the <see cref="KeyTipService"/> type as its base.</remarks>
	public string? KeyTipText {
		get => GetValue(KeyTipTextProperty);
		set => SetValue(KeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the caption displayed for this item.
	/// </summary>
	/// <remarks>The avalonia property registered for this property uses the <see cref="BarControlService.LabelProperty"/> avalonia property on the <see cref="BarControlService"/> type as its base.</remarks>
	public string? Label {
		get => GetValue(LabelProperty);
		set => SetValue(LabelProperty, value);
	}

	/// <inheritdoc />
	protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e) {
		base.OnAttachedToLogicalTree(e);

		if (this.Command != null) {
			// Mirrors OnActionPropertyChanged, which skips wiring while detached, and CanExecute
			// is refreshed because the command's state may have changed while the box was out of
			// the tree.
			this.Command.CanExecuteChanged += ((ICommandSource)this).CanExecuteChanged;
			RequestCanExecute();
		}
	}

	/// <summary>
	/// Returns an <see cref="AutomationPeer"/> (UI Automation equivalent) for this instance as part of the provided parent.
	/// </summary>
	/// <returns>The <see cref="AutomationPeer"/> object (UI Automation equivalent) for this control.</returns>
	/// <remarks>This member overrides <see cref="Control.OnCreateAutomationPeer()"/>.</remarks>
	protected override AutomationPeer OnCreateAutomationPeer() => new BarTextBoxAutomationPeer(this);

	/// <summary>
	/// Measures the text box: without an explicit <see cref="Layoutable.Width"/> it is <see cref="RequestedWidth"/> (adjusted for the layout density) wide.
	/// </summary>
	protected override Size MeasureOverride(Size availableSize) {
		var desiredSize = base.MeasureOverride(availableSize);
		return double.IsNaN(Width) ? desiredSize.WithWidth(Math.Min(availableSize.Width, ActualRequestedWidth)) : desiredSize;
	}

	/// <inheritdoc />
	protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e) {
		base.OnDetachedFromLogicalTree(e);

		// Unhooking on detach stops a longer-lived command from keeping this control alive through
		// its event.
		if (this.Command != null)
			this.Command.CanExecuteChanged -= ((ICommandSource)this).CanExecuteChanged;
	}

	/// <summary>
	/// Raises the <see cref="TextBox.GotFocus"/> event.
	/// </summary>
	/// <param name="e">A <see cref="GotFocusEventArgs"/> object that contains the event data.</param>
	protected override void OnGotFocus(GotFocusEventArgs e) {
		base.OnGotFocus(e);

		// Focus gain sets the baseline that decides whether leaving focus commits and whether
		// Escape restores.
		SaveOriginalText();
	}

	/// <summary>
	/// Called when the key tip is invoked.
	/// </summary>
	/// <param name="e">A <see cref="KeyTipInvokedEventArgs"/> that contains event information.</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) { }

	/// <summary>
	/// Raises the <see cref="InputElement.LostFocus"/> routed event.
	/// </summary>
	/// <param name="e">A <see cref="RoutedEventArgs"/> object that contains the event data.</param>
	protected override void OnLostFocus(RoutedEventArgs e) {
		base.OnLostFocus(e);
		// Leaving focus commits only edited text, so tabbing through the box never runs the
		// command.
		if (HasTextChanged) {
			TryInvoke();
		}
	}

	/// <summary>
	/// Called before the <see cref="Control.KeyDown"/> event occurs.
	/// </summary>
	/// <param name="e">The data for the event.</param>
	protected override void OnKeyDown(KeyEventArgs e) {
		base.OnKeyDown(e);

		if (e.Handled) return;

		// Keys bubbling up from child elements are ignored; only keys aimed at the box itself
		// commit or revert.
		if (e.Source != this) return;

		switch (e.Key) {
			case global::Avalonia.Input.Key.Enter:
				TryInvoke();
				// After a commit, focus goes back to the main focus scope, as a ribbon command
				// would, instead of staying in the box.
				BarsFocusManager.RestoreFocusToMainFocusScope(this);
				e.Handled = true;
				break;
			case global::Avalonia.Input.Key.Escape:
				// Escape is consumed only when there is an edit to undo; otherwise it bubbles up,
				// for example so a popup or key tip mode can close.
				if ((e.KeyModifiers == KeyModifiers.None) && HasTextChanged) {
					RefreshText();
					e.Handled = true;
				}
				break;
		}
	}

	/// <summary>
	/// Gets or sets the text to display when the <see cref="TextBox"/> is empty.
	/// </summary>
	/// <value>
	/// One or more characters to display as a placeholder when the <see cref="TextBox"/> is empty. The default value is <see langword="null"/>.
	/// </value>
	public string? PlaceholderText {
		get => GetValue(PlaceholderTextProperty);
		set => SetValue(PlaceholderTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the requested width of the <see cref="BarTextBox"/>.
	/// The default is 110.
	/// </summary>
	public double RequestedWidth {
		get => GetValue(RequestedWidthProperty);
		set => SetValue(RequestedWidthProperty, value);
	}

	/// <summary>
	/// Gets or sets the content of a <see cref="ScreenTip"/> footer.
	/// </summary>
	/// <remarks>The avalonia property registered for this property uses the <see cref="ScreenTipService.ScreenTipFooterProperty"/> avalonia property on the <see cref="ScreenTipService"/> type as its base.</remarks>
	public object? ScreenTipFooter {
		get => GetValue(ScreenTipFooterProperty);
		set => SetValue(ScreenTipFooterProperty, value);
	}

	/// <summary>
	/// Gets or sets the content of a <see cref="ScreenTip"/> header.
	/// </summary>
	/// <remarks>The avalonia property registered for this property uses the <see cref="ScreenTipService.ScreenTipHeaderProperty"/> avalonia property on the <see cref="ScreenTipService"/> type as its base.</remarks>
	public object? ScreenTipHeader {
		get => GetValue(ScreenTipHeaderProperty);
		set => SetValue(ScreenTipHeaderProperty, value);
	}

	/// <summary>
	/// Gets or sets the small icon displayed for this item.
	/// </summary>
	/// <remarks>The avalonia property registered for this property uses the <see cref="BarControlService.SmallIconProperty"/> avalonia property on the <see cref="BarControlService"/> type as its base.</remarks>
	public object? SmallIcon {
		get => GetValue(SmallIconProperty);
		set => SetValue(SmallIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the title of the control.
	/// </summary>
	/// <remarks>The avalonia property registered for this property uses the <see cref="BarControlService.TitleProperty"/> avalonia property on the <see cref="BarControlService"/> type as its base.</remarks>
	public string? Title {
		get => GetValue(TitleProperty);
		set => SetValue(TitleProperty, value);
	}

	/// <summary>
	/// Gets or sets the collapse behavior that should be used for the item when in a <see cref="Ribbon"/> that is in simplified layout mode.
	/// </summary>
	/// <remarks>The avalonia property registered for this property uses the <see cref="BarControlService.ToolBarItemCollapseBehaviorProperty"/> avalonia property on the <see cref="BarControlService"/> type as its base.</remarks>
	public ItemCollapseBehavior ToolBarItemCollapseBehavior {
		get => GetValue(ToolBarItemCollapseBehaviorProperty);
		set => SetValue(ToolBarItemCollapseBehaviorProperty, value);
	}

	/// <inheritdoc />
	public override string ToString() => $"{GetType().FullName}[Label='{Label}']";

	/// <summary>
	/// Gets or sets the variant size to be applied to this control.
	/// </summary>
	/// <remarks>
	/// The avalonia property registered for this property uses the <see cref="BarControlService.VariantSizeProperty"/>
	/// avalonia property on the <see cref="BarControlService"/> type as its base.</remarks>
	public VariantSize VariantSize {
		get => GetValue(VariantSizeProperty);
		set => SetValue(VariantSizeProperty, value);
	}
}
