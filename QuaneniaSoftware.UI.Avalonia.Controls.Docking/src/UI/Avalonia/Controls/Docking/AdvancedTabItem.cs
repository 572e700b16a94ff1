using System.Collections;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Animation;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a tab of an <see cref="AdvancedTabControl"/>, which can be pinned, previewed, closed, tinted, flashed and
/// dragged.
/// </summary>
[TemplatePart("PART_CloseButton", typeof(Button))]
[TemplatePart("PART_PinButton", typeof(Button))]
[PseudoClasses(":active", ":closable", ":flashing", ":icon", ":pinned", ":preview")]
public class AdvancedTabItem : TabItem {

	#region Styled properties

	/// <summary>Identifies the <see cref="AreEmbeddedButtonsAlwaysVisible"/> property.</summary>
	public static readonly StyledProperty<bool> AreEmbeddedButtonsAlwaysVisibleProperty = AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(AreEmbeddedButtonsAlwaysVisible));

	/// <summary>Identifies the <see cref="CanClose"/> property.</summary>
	public static readonly StyledProperty<bool> CanCloseProperty = AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(CanClose), true);

	/// <summary>Identifies the <see cref="CanHighlightOnPointerOverWhenInactive"/> property.</summary>
	public static readonly StyledProperty<bool> CanHighlightOnPointerOverWhenInactiveProperty = AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(CanHighlightOnPointerOverWhenInactive));

	/// <summary>Identifies the <see cref="CanPin"/> property.</summary>
	public static readonly StyledProperty<bool> CanPinProperty = AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(CanPin));

	/// <summary>Identifies the <see cref="CanPromote"/> property.</summary>
	public static readonly StyledProperty<bool> CanPromoteProperty = AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(CanPromote), true);

	/// <summary>Identifies the <see cref="ContextContent"/> property.</summary>
	public static readonly StyledProperty<object?> ContextContentProperty = AvaloniaProperty.Register<AdvancedTabItem, object?>(nameof(ContextContent));

	/// <summary>Identifies the <see cref="ContextContentTemplate"/> property.</summary>
	public static readonly StyledProperty<IDataTemplate?> ContextContentTemplateProperty = AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(ContextContentTemplate));

	/// <summary>Identifies the <see cref="EmbeddedButtonTheme"/> property.</summary>
	public static readonly StyledProperty<ControlTheme?> EmbeddedButtonThemeProperty = AvaloniaProperty.Register<AdvancedTabItem, ControlTheme?>(nameof(EmbeddedButtonTheme));

	/// <summary>Identifies the <see cref="FarSlantExtent"/> property.</summary>
	public static readonly StyledProperty<double> FarSlantExtentProperty = AvaloniaProperty.Register<AdvancedTabItem, double>(nameof(FarSlantExtent));

	/// <summary>Identifies the <see cref="FlashColor"/> property.</summary>
	public static readonly StyledProperty<Color?> FlashColorProperty = AvaloniaProperty.Register<AdvancedTabItem, Color?>(nameof(FlashColor));

	/// <summary>Identifies the <see cref="FlashMode"/> property.</summary>
	public static readonly StyledProperty<TabFlashMode> FlashModeProperty = AvaloniaProperty.Register<AdvancedTabItem, TabFlashMode>(nameof(FlashMode));

	/// <summary>Identifies the <see cref="IconTemplate"/> property.</summary>
	public static readonly StyledProperty<IDataTemplate?> IconTemplateProperty = AvaloniaProperty.Register<AdvancedTabItem, IDataTemplate?>(nameof(IconTemplate));

	/// <summary>Identifies the <see cref="Icon"/> property.</summary>
	public static readonly StyledProperty<object?> IconProperty = AvaloniaProperty.Register<AdvancedTabItem, object?>(nameof(Icon));

	/// <summary>Identifies the <see cref="IsContentHorizontal"/> property.</summary>
	public static readonly StyledProperty<bool> IsContentHorizontalProperty = AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(IsContentHorizontal), true);

	/// <summary>Identifies the <see cref="IsReadOnly"/> property.</summary>
	public static readonly StyledProperty<bool> IsReadOnlyProperty = AvaloniaProperty.Register<AdvancedTabItem, bool>(nameof(IsReadOnly));

	/// <summary>Identifies the <see cref="LayoutKind"/> property.</summary>
	public static readonly StyledProperty<TabLayoutKind> LayoutKindProperty = AvaloniaProperty.Register<AdvancedTabItem, TabLayoutKind>(nameof(LayoutKind), defaultBindingMode: BindingMode.TwoWay);

	/// <summary>Identifies the <see cref="NearSlantExtent"/> property.</summary>
	public static readonly StyledProperty<double> NearSlantExtentProperty = AvaloniaProperty.Register<AdvancedTabItem, double>(nameof(NearSlantExtent));

	/// <summary>Identifies the <see cref="TintColor"/> property.</summary>
	public static readonly StyledProperty<Color> TintColorProperty = AvaloniaProperty.Register<AdvancedTabItem, Color>(nameof(TintColor), Colors.Transparent);

	#endregion

	private Button? closeButton;
	private bool isReordering;
	private Button? pinButton;

	#region Properties

	/// <summary>Gets or sets a value indicating whether the close and pin buttons show on tabs that are not selected or hovered.</summary>
	public bool AreEmbeddedButtonsAlwaysVisible { get => GetValue(AreEmbeddedButtonsAlwaysVisibleProperty); set => SetValue(AreEmbeddedButtonsAlwaysVisibleProperty, value); }

	/// <summary>Gets or sets a value indicating whether the tab can be closed.</summary>
	public bool CanClose { get => GetValue(CanCloseProperty); set => SetValue(CanCloseProperty, value); }

	/// <summary>Gets or sets a value indicating whether the tab highlights under the pointer when its tab control is inactive.</summary>
	public bool CanHighlightOnPointerOverWhenInactive { get => GetValue(CanHighlightOnPointerOverWhenInactiveProperty); set => SetValue(CanHighlightOnPointerOverWhenInactiveProperty, value); }

	/// <summary>Gets or sets a value indicating whether the tab can be pinned.</summary>
	public bool CanPin { get => GetValue(CanPinProperty); set => SetValue(CanPinProperty, value); }

	/// <summary>Gets or sets a value indicating whether a preview tab can be promoted to a normal tab.</summary>
	public bool CanPromote { get => GetValue(CanPromoteProperty); set => SetValue(CanPromoteProperty, value); }

	/// <summary>Gets or sets the context content of the tab.</summary>
	public object? ContextContent { get => GetValue(ContextContentProperty); set => SetValue(ContextContentProperty, value); }

	/// <summary>Gets or sets the template of the context content.</summary>
	public IDataTemplate? ContextContentTemplate { get => GetValue(ContextContentTemplateProperty); set => SetValue(ContextContentTemplateProperty, value); }

	/// <summary>Gets or sets the order of the tab among the tabs of its kind while a tab is dragged.</summary>
	public int DragSortOrder { get; set; }

	/// <summary>Gets the border brush of the tab, tinted with <see cref="TintColor"/>.</summary>
	public IBrush? EffectiveBorderBrush => (this.BorderBrush is { } brush) && (this.TintColor != Colors.Transparent) ? BrushTinter.TintBrush(brush, this.TintColor, true) : this.BorderBrush;

	/// <summary>Gets or sets the theme of the close and pin buttons.</summary>
	public ControlTheme? EmbeddedButtonTheme { get => GetValue(EmbeddedButtonThemeProperty); set => SetValue(EmbeddedButtonThemeProperty, value); }

	/// <summary>Gets or sets the extent of the slant at the far side of the tab.</summary>
	public double FarSlantExtent { get => GetValue(FarSlantExtentProperty); set => SetValue(FarSlantExtentProperty, value); }

	/// <summary>Gets or sets the color that the tab flashes with.</summary>
	public Color? FlashColor { get => GetValue(FlashColorProperty); set => SetValue(FlashColorProperty, value); }

	/// <summary>Gets or sets how the tab flashes.</summary>
	public TabFlashMode FlashMode { get => GetValue(FlashModeProperty); set => SetValue(FlashModeProperty, value); }

	/// <summary>Gets or sets the icon of the tab.</summary>
	public object? Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }

	/// <summary>Gets or sets the template of the icon.</summary>
	public IDataTemplate? IconTemplate { get => GetValue(IconTemplateProperty); set => SetValue(IconTemplateProperty, value); }

	/// <summary>Gets or sets a value indicating whether the content of the tab is laid out horizontally.</summary>
	public bool IsContentHorizontal { get => GetValue(IsContentHorizontalProperty); set => SetValue(IsContentHorizontalProperty, value); }

	/// <summary>Gets or sets a value indicating whether the tab fades in when it is loaded.</summary>
	public bool IsLoadAnimationEnabled { get; set; }

	/// <summary>Gets or sets a value indicating whether the content of the tab is read-only.</summary>
	public bool IsReadOnly { get => GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

	/// <summary>Gets or sets the kind of the tab, which decides where it is laid out.</summary>
	public TabLayoutKind LayoutKind { get => GetValue(LayoutKindProperty); set => SetValue(LayoutKindProperty, value); }

	/// <summary>Gets or sets the extent of the slant at the near side of the tab.</summary>
	public double NearSlantExtent { get => GetValue(NearSlantExtentProperty); set => SetValue(NearSlantExtentProperty, value); }

	/// <summary>Gets or sets the color that tints the tab.</summary>
	public Color TintColor { get => GetValue(TintColorProperty); set => SetValue(TintColorProperty, value); }

	#endregion

	#region Methods

	/// <summary>
	/// Selects the tab and moves the focus into its content.
	/// </summary>
	public void Activate() {
		var owner = this.GetTabControl();
		if (owner is null)
			return;

		var item = owner.ItemFromContainer(this) ?? this;
		if (owner.SelectedItem != item)
			owner.SelectedItem = item;
		else
			owner.ActivateItem(item);
		owner.FocusSelectedTab();
	}

	/// <summary>
	/// Closes the tab: it is removed from its tab control unless a handler of <see cref="AdvancedTabControl.TabClosing"/> cancels.
	/// </summary>
	/// <returns><see langword="true"/> if the tab closed; otherwise, <see langword="false"/>.</returns>
	public bool Close() {
		var owner = this.GetTabControl();
		if ((owner is null) || !this.CanClose || owner.RaiseTabClosing(this))
			return false;

		var item = owner.ItemFromContainer(this) ?? this;
		if (owner.ItemsSource is IList list)
			list.Remove(item);
		else if (owner.ItemsSource is null)
			owner.Items.Remove(item);
		return true;
	}

	/// <summary>
	/// Returns the element that takes the focus when the tab is activated: its content.
	/// </summary>
	/// <returns>The element.</returns>
	internal object? GetFocusElement() => this.Content;

	/// <summary>
	/// Returns the tab control of the tab.
	/// </summary>
	/// <returns>The tab control.</returns>
	internal AdvancedTabControl? GetTabControl() => ItemsControl.ItemsControlFromItemContainer(this) as AdvancedTabControl;

	/// <summary>
	/// Sets whether the tab is being moved among the items of its tab control, during which its values are kept.
	/// </summary>
	/// <param name="value">A value indicating whether the tab is being moved.</param>
	internal void SetIsReordering(bool value) => this.isReordering = value;

	/// <summary>
	/// Returns whether the tab keeps its values when its tab control clears and prepares it, which it does while it is moved.
	/// </summary>
	/// <returns><see langword="true"/> if it does; otherwise, <see langword="false"/>.</returns>
	internal bool IsReordering() => this.isReordering;

	/// <summary>
	/// Refreshes whether the close button shows.
	/// </summary>
	internal void RefreshCloseButton() => this.PseudoClasses.Set(":closable", this.CanClose && (this.GetTabControl()?.HasTabCloseButtons ?? false));

	/// <summary>
	/// Refreshes whether the icon shows.
	/// </summary>
	internal void RefreshIcon() => this.PseudoClasses.Set(":icon", (this.Icon is not null) && (this.GetTabControl()?.HasTabIcons ?? false));

	/// <summary>
	/// Refreshes whether the tab shows as the selected tab of an active tab control.
	/// </summary>
	internal void RefreshActiveState() => this.PseudoClasses.Set(":active", this.IsSelected && (this.GetTabControl()?.IsActive ?? false));

	/// <summary>
	/// Returns whether the tab can make the corner of its tab control square, which the selected tab does.
	/// </summary>
	/// <returns><see langword="true"/> if it can; otherwise, <see langword="false"/>.</returns>
	internal bool CanSquareTabControlCorner() => this.IsSelected;

	/// <summary>
	/// Pins a normal tab, or unpins a pinned one.
	/// </summary>
	private void TogglePin() {
		if (this.CanPin)
			this.LayoutKind = (this.LayoutKind == TabLayoutKind.Pinned) ? TabLayoutKind.Normal : TabLayoutKind.Pinned;
	}

	#endregion

	#region Overrides

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		if (this.closeButton is not null)
			this.closeButton.Click -= this.OnCloseButtonClick;
		if (this.pinButton is not null)
			this.pinButton.Click -= this.OnPinButtonClick;
		this.closeButton = e.NameScope.Find<Button>("PART_CloseButton");
		this.pinButton = e.NameScope.Find<Button>("PART_PinButton");
		if (this.closeButton is not null)
			this.closeButton.Click += this.OnCloseButtonClick;
		if (this.pinButton is not null)
			this.pinButton.Click += this.OnPinButtonClick;
	}

	/// <summary>
	/// Called when the close button is clicked.
	/// </summary>
	private void OnCloseButtonClick(object? sender, RoutedEventArgs e) {
		e.Handled = true;
		this.Close();
	}

	/// <summary>
	/// Called when the pin button is clicked.
	/// </summary>
	private void OnPinButtonClick(object? sender, RoutedEventArgs e) {
		e.Handled = true;
		this.TogglePin();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="AdvancedTabItem"/> class.
	/// </summary>
	public AdvancedTabItem() {
		this.AddHandler(DoubleTappedEvent, this.OnDoubleTapped);
	}

	/// <summary>
	/// Called when the tab is double-tapped: a preview tab is promoted to a normal one.
	/// </summary>
	private void OnDoubleTapped(object? sender, TappedEventArgs e) {
		if (!e.Handled && this.CanPromote && (this.LayoutKind == TabLayoutKind.Preview)) {
			e.Handled = true;
			this.LayoutKind = TabLayoutKind.Normal;
		}
	}

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
		base.OnAttachedToVisualTree(e);

		// The tab control that prepared the tab is known only once the tab is in its panel
		this.RefreshCloseButton();
		this.RefreshIcon();
		this.RefreshActiveState();
	}

	/// <inheritdoc/>
	protected override void OnLoaded(RoutedEventArgs e) {
		base.OnLoaded(e);

		if (this.IsLoadAnimationEnabled) {
			this.IsLoadAnimationEnabled = false;
			_ = new FadeAnimator().AnimateSetters(this, new SetterCollection<Setter>(new Setter(OpacityProperty, 0d)), new SetterCollection<Setter>(new Setter(OpacityProperty, 1d)),
				AnimationSettings.Instance.StandardEnterDuration, AnimationSettings.Instance.StandardEnterEasing);
		}
	}

	/// <inheritdoc/>
	protected override void OnPointerPressed(PointerPressedEventArgs e) {
		var owner = this.GetTabControl();
		var properties = e.GetCurrentPoint(this).Properties;
		if ((owner is not null) && properties.IsMiddleButtonPressed && owner.CanTabsCloseOnMiddleClick) {
			// A middle click closes the tab
			e.Handled = true;
			this.Close();
			return;
		}

		base.OnPointerPressed(e);

		if ((owner is not null) && properties.IsLeftButtonPressed && owner.CanTabsDrag && (e.ClickCount == 1))
			AdvancedTabControl.BeginTabDrag(this, e);
	}

	/// <inheritdoc/>
	protected override void OnPointerReleased(PointerReleasedEventArgs e) {
		base.OnPointerReleased(e);

		// A right click opens the context menu of the tab
		if (!e.Handled && (e.InitialPressMouseButton == MouseButton.Right) && (this.GetTabControl() is { } owner)) {
			e.Handled = true;
			owner.ShowTabContextMenu(this, e.GetPosition(this));
		}
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
		base.OnPropertyChanged(change);

		if (change.Property == IsSelectedProperty) {
			this.RefreshActiveState();
			this.GetTabControl()?.RefreshHighlightBrush();
		}
		else if (change.Property == CanCloseProperty) {
			this.RefreshCloseButton();
		}
		else if (change.Property == IconProperty) {
			this.RefreshIcon();
		}
		else if (change.Property == LayoutKindProperty) {
			this.PseudoClasses.Set(":pinned", this.LayoutKind == TabLayoutKind.Pinned);
			this.PseudoClasses.Set(":preview", this.LayoutKind == TabLayoutKind.Preview);
			(this.GetVisualParent() as Layoutable)?.InvalidateMeasure();
		}
		else if ((change.Property == FlashModeProperty) || (change.Property == FlashColorProperty)) {
			this.PseudoClasses.Set(":flashing", (this.FlashMode != TabFlashMode.None) && this.FlashColor.HasValue);
		}
		else if ((change.Property == BorderBrushProperty) || (change.Property == TintColorProperty)) {
			if (this.IsSelected)
				this.GetTabControl()?.RefreshHighlightBrush();
		}
	}

	#endregion

}
