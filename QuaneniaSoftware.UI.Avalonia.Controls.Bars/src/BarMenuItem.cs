using System;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a menu item of a bar menu, which shows a <see cref="Label"/> and a <see cref="SmallIcon"/> and can host a submenu.
/// </summary>
public class BarMenuItem : MenuItem {
	/// <summary>
	/// Identifies the <see cref="CanEffectivelyExecute"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> CanEffectivelyExecuteProperty =
		AvaloniaProperty.Register<BarMenuItem, bool>(nameof(CanEffectivelyExecute), defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="CanEffectivelyOpenPopup"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> CanEffectivelyOpenPopupProperty =
		AvaloniaProperty.Register<BarMenuItem, bool>(nameof(CanEffectivelyOpenPopup));

	/// <summary>
	/// Identifies the <see cref="IsInputGestureTextVisible"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsInputGestureTextVisibleProperty = BarControlService.IsInputGestureTextVisibleProperty
		.AddOwner<BarMenuItem>();

	/// <summary>
	/// Identifies the <see cref="Key"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyProperty = BarControlService.KeyProperty
		.AddOwner<BarMenuItem>();

	/// <summary>
	/// Identifies the <see cref="Label"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty
		.AddOwner<BarMenuItem>();

	/// <summary>
	/// Identifies the <see cref="PopupOpeningCommand"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<ICommand?> PopupOpeningCommandProperty =
		AvaloniaProperty.Register<BarMenuItem, ICommand?>(nameof(PopupOpeningCommand));

	/// <summary>
	/// Identifies the <see cref="SmallIcon"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<object?> SmallIconProperty = BarControlService.SmallIconProperty
		.AddOwner<BarMenuItem>();

	/// <summary>
	/// Initializes static members of the <see cref="BarMenuItem"/> class.
	/// </summary>
	static BarMenuItem() {
		BarControlService.IsLabelVisibleProperty.OverrideDefaultValue<BarMenuItem>(true);
		BarControlService.IsInputGestureTextVisibleProperty.OverrideDefaultValue<BarMenuItem>(true);

		// Either effective flag feeds IsEnabledCore
		CanEffectivelyExecuteProperty.Changed.AddClassHandler<BarMenuItem>((x, _) => x.UpdateIsEffectivelyEnabled());
		CanEffectivelyOpenPopupProperty.Changed.AddClassHandler<BarMenuItem>((x, _) => x.UpdateIsEffectivelyEnabled());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuItem"/> class.
	/// </summary>
	public BarMenuItem() {
		this.UpdateEnabledProperties();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuItem"/> class with the specified label.
	/// </summary>
	/// <param name="label">The label.</param>
	public BarMenuItem(string label) : this() {
		this.Label = label;
	}

	/// <summary>
	/// Gets a value indicating whether the command can execute.
	/// </summary>
	public bool CanEffectivelyExecute {
		get => GetValue(CanEffectivelyExecuteProperty);
		protected set => SetValue(CanEffectivelyExecuteProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether the submenu can open.
	/// </summary>
	public bool CanEffectivelyOpenPopup {
		get => GetValue(CanEffectivelyOpenPopupProperty);
		protected set => SetValue(CanEffectivelyOpenPopupProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether a click toggles <see cref="MenuItem.IsChecked"/> here rather than in the menu,
	/// which toggles only items without a submenu.
	/// </summary>
	protected virtual bool CanExplicitlyToggleOnClick => false;

	/// <summary>
	/// Gets a value indicating whether the item can be checked.
	/// </summary>
	public bool IsCheckable => ToggleType != MenuItemToggleType.None;

	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="MenuItem.InputGesture"/> text is visible.
	/// </summary>
	public bool IsInputGestureTextVisible {
		get => GetValue(IsInputGestureTextVisibleProperty);
		set => SetValue(IsInputGestureTextVisibleProperty, value);
	}

	/// <summary>
	/// Gets a value indicating whether the item is enabled, taking into account whether it can execute or open its submenu.
	/// </summary>
	protected override bool IsEnabledCore => IsEnabled && (CanEffectivelyExecute || CanEffectivelyOpenPopup);

	/// <summary>
	/// Gets or sets the unique key value that identifies the item.
	/// </summary>
	public string? Key {
		get => GetValue(KeyProperty);
		set => SetValue(KeyProperty, value);
	}

	/// <summary>
	/// Gets or sets the text label of the item.
	/// </summary>
	public string? Label {
		get => GetValue(LabelProperty);
		set => SetValue(LabelProperty, value);
	}

	/// <summary>
	/// Gets or sets the command that is executed when the submenu opens.
	/// </summary>
	public ICommand? PopupOpeningCommand {
		get => GetValue(PopupOpeningCommandProperty);
		set => SetValue(PopupOpeningCommandProperty, value);
	}

	/// <summary>
	/// Gets or sets the icon of the item.
	/// </summary>
	public object? SmallIcon {
		get => GetValue(SmallIconProperty);
		set => SetValue(SmallIconProperty, value);
	}

	private void OnCommandCanExecuteChanged(object? sender, EventArgs e) => this.UpdateEnabledProperties();

	/// <inheritdoc />
	protected override void ClearContainerForItemOverride(Control container) {
		BarsHelper.ClearCommonParentElementPropertyBindings(container);
		base.ClearContainerForItemOverride(container);
	}

	/// <inheritdoc />
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
		var selector = BarControlService.GetItemContainerTemplateSelector(this);
		var container = BarMenuControlWrapper.WrapContainer((selector is not null) ? BarsHelper.CreateItemsControlContainer(selector, this, item) : null);
		return container ?? BarMenuControlWrapper.WrapItem(item) ?? new BarMenuItem();
	}

	/// <inheritdoc />
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
		// Menu controls among the items are their own containers and are never pooled
		if (!base.NeedsContainerOverride(item, index, out recycleKey) || (item is AvaloniaObject obj && BarControlService.GetIsMenuControl(obj))) {
			recycleKey = null;
			return false;
		}
		recycleKey = DefaultRecycleKey;
		return true;
	}

	/// <inheritdoc />
	protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e) {
		base.OnAttachedToLogicalTree(e);
		if (Command is not null)
			Command.CanExecuteChanged += this.OnCommandCanExecuteChanged;
		if (PopupOpeningCommand is not null)
			PopupOpeningCommand.CanExecuteChanged += this.OnCommandCanExecuteChanged;
		this.UpdateEnabledProperties();
	}

	/// <inheritdoc />
	protected override void OnClick(RoutedEventArgs e) {
		// The menu toggles only items without a submenu, so the others are toggled here
		if (CanExplicitlyToggleOnClick) {
			if (ToggleType == MenuItemToggleType.CheckBox)
				SetCurrentValue(IsCheckedProperty, !IsChecked);
			else if (ToggleType == MenuItemToggleType.Radio)
				SetCurrentValue(IsCheckedProperty, true);
		}
		base.OnClick(e);
	}

	/// <inheritdoc />
	protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e) {
		if (Command is not null)
			Command.CanExecuteChanged -= this.OnCommandCanExecuteChanged;
		if (PopupOpeningCommand is not null)
			PopupOpeningCommand.CanExecuteChanged -= this.OnCommandCanExecuteChanged;
		base.OnDetachedFromLogicalTree(e);
	}

	/// <inheritdoc />
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
		base.OnPropertyChanged(change);

		if ((change.Property == CommandProperty) || (change.Property == PopupOpeningCommandProperty)) {
			// Handlers follow the command only while attached; attaching subscribes the current one
			if (((ILogical)this).IsAttachedToLogicalTree) {
				if (change.OldValue is ICommand oldCommand)
					oldCommand.CanExecuteChanged -= this.OnCommandCanExecuteChanged;
				if (change.NewValue is ICommand newCommand)
					newCommand.CanExecuteChanged += this.OnCommandCanExecuteChanged;
			}
			this.UpdateEnabledProperties();
		}
		else if ((change.Property == CommandParameterProperty) || (change.Property == ItemCountProperty))
			this.UpdateEnabledProperties();
		else if ((change.Property == IsSubMenuOpenProperty) && change.GetNewValue<bool>()) {
			// The opening command runs first, then the root bar control may cancel the submenu
			CommandHelper.Invoke(this.PopupOpeningCommand, this.CommandParameter, CommandOperation.Execute);
			var rootBarControl = BarControlService.GetRootBarControl(this);
			if ((rootBarControl is not null) && !rootBarControl.NotifyMenuOpening(this))
				SetCurrentValue(IsSubMenuOpenProperty, false);
		}
	}

	/// <inheritdoc />
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		BarsHelper.ValidateContainerForMenuContext(container);
		BarsHelper.BindToCommonPropertiesFromParentElement(container, this);
		base.PrepareContainerForItemOverride(container, item, index);
	}

	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	public override string ToString() => this.GetType().FullName + "[Label='" + Label + "']";

	/// <summary>
	/// Updates <see cref="CanEffectivelyExecute"/> and <see cref="CanEffectivelyOpenPopup"/> from the commands and the submenu.
	/// </summary>
	protected virtual void UpdateEnabledProperties() {
		this.CanEffectivelyExecute = CommandHelper.CanExecute(this.Command, this.CommandParameter);
		this.CanEffectivelyOpenPopup = (this.ItemCount > 0) && CommandHelper.CanExecute(this.PopupOpeningCommand, this.CommandParameter);
	}
}
