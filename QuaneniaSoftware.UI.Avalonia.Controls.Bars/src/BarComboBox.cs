using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Metadata;
using Avalonia.Threading;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Represents a special combo box control that can be used in <see cref="BarControlHost"/>, <see cref="BarStatusBar"/>, and gallery <see cref="BarMenu"/> instances.
	/// </summary>
	[TemplatePart(Name = "PART_TextBox", Type = typeof(EmbeddedTextBox))]
	[TemplatePart(Name = "PART_DropDownButton", Type = typeof(BarComboBoxDropDownButton))]
	[PseudoClasses(":editable")]
	public class BarComboBox : BarMenuGalleryHostBase, ISupportsStarSizing, IVariantSizeItem
	{
		/// <summary>
		/// Identifies the <see cref="HasLabel"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> HasLabelProperty = BarControlService.HasLabelProperty.AddOwner<BarComboBox>();

		/// <summary>
		/// Identifies the <see cref="InlineIcon"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<object?> InlineIconProperty = AvaloniaProperty.Register<BarComboBox, object?>(nameof(InlineIcon));

		/// <summary>
		/// Identifies the <see cref="InlineIconMemberBinding"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<IBinding?> InlineIconMemberBindingProperty = AvaloniaProperty.Register<BarComboBox, IBinding?>(nameof(InlineIconMemberBinding));

		/// <summary>
		/// Identifies the <see cref="IsEditable"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsEditableProperty = AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsEditable));

		/// <summary>
		/// Identifies the <see cref="IsPopupOpen"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsPopupOpenProperty = AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsPopupOpen));

		/// <summary>
		/// Identifies the <see cref="IsPreviewEnabledWhenPopupClosed"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsPreviewEnabledWhenPopupClosedProperty = AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsPreviewEnabledWhenPopupClosed));

		/// <summary>
		/// Identifies the <see cref="IsReadOnly"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsReadOnlyProperty = global::Avalonia.Controls.TextBox.IsReadOnlyProperty.AddOwner<BarComboBox>();

		/// <summary>
		/// Identifies the <see cref="IsStarSizingAllowed"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsStarSizingAllowedProperty = AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsStarSizingAllowed));

		/// <summary>
		/// Identifies the <see cref="IsTextCompletionEnabled"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsTextCompletionEnabledProperty = AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsTextCompletionEnabled), defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="IsTextSearchCaseSensitive"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsTextSearchCaseSensitiveProperty = AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsTextSearchCaseSensitive));

		/// <summary>
		/// Identifies the <see cref="IsUnmatchedTextAllowed"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsUnmatchedTextAllowedProperty = AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsUnmatchedTextAllowed), defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="KeyTipText"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<string?> KeyTipTextProperty = KeyTipService.KeyTipTextProperty.AddOwner<BarComboBox>();

		/// <summary>
		/// Identifies the <see cref="MaxPopupHeight"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<double> MaxPopupHeightProperty = AvaloniaProperty.Register<BarComboBox, double>(nameof(MaxPopupHeight), defaultValue: Double.PositiveInfinity);

		/// <summary>
		/// Identifies the <see cref="PlaceholderText"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<string?> PlaceholderTextProperty = AvaloniaProperty.Register<BarComboBox, string?>(nameof(PlaceholderText));

		/// <summary>
		/// Identifies the <see cref="PopupIndicatorTemplate"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> PopupIndicatorTemplateProperty = AvaloniaProperty.Register<BarComboBox, IDataTemplate?>(nameof(PopupIndicatorTemplate));

		/// <summary>
		/// Identifies the <see cref="RequestedWidth"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<double> RequestedWidthProperty = AvaloniaProperty.Register<BarComboBox, double>(nameof(RequestedWidth), defaultValue: 110.0, validate: DoubleExtensions.IsNonnegative);

		/// <summary>
		/// Identifies the <see cref="ScreenTipFooter"/> avalonia property.
		/// </summary>
		public new static readonly StyledProperty<object?> ScreenTipFooterProperty = ScreenTipService.ScreenTipFooterProperty.AddOwner<BarComboBox>();

		/// <summary>
		/// Identifies the <see cref="ScreenTipHeader"/> avalonia property.
		/// </summary>
		public new static readonly StyledProperty<object?> ScreenTipHeaderProperty = ScreenTipService.ScreenTipHeaderProperty.AddOwner<BarComboBox>();

		/// <summary>
		/// Identifies the <see cref="Text"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<string> TextProperty = AvaloniaProperty.Register<BarComboBox, string>(nameof(Text), defaultValue: String.Empty, defaultBindingMode: BindingMode.TwoWay);

		/// <summary>
		/// Identifies the <see cref="TextMemberBinding"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<IBinding?> TextMemberBindingProperty = AvaloniaProperty.Register<BarComboBox, IBinding?>(nameof(TextMemberBinding));

		/// <summary>
		/// Identifies the <see cref="ToolBarItemCollapseBehavior"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<ItemCollapseBehavior> ToolBarItemCollapseBehaviorProperty = BarControlService.ToolBarItemCollapseBehaviorProperty.AddOwner<BarComboBox>();

		/// <summary>
		/// Identifies the <see cref="ToolBarItemVariantBehavior"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<ItemVariantBehavior> ToolBarItemVariantBehaviorProperty = BarControlService.ToolBarItemVariantBehaviorProperty.AddOwner<BarComboBox>();

		/// <summary>
		/// Identifies the <see cref="UnmatchedTextCommand"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<ICommand?> UnmatchedTextCommandProperty = AvaloniaProperty.Register<BarComboBox, ICommand?>(nameof(UnmatchedTextCommand));

		/// <summary>
		/// Identifies the <see cref="VariantSize"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<VariantSize> VariantSizeProperty = BarControlService.VariantSizeProperty.AddOwner<BarComboBox>();

		/// <summary>
		/// Identifies the <see cref="PopupClosed"/> routed event.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> PopupClosedEvent = RoutedEvent.Register<BarComboBox, RoutedEventArgs>(nameof(PopupClosed), RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="PopupOpened"/> routed event.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> PopupOpenedEvent = RoutedEvent.Register<BarComboBox, RoutedEventArgs>(nameof(PopupOpened), RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="PopupOpening"/> routed event.
		/// </summary>
		public static readonly RoutedEvent<CancelRoutedEventArgs> PopupOpeningEvent = RoutedEvent.Register<BarComboBox, CancelRoutedEventArgs>(nameof(PopupOpening), RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="TextCommitted"/> routed event.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> TextCommittedEvent = RoutedEvent.Register<BarComboBox, RoutedEventArgs>(nameof(TextCommitted), RoutingStrategies.Bubble);

#pragma warning disable IDE1006 // Naming Styles
		private static readonly Logger? _logger = LoggerFactory.DefaultInstance.CreateLogger(typeof(BarComboBox));
#pragma warning restore IDE1006 // Naming Styles

		private bool _isCompletingText;
		private bool _isUpdatingText;
		private string? _oldText;
		private string _keyText = String.Empty;
		private DispatcherTimer? _keyTimer;
		private BindingExpressionHelper? _textMemberBindingHelper;
		private WeakEventListener<BarComboBox, PropertyChangedEventArgs>? _selectedItemPropertyChangedListener;

		/// <summary>
		/// Occurs when the popup's close animation has finished.
		/// </summary>
		public event EventHandler<RoutedEventArgs> PopupClosed
		{
			add => AddHandler(PopupClosedEvent, value);
			remove => RemoveHandler(PopupClosedEvent, value);
		}

		/// <summary>
		/// Occurs when the popup's open animation has finished.
		/// </summary>
		public event EventHandler<RoutedEventArgs> PopupOpened
		{
			add => AddHandler(PopupOpenedEvent, value);
			remove => RemoveHandler(PopupOpenedEvent, value);
		}

		/// <summary>
		/// Occurs when the popup is about to open.
		/// </summary>
		public event EventHandler<CancelRoutedEventArgs> PopupOpening
		{
			add => AddHandler(PopupOpeningEvent, value!);
			remove => RemoveHandler(PopupOpeningEvent, value);
		}

		/// <summary>
		/// Occurs when the text has been committed.
		/// </summary>
		public event EventHandler<RoutedEventArgs> TextCommitted
		{
			add => AddHandler(TextCommittedEvent, value);
			remove => RemoveHandler(TextCommittedEvent, value);
		}

		/// <summary>
		/// Initializes the <see cref="BarComboBox"/> type.
		/// </summary>
		static BarComboBox()
		{
			((StyledProperty<bool>)BarControlService.HasExternalHeaderProperty).OverrideDefaultValue<BarComboBox>(true);
			((StyledProperty<bool>)BarControlService.IsVerticalLayoutOrientationSupportedProperty).OverrideDefaultValue<BarComboBox>(false);
			MaxMenuColumnCountProperty.OverrideDefaultValue<BarComboBox>(1);
			((StyledProperty<PanelSpacingSuggestion>)BarControlService.PanelSpacingSuggestionProperty).OverrideDefaultValue<BarComboBox>(PanelSpacingSuggestion.Both);
			SelectingItemsControl.IsTextSearchEnabledProperty.OverrideDefaultValue<BarComboBox>(true);
			// Coerces IsVisible so a Collapsed variant size always hides the control, whatever
			// value is set or bound; the bitwise & evaluates both operands but only yields true
			// when the size isn't Collapsed and the requested value is true.
			IsVisibleProperty.OverrideMetadata<BarComboBox>(new StyledPropertyMetadata<bool>(true, BindingMode.Default, (AvaloniaObject instance, bool value) => (((BarComboBox)instance).VariantSize != VariantSize.Collapsed) & value));

			InlineIconMemberBindingProperty.Changed.AddClassHandler<BarComboBox>(delegate(BarComboBox x, AvaloniaPropertyChangedEventArgs e)
			{
				x.UpdateInlineIcon();
			});
			IsEditableProperty.Changed.AddClassHandler<BarComboBox>(delegate(BarComboBox x, AvaloniaPropertyChangedEventArgs e)
			{
				x.UpdatePseudoClasses();
			});
			IsPopupOpenProperty.Changed.AddClassHandler<BarComboBox>(delegate(BarComboBox x, AvaloniaPropertyChangedEventArgs e)
			{
				x.OnIsPopupOpenChanged();
			});
			TextMemberBindingProperty.Changed.AddClassHandler<BarComboBox>(delegate(BarComboBox x, AvaloniaPropertyChangedEventArgs e)
			{
				x.UpdateTextFromSelectedItem();
			});

			ScreenTipService.ConfigureScreenTipProperties<BarComboBox>();
			KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarComboBox>(delegate(BarComboBox x, KeyTipInvokedEventArgs e)
			{
				x.OnKeyTipInvoked(e);
			});
			KeyTipService.KeyTipOpeningEvent.AddClassHandler<BarComboBox>(delegate(BarComboBox x, KeyTipOpeningEventArgs e)
			{
				x.OnKeyTipOpening(e);
			});
		}

		/// <inheritdoc />
		public BarComboBox()
		{
			this.SelectionChanged += OnSelectionChanged;
			UpdatePseudoClasses();
		}

		/// <inheritdoc />
		int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize)
		{
			return 1;
		}

		/// <inheritdoc />
		bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize)
		{
			// Only sizes up to Small are supported, so in variant layouts the control is either
			// Small or Collapsed.
			return variantSize is <= VariantSize.Small;
		}

		/// <inheritdoc />
		Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize)
		{
			if (container == null)
				throw new ArgumentNullException(nameof(container));

			// Measures with unbounded width at the container's available extent, so the control
			// reports its natural width.
			this.Measure(container.CreateSize(Double.PositiveInfinity, container.GetSizeAscent(availableSize)));
			return this.DesiredSize;
		}

		/// <inheritdoc />
		int IVariantSizeItem.VariantStepIndex
		{
			get => 0;
			set
			{ }
		}

		/// <summary>
		/// Attaches/detaches the <see cref="SelectedItem"/> property changed listener.
		/// </summary>
		private void AttachSelectedItemPropertyChangedListener()
		{
			// Detach any existing listener
			if (_selectedItemPropertyChangedListener != null)
			{
				_selectedItemPropertyChangedListener.Detach();
				_selectedItemPropertyChangedListener = null;
			}

			// The listener is always detached first and only reattached while loaded, so an
			// unloaded control holds no subscription. This is also why OnUnloaded calls this
			// method.
			if (!this.IsLoaded)
				return;

			if (base.SelectedItem is INotifyPropertyChanged selectedItem)
			{
				// A weak listener keeps a long-lived item from keeping this control alive.
				_selectedItemPropertyChangedListener = new WeakEventListener<BarComboBox, PropertyChangedEventArgs>(this,
					(instance, source, eventArgs) => instance.OnSelectedItemPropertyChanged(source, eventArgs),
					listener => selectedItem.PropertyChanged -= listener.OnEvent);
				selectedItem.PropertyChanged += _selectedItemPropertyChangedListener.OnEvent;
			}
		}

		/// <summary>
		/// Returns a value indicating whether the text was committed.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the text was committed; otherwise, <c>false</c>.
		/// </returns>
		internal bool CommitText()
		{
			// Reentrancy guard: selecting an item or running a command can raise selection or
			// focus events that would call back into CommitText. The flag also stops
			// OnSelectionChanged from overwriting Text during the commit.
			if (_isCompletingText)
				return false;

			_isCompletingText = true;

			try
			{
				var text = this.Text;
				var exactMatch = false;
				var itemToCommit = this.IsTextSearchEnabled ? GetMatchingItem(text, 0, out exactMatch) : null;

				var isCommitted = false;
				// Only an exact match commits an item; a prefix match is handled as unmatched
				// text.
				if (exactMatch && (itemToCommit != null))
				{
					// Use the matching item's text
					UpdateOldTextAndTextBoxText(FetchText(itemToCommit));
					this.TextBox?.SelectAll();
					UpdateTextSourceBinding();
					isCommitted = SelectItemAndExecuteCommand(itemToCommit);
				}
				else
				{
					var command = this.UnmatchedTextCommand;
					// Unmatched text is accepted only when allowed and when the command, if there
					// is one, can execute with the text as its parameter. Otherwise the last
					// accepted text is restored.
					var isTextAccepted = this.IsUnmatchedTextAllowed
						&& ((command is null) || CommandHelper.CanExecute(command, text));

					if (isTextAccepted)
					{
						// Clearing the selection raises SelectionChanged, but the completion flag
						// keeps Text from being replaced with an empty string.
						base.SelectedItem = null;
						if (command is not null)
							CommandHelper.Invoke(command, text, CommandOperation.Execute);

						isCommitted = true;
						_oldText = text;
					}
					else
						RevertText();
				}

				if (isCommitted)
					OnTextCommitted();

				return isCommitted;
			}
			finally
			{
				_isCompletingText = false;
			}
		}

		/// <summary>
		/// Gets or sets the combo box's drop-down button.
		/// </summary>
		internal BarComboBoxDropDownButton? DropDownButton
		{
			get => _dropDownButton;
			private set
			{
				if (_dropDownButton != value)
				{
					if (_dropDownButton != null)
					{
						_dropDownButton.Opened -= OnDropDownButtonOpened;
						_dropDownButton.Closed -= OnDropDownButtonClosed;
						_dropDownButton.Opening -= OnDropDownButtonOpening;
						BarsHelper.ClearCommonParentElementPropertyBindings(_dropDownButton);
					}

					_dropDownButton = value;

					if (_dropDownButton != null)
					{
						BarsHelper.BindToCommonPropertiesFromParentElement(_dropDownButton, this);
						_dropDownButton.Closed += OnDropDownButtonClosed;
						_dropDownButton.Opened += OnDropDownButtonOpened;
						_dropDownButton.Opening += OnDropDownButtonOpening;
					}
				}
			}
		}
		private BarComboBoxDropDownButton? _dropDownButton;

		/// <summary>
		/// Pushes the current <see cref="Text"/> value to the source of its binding, if any.
		/// </summary>
		private void UpdateTextSourceBinding()
		{
			BindingOperations.GetBindingExpressionBase(this, TextProperty)?.UpdateSource();
		}

		/// <summary>
		/// Returns the specified item's text.
		/// </summary>
		/// <param name="item">The item from which to retrieve text.</param>
		/// <returns>The item's text, or an empty string if the item is <c>null</c>.</returns>
		private string FetchText(object? item)
		{
			if (item == null)
				return String.Empty;

			// Try using the TextSearch class
			if (item is Control controlItem)
			{
				var text = TextSearch.GetText(controlItem);
				if (!String.IsNullOrEmpty(text))
					return text;
			}

			// Try the text member binding
			if (this.TextMemberBinding is IBinding textMemberBinding)
			{
				// Use binding helper to extract text
				_textMemberBindingHelper ??= new BindingExpressionHelper();
				var value = _textMemberBindingHelper.GetBindingValue<object?>(textMemberBinding, item);
				if (value != null)
					return value.ToString() ?? String.Empty;
			}

			// Fall back to toString() method
			return item.ToString() ?? String.Empty;
		}

		/// <summary>
		/// Attempts to highlight a gallery item that matches the current text.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the matching item was found; otherwise, <c>false</c>.
		/// </returns>
		/// <param name="text">The text to highlight. If <c>null</c>, <see cref="Text"/> is used.</param>
		internal bool HighlightItemFromTextAndPerformCompletion(string? text = null)
		{
			text ??= this.Text;
			var isEditable = this.IsEditable;

			// Only respond when focus is within the control
			var hasFocus = isEditable
				? (this.TextBox?.IsFocused ?? false)
				: (this.IsFocused || (this.ActiveMenuGallery?.IsKeyboardFocusWithin ?? false));
			// _isUpdatingText stops the programmatic Text changes made here from triggering
			// another round of matching.
			if (_isUpdatingText || !hasFocus)
				return false;

			if (String.IsNullOrEmpty(text))
				return false;

			// Try to find a match
			var exactMatch = false;
			// Non-editable search begins at the current selection, so repeated keystrokes cycle
			// forward from it; editable search always begins at the first item. Max guards against
			// SelectedIndex being -1.
			var startIndex = Math.Max(0, isEditable ? 0 : base.SelectedIndex);
			var itemToSelect = this.IsTextSearchEnabled ? GetMatchingItem(text, startIndex, out exactMatch) : null;

			if (isEditable)
			{
				if (this.IsTextCompletionEnabled)
				{
					if (this.IsPopupOpen || this.IsPreviewEnabledWhenPopupClosed)
						HighlightItemInMenu(itemToSelect);

					// Show completion in editable text box
					var textBox = this.TextBox;
					// Nothing is appended for an exact match or when the typed text is longer. For
					// example, typing "ap" against "Apple" gives "ap" + "ple", with the caret at 2
					// and "ple" selected so further typing replaces it.
					if ((itemToSelect != null) && (textBox != null) && !exactMatch)
					{
						var appendText = FetchText(itemToSelect);
						if (!String.IsNullOrEmpty(appendText))
						{
							var completionLength = Math.Max(0, appendText.Length - text.Length);
							if (completionLength > 0)
							{
								// Show completion and highlight added completion text
								var newText = text + appendText.Substring(text.Length);
								UpdateTextBoxText(newText);
								textBox.CaretIndex = newText.Length - completionLength;
								textBox.SelectionStart = textBox.CaretIndex;
								textBox.SelectionEnd = newText.Length;
							}
						}
					}
				}
				else if (this.IsPopupOpen || this.IsPreviewEnabledWhenPopupClosed)
					HighlightItemInMenu(exactMatch ? itemToSelect : null);
			}
			else if ((itemToSelect != null) && (base.SelectedItem != itemToSelect))
			{
				SelectItemAndExecuteCommand(itemToSelect);

				var menuGallery = this.ActiveMenuGallery;
				if ((menuGallery != null) && menuGallery.IsKeyboardFocusWithin
					&& (menuGallery.ContainerFromItem(itemToSelect) is BarGalleryItem item))
					item.Focus();
			}

			return (itemToSelect != null);
		}

		/// <summary>
		/// Finds the gallery item that matches the specified text.
		/// </summary>
		/// <param name="text">The text to match.</param>
		/// <param name="startIndex">The index of the first item to search.</param>
		/// <param name="exactMatch">Whether an exact match was found.</param>
		/// <returns>
		/// The matching item; or <c>null</c> if there is no matching item.
		/// </returns>
		private object? GetMatchingItem(string? text, int startIndex, out bool exactMatch)
		{
			exactMatch = false;
			object? partialMatchItem = null;

			if (String.IsNullOrEmpty(text))
				return null;

			var stringComparison = this.IsTextSearchCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

			// Iterate through entire items collection, starting at the start index and wrapping around
			var items = base.Items;
			var itemCount = items.Count;
			var index = startIndex;
			// Circular scan: it starts at startIndex, wraps to 0 after the last item and stops
			// when it returns to startIndex, so every item is visited once. With 5 items and
			// startIndex 3 the order is 3, 4, 0, 1, 2. An exact match returns at once, otherwise
			// the first prefix match in scan order wins. If startIndex is not below the item
			// count, nothing is searched and null is returned.
			while (index < itemCount)
			{
				// Check for match
				var itemText = FetchText(items[index]);
				if (!String.IsNullOrEmpty(itemText))
				{
					// If exact match found
					if (itemText.Equals(text, stringComparison))
					{
						exactMatch = true;
						return items[index];
					}

					// Remember the first partial match
					if ((partialMatchItem == null) && itemText.StartsWith(text, stringComparison))
						partialMatchItem = items[index];
				}

				// Jump back to the first item after the last one
				if (++index >= itemCount)
					index = 0;

				// Stop on the starting item
				if (index == startIndex)
					break;
			}

			return partialMatchItem;
		}

		/// <summary>
		/// Attempts to highlight the specific item in the menu.
		/// </summary>
		/// <param name="item">The item to highlight.</param>
		private void HighlightItemInMenu(object? item)
		{
			// With the popup closed this highlights the item for preview instead of using the
			// gallery.
			if (!this.IsPopupOpen)
			{
				HighlightItem(item);
				return;
			}

			var menuGallery = this.ActiveMenuGallery;
			if (menuGallery == null)
				return;

			// Only scroll if already selected
			if ((item != null) && (menuGallery.SelectedItem == item))
			{
				menuGallery.ScrollToSelectedItem(false);
			}
			else
				menuGallery.HighlightItem(item);
		}

		/// <summary>
		/// Attempts to highlight the next item in the specified direction.
		/// </summary>
		/// <param name="direction">The direction in which to highlight.</param>
		/// <returns>
		/// The next highlighted item; or <c>null</c> if no item was highlighted.
		/// </returns>
		private object? HighlightNextItemInMenu(NavigationDirection direction)
		{
			return this.ActiveMenuGallery?.HighlightNextItem(direction, true);
		}

		/// <summary>
		/// Gets whether the text differs from the last accepted text.
		/// </summary>
		private bool IsTextChanged => _oldText != this.Text;

		private BarMenuGallery? ActiveMenuGallery => this.DropDownButton?.FirstGallery;

		/// <summary>
		/// Handles when the drop down button's flyout is closed.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void OnDropDownButtonClosed(object? sender, RoutedEventArgs e)
		{
			_ = sender;
			e.Handled = true;

			OnPopupClosedInternal();
		}

		/// <summary>
		/// Handles when the drop down button's flyout is opened.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void OnDropDownButtonOpened(object? sender, RoutedEventArgs e)
		{
			_ = sender;
			e.Handled = true;

			OnPopupOpenedInternal();
		}

		/// <summary>
		/// Handles when the drop down button's flyout is about to open.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void OnDropDownButtonOpening(object? sender, CancelRoutedEventArgs e)
		{
			_ = sender;
			e.Handled = true;

			e.Cancel = !OnPopupOpeningInternal();
		}

		/// <summary>
		/// Occurs when the <see cref="IsPopupOpen"/> property changes.
		/// </summary>
		private void OnIsPopupOpenChanged()
		{
			using (_logger?.BeginScope())
			{
				// Sync the drop-down button's open state
				var dropDownButton = _dropDownButton;
				if (dropDownButton != null)
				{
					var isOpen = this.IsPopupOpen;
					// Open or Close is called only on a real mismatch, so a change that came from
					// the button itself doesn't loop back into it.
					if (dropDownButton.IsOpen != isOpen)
					{
						if (isOpen)
							dropDownButton.Open();
						else
							dropDownButton.Close();
					}
				}

				HighlightItem(null);

				// The automation event is dispatched at Loaded priority, after the drop-down
				// button's state has settled.
				Dispatcher.UIThread.Invoke(RaiseExpandCollapseStateAutomationEvent, DispatcherPriority.Loaded);
			}
		}

		/// <summary>
		/// Handles when the timer has elapsed.
		/// </summary>
		private void OnKeyTimerTick(object? sender, EventArgs e)
		{
			_ = sender;
			_ = e;

			// Clear key strokes
			_keyText = String.Empty;

			// Stop timer
			_keyTimer?.Stop();
			// The timer is discarded and is created again on the next keystroke.
			_keyTimer = null;
		}

		/// <summary>
		/// Handles when the selection changes.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
		{
			_ = sender;
			// SelectionChanged bubbles, and selection events from nested galleries must be
			// ignored.
			if (e.Source != this)
				return;

			AttachSelectedItemPropertyChangedListener();
			UpdateInlineIcon();

			// During a commit, CommitText has already set the text.
			if (!_isCompletingText)
				UpdateTextFromSelectedItem();

			if (this.TextBox?.IsFocused ?? false)
				this.TextBox.SelectAll();
		}

		/// <summary>
		/// Handles when the text box receives focus.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void OnTextBoxGotFocus(object? sender, GotFocusEventArgs e)
		{
			_ = sender;
			_ = e;

			_oldText = this.Text;
		}

		/// <summary>
		/// Handles when the text box loses focus.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void OnTextBoxLostFocus(object? sender, RoutedEventArgs e)
		{
			_ = sender;
			_ = e;

			// Guarded against reentry because committing can move focus itself.
			if (this.IsTextChanged && !_isCompletingText)
				CommitText();

			var textBox = this.TextBox;
			var contextFlyout = textBox?.ContextFlyout;
			// While the context menu is open, the selection is kept so menu commands like Copy
			// still act on it, and it is cleared once the menu closes.
			if (contextFlyout?.IsOpen ?? false)
				contextFlyout.Closed += OnTextBoxContextFlyoutClosed;
			else
				textBox?.ClearSelection();
		}

		/// <summary>
		/// Handles when the text box's context flyout is closed.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void OnTextBoxContextFlyoutClosed(object? sender, EventArgs e)
		{
			_ = e;

			if (sender is FlyoutBase flyout)
				flyout.Closed -= OnTextBoxContextFlyoutClosed;

			this.TextBox?.ClearSelection();
		}

		/// <summary>
		/// Handles key presses in the text box.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void OnTextBoxKeyDown(object? sender, KeyEventArgs e)
		{
			_ = sender;
			if (e.Handled || (e.Source != this.TextBox))
				return;

			switch (e.Key)
			{
				case global::Avalonia.Input.Key.Enter:
				{
					CommitText();
					BarsFocusManager.RestoreFocusToMainFocusScope(this);
					this.IsPopupOpen = false;
					e.Handled = true;
					break;
				}
				case global::Avalonia.Input.Key.Escape:
				{
					// Escape with a modifier is left to other handlers.
					if (e.KeyModifiers == KeyModifiers.None)
					{
						if (this.IsTextChanged)
							RevertText();

						this.IsPopupOpen = false;
						HighlightItemInMenu(null);
						BarsFocusManager.RestoreFocusToMainFocusScope(this);
						e.Handled = true;
					}
					break;
				}
				case global::Avalonia.Input.Key.Left:
				case global::Avalonia.Input.Key.Right:
				{
					// Left and right only move through the gallery when it lays items out in more
					// than one column; otherwise they remain caret movement.
					if (this.IsPopupOpen && (this.MaxMenuColumnCount > 1))
					{
						var item = HighlightNextItemInMenu(e.Key == global::Avalonia.Input.Key.Left ? NavigationDirection.Left : NavigationDirection.Right);
						if (item != null)
						{
							UpdateTextBoxText(FetchText(item));
							this.TextBox?.SelectAll();
						}
						e.Handled = true;
					}
					break;
				}
				case global::Avalonia.Input.Key.Up:
				case global::Avalonia.Input.Key.Down:
				{
					if (!this.IsPopupOpen)
					{
						WasPopupOpenedWithKeyboard = true;
						this.IsPopupOpen = true;
					}
					else
					{
						var item = HighlightNextItemInMenu(e.Key == global::Avalonia.Input.Key.Up ? NavigationDirection.Up : NavigationDirection.Down);
						if (item != null)
						{
							UpdateTextBoxText(FetchText(item));
							this.TextBox?.SelectAll();
						}
					}
					e.Handled = true;
					break;
				}
			}
		}

		/// <summary>
		/// Handles when text input has been processed by the text box.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void OnTextBoxPostTextInput(object? sender, RoutedEventArgs e)
		{
			_ = sender;
			_ = e;

			HighlightItemFromTextAndPerformCompletion(null);
		}

		/// <summary>
		/// Raises the <see cref="PopupClosed"/> event.
		/// </summary>
		private void OnPopupClosedInternal()
		{
			var args = new RoutedEventArgs(PopupClosedEvent, this);
			OnPopupClosed(args);
		}

		/// <summary>
		/// Raises the <see cref="PopupOpened"/> event.
		/// </summary>
		private void OnPopupOpenedInternal()
		{
			var args = new RoutedEventArgs(PopupOpenedEvent, this);
			OnPopupOpened(args);
		}

		/// <summary>
		/// Invokes when the popup is about to open.
		/// </summary>
		private bool OnPopupOpeningInternal()
		{
			var e = new CancelRoutedEventArgs(PopupOpeningEvent, this);
			OnPopupOpening(e);
			return !e.Cancel;
		}

		/// <summary>
		/// Invokes when the text is committed.
		/// </summary>
		private void OnTextCommitted()
		{
			var args = new RoutedEventArgs(TextCommittedEvent, this);
			OnTextCommitted(args);
		}

		/// <summary>
		/// Invokes the <see cref="PopupClosed"/> event.
		/// </summary>
		/// <param name="e">A <see cref="RoutedEventArgs"/> object that provides event data.</param>
		protected virtual void OnPopupClosed(RoutedEventArgs e)
		{
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Invokes the <see cref="PopupOpened"/> event.
		/// </summary>
		/// <param name="e">A <see cref="RoutedEventArgs"/> object that provides event data.</param>
		protected virtual void OnPopupOpened(RoutedEventArgs e)
		{
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Invokes the <see cref="PopupOpening"/> event.
		/// </summary>
		/// <param name="e">A <see cref="CancelRoutedEventArgs"/> object that provides event data.</param>
		protected virtual void OnPopupOpening(CancelRoutedEventArgs e)
		{
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Invokes the <see cref="TextCommitted"/> event.
		/// </summary>
		/// <param name="e">A <see cref="RoutedEventArgs"/> object that provides event data.</param>
		protected virtual void OnTextCommitted(RoutedEventArgs e)
		{
			base.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the expand/collapse state automation event for the current popup state.
		/// </summary>
		private void RaiseExpandCollapseStateAutomationEvent()
		{
			var peer = ControlAutomationPeer.FromElement(this) as BarComboBoxAutomationPeer;
			if (peer == null)
				return;

			peer.RaiseExpandCollapseStatePropertyChangedAutomationEvent(this.IsPopupOpen);
		}

		/// <summary>
		/// Restores the last accepted text and selects it.
		/// </summary>
		private void RevertText()
		{
			UpdateTextBoxText(_oldText);
			this.TextBox?.SelectAll();
		}

		/// <summary>
		/// Starts the key timer.
		/// </summary>
		private void StartKeyTimer()
		{
			// Restarting the timer on each keystroke makes the one-second window count from the
			// latest key.
			if (_keyTimer != null)
			{
				// Stop the running timer
				_keyTimer.Stop();
			}
			else
			{
				// Create new instance
				_keyTimer = new DispatcherTimer(DispatcherPriority.Normal);
				_keyTimer.Tick += OnKeyTimerTick;
			}

			// Restart
			_keyTimer.Interval = TimeSpan.FromSeconds(1.0);
			_keyTimer.Start();
		}

		/// <summary>
		/// Updates the last accepted text and the <see cref="Text"/> property.
		/// </summary>
		private void UpdateOldTextAndTextBoxText(string value)
		{
			_oldText = value;
			UpdateTextBoxText(value);
		}

		/// <summary>
		/// Updates the <see cref="Text"/> property.
		/// </summary>
		private void UpdateTextBoxText(string? value)
		{
			_isUpdatingText = true;
			try
			{
				// A null value is passed through to the property as it is; the text can be null
				// when no accepted text has been recorded yet.
				this.Text = value!;
			}
			finally
			{
				_isUpdatingText = false;
			}
		}

		/// <summary>
		/// Gets or sets the combo box's text box.
		/// </summary>
		internal EmbeddedTextBox? TextBox
		{
			get => _textBox;
			private set
			{
				if (_textBox != value)
				{
					if (_textBox != null)
					{
						_textBox.RemoveHandler(InputElement.KeyDownEvent, OnTextBoxKeyDown);
						_textBox.LostFocus -= OnTextBoxLostFocus;
						_textBox.GotFocus -= OnTextBoxGotFocus;
						_textBox.PostTextInput -= OnTextBoxPostTextInput;
					}

					_textBox = value;

					if (_textBox != null)
					{
						_textBox.PostTextInput += OnTextBoxPostTextInput;
						_textBox.GotFocus += OnTextBoxGotFocus;
						_textBox.LostFocus += OnTextBoxLostFocus;
						// Handled in the tunnel phase so that Enter, Escape and the arrow keys are
						// seen before the text box consumes them.
						_textBox.AddHandler(InputElement.KeyDownEvent, OnTextBoxKeyDown, RoutingStrategies.Tunnel);
					}
				}
			}
		}
		private EmbeddedTextBox? _textBox;

		/// <summary>
		/// Update the inline icon.
		/// </summary>
		private void UpdateInlineIcon()
		{
			object? inlineIcon = null;

			// Retrieve icon value from selected item
			if (base.SelectedItem is object item
				&& InlineIconMemberBinding is IBinding inlineIconMemberBinding)
			{
				// The same helper that serves TextMemberBinding is reused here.
				_textMemberBindingHelper ??= new BindingExpressionHelper();
				inlineIcon = _textMemberBindingHelper.GetBindingValue<object?>(inlineIconMemberBinding, item);
			}

			this.InlineIcon = inlineIcon;
		}

		/// <summary>
		/// Update the <see cref="StyledElement.Classes"/> members that are specific to this control.
		/// </summary>
		private void UpdatePseudoClasses()
		{
			PseudoClassesExtensionsWorkaround.SetWorkaround(base.PseudoClasses, ":editable", this.IsEditable);
		}

		/// <summary>
		/// Update the <see cref="TextProperty"/> with the <see cref="SelectedItem"/> content.
		/// </summary>
		private void UpdateTextFromSelectedItem()
		{
			// Select item
			var item = base.SelectedItem;
			// A null selection clears the text and also resets the last accepted text.
			UpdateOldTextAndTextBoxText((item is null) ? String.Empty : FetchText(item) ?? String.Empty);
		}

		/// <summary>
		/// Gets whether the popup was opened with a gesture.
		/// </summary>
		internal bool WasPopupOpenedWithKeyboard
		{
			get => this.DropDownButton?.WasPopupOpenedWithKeyboard ?? false;
			private set
			{
				if (this.DropDownButton != null)
					this.DropDownButton.WasPopupOpenedWithKeyboard = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the control has a (non-empty) label.
		/// </summary>
		public bool HasLabel
		{
			get => GetValue(HasLabelProperty);
			private set => SetValue(HasLabelProperty, value);
		}

		/// <summary>
		/// Gets the inline icon to present in the control.
		/// </summary>
		public object? InlineIcon
		{
			get => GetValue(InlineIconProperty);
			private set => SetValue(InlineIconProperty, value);
		}

		/// <summary>
		/// Gets or sets a binding that is used to define the item's inline icon.
		/// </summary>
		[AssignBinding]
		[InheritDataTypeFromItems(nameof(ItemsSource))]
		public IBinding? InlineIconMemberBinding
		{
			get => GetValue(InlineIconMemberBindingProperty);
			set => SetValue(InlineIconMemberBindingProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether text can be entered in the combo box.
		/// </summary>
		public bool IsEditable
		{
			get => GetValue(IsEditableProperty);
			set => SetValue(IsEditableProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the popup is open.
		/// </summary>
		public bool IsPopupOpen
		{
			get => GetValue(IsPopupOpenProperty);
			set => SetValue(IsPopupOpenProperty, value);
		}

		/// <summary>
		/// Gets or sets whether preview highlighting is enabled when the popup is closed.
		/// </summary>
		public bool IsPreviewEnabledWhenPopupClosed
		{
			get => GetValue(IsPreviewEnabledWhenPopupClosedProperty);
			set => SetValue(IsPreviewEnabledWhenPopupClosedProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the contents of the text box is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get => GetValue(IsReadOnlyProperty);
			set => SetValue(IsReadOnlyProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether star sizing is allowed.
		/// </summary>
		/// <remarks>
		/// When <c>true</c> and the <see cref="Layoutable.Width"/> is set to <see cref="Double.NaN"/> indicating automatic sizing, the combo box will be sized within available space with star proportions.
		/// </remarks>
		public bool IsStarSizingAllowed
		{
			get => GetValue(IsStarSizingAllowedProperty);
			set => SetValue(IsStarSizingAllowedProperty, value);
		}

		/// <summary>
		/// Gets or sets whether to show and highlight a suggestion in the text box that suggests the next text to type.
		/// This applies only if <see cref="IsEditable"/> is <c>true</c>.
		/// </summary>
		public bool IsTextCompletionEnabled
		{
			get => GetValue(IsTextCompletionEnabledProperty);
			set => SetValue(IsTextCompletionEnabledProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the search for matching items is case sensitive.
		/// </summary>
		public bool IsTextSearchCaseSensitive
		{
			get => GetValue(IsTextSearchCaseSensitiveProperty);
			set => SetValue(IsTextSearchCaseSensitiveProperty, value);
		}

		/// <summary>
		/// Gets or sets whether text must match an existing item or can be unmatched.
		/// </summary>
		public bool IsUnmatchedTextAllowed
		{
			get => GetValue(IsUnmatchedTextAllowedProperty);
			set => SetValue(IsUnmatchedTextAllowedProperty, value);
		}

		/// <summary>
		/// Gets or sets an <see cref="KeyTipService"/> KeyTip shortcut key sequence.
		/// </summary>
		/// <remarks>
		/// This accesses the <see cref="KeyTipService.KeyTipTextProperty"/> attached property.
		/// </remarks>
		public string? KeyTipText
		{
			get => GetValue(KeyTipTextProperty);
			set => SetValue(KeyTipTextProperty, value);
		}

		/// <summary>
		/// Gets or sets the maximum height of the combo box's popup.
		/// </summary>
		public double MaxPopupHeight
		{
			get => GetValue(MaxPopupHeightProperty);
			set => SetValue(MaxPopupHeightProperty, value);
		}

		/// <summary>
		/// Gets the width to use when no explicit width is set, based on <see cref="RequestedWidth"/> and the current layout scale unit.
		/// </summary>
		private double DefaultWidth
		{
			get
			{
				var requestedWidth = this.RequestedWidth;
				var scaleUnit = LayoutSettings.Instance.ScaleUnit;
				// Scale unit 4 shrinks the width: a RequestedWidth of 110 becomes
				// 0.9285714285714286 * 110 - 8 = 94.14, and it is clamped at zero for small
				// requests. Scale unit 8 adds the unit, so 110 becomes 118. Any other unit uses
				// RequestedWidth unchanged.
				if (scaleUnit == 4.0)
					return Math.Max(0.0, 0.9285714285714286 * requestedWidth - scaleUnit * 2.0);
				else if (scaleUnit == 8.0)
					return requestedWidth + scaleUnit;

				return requestedWidth;
			}
		}

		/// <summary>
		/// Measures the size of the control and its child elements.
		/// </summary>
		/// <param name="constraint">The <see cref="Size"/> that represents the upper limit of size that the control can occupy.</param>
		/// <returns>
		/// The <see cref="Size"/> that represents the size that is required to arrange the control and its child elements.
		/// </returns>
		protected override Size MeasureOverride(Size constraint)
		{
			var width = Double.IsNaN(this.Width) ? this.DefaultWidth : this.Width;

			// With unlimited width the control takes exactly the default or explicit width;
			// otherwise it takes at least that width but may grow to the content's desired width.
			// Height is rounded up in both cases.
			if (Double.IsPositiveInfinity(constraint.Width))
			{
				constraint = constraint.WithWidth(width);

				var desiredSize = base.MeasureOverride(constraint);
				return new Size(width, DoubleExtensions.Round(desiredSize.Height, RoundMode.Ceiling));
			}
			else
			{
				var desiredSize = base.MeasureOverride(constraint);
				return new Size(Math.Max(width, desiredSize.Width), DoubleExtensions.Round(desiredSize.Height, RoundMode.Ceiling));
			}
		}

		/// <summary>
		/// Provides behavior when the <see cref="TemplatedControl.ApplyTemplate"/> method is called.
		/// </summary>
		/// <param name="e">Event data for the event.</param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
		{
			base.OnApplyTemplate(e);

			this.DropDownButton = e.NameScope.Get<BarComboBoxDropDownButton>("PART_DropDownButton");
			this.TextBox = e.NameScope.Get<EmbeddedTextBox>("PART_TextBox");

			// The template parts only exist now, so text and icon are synced for a selection made
			// before the template was applied.
			if (this.SelectedItem is not null)
			{
				UpdateInlineIcon();
				UpdateTextFromSelectedItem();
			}
		}

		/// <summary>
		/// Creates the specific <see cref="AutomationPeer"/> for the control.
		/// </summary>
		/// <returns>An instance of <see cref="AutomationPeer"/> related to the control.</returns>
		protected override AutomationPeer? OnCreateAutomationPeer()
		{
			return new BarComboBoxAutomationPeer(this);
		}

		/// <summary>
		/// This method is called when the <see cref="InputElement.GotFocus"/> event occurs.
		/// </summary>
		/// <param name="e">The <see cref="RoutedEventArgs"/> that contains the event data.</param>
		protected override void OnGotFocus(GotFocusEventArgs e)
		{
			var args = e;
			// Focus arriving on the inner text box is reported with this control as the source, so
			// base focus handling treats it as focus on the combo box.
			if (e.Source == this.TextBox)
			{
				args = new GotFocusEventArgs
				{
					KeyModifiers = e.KeyModifiers,
					NavigationMethod = e.NavigationMethod,
					Route = e.Route,
					Source = this
				};
			}
			base.OnGotFocus(args);

			// In editable mode, focus on the control itself is forwarded to the text box.
			if ((!e.Handled) && this.IsEditable && (e.Source == this))
				this.TextBox?.Focus();
		}

		/// <inheritdoc />
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if ((!e.Handled) && (!this.IsEditable))
			{
				switch (e.Key)
				{
					case global::Avalonia.Input.Key.Back:
						e.Handled = true;
						// Backspace removes the last character of the type-ahead buffer and
						// searches again with what is left; it is swallowed even when the buffer
						// is empty.
						if (!String.IsNullOrEmpty(_keyText))
						{
							_keyText = _keyText.Substring(0, _keyText.Length - 1);
							StartKeyTimer();
							HighlightItemFromTextAndPerformCompletion(_keyText);
						}
						break;
					case global::Avalonia.Input.Key.Enter:
					case global::Avalonia.Input.Key.Space:
						if (!this.IsPopupOpen)
						{
							WasPopupOpenedWithKeyboard = true;
							this.IsPopupOpen = true;
							e.Handled = true;
						}
						break;
					case global::Avalonia.Input.Key.Up:
					case global::Avalonia.Input.Key.Down:
						// Only Alt+Up or Alt+Down opens the popup here; plain arrow keys are left
						// to the base class.
						if (e.KeyModifiers.HasFlag(KeyModifiers.Alt))
						{
							if (!this.IsPopupOpen)
							{
								WasPopupOpenedWithKeyboard = true;
								this.IsPopupOpen = true;
							}
							e.Handled = true;
						}
						break;
				}
			}

			base.OnKeyDown(e);
		}

		/// <summary>
		/// Invokes the KeyTip behavior for this instance.
		/// </summary>
		/// <param name="e">A <see cref="KeyTipInvokedEventArgs"/> that contains the event data.</param>
		protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
		{
			if (e.Source != this)
				return;

			if ((this.IsEditable) && (this.TextBox is not null))
			{
				e.Handled = true;
				this.TextBox.SelectAll();
				this.TextBox.Focus();
			}
			else if ((this.DropDownButton is not null))
				this.DropDownButton.InvokeKeyTip(e);
		}

		/// <summary>
		/// Allows derived classes to prompts the control to generate KeyTips for its children.
		/// </summary>
		/// <param name="e">A <see cref="KeyTipOpeningEventArgs"/> that contains the event data.</param>
		protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e) { }

		/// <summary>
		/// Invoked when this element is added to a rooted element tree.
		/// </summary>
		protected override void OnLoaded(RoutedEventArgs e)
		{
			base.OnLoaded(e);

			AttachSelectedItemPropertyChangedListener();
		}

		/// <summary>
		/// This method is called when the <see cref="InputElement.LostFocus"/> event occurs.
		/// </summary>
		/// <param name="e">The <see cref="RoutedEventArgs"/> that contains the event data.</param>
		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);

			if (this.IsEditable)
				this.TextBox?.ScrollToLine(0);
		}

		/// <summary>
		/// Handles when a property of the selected item changes.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnSelectedItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (sender is null)
				return;
			// Events from an item that has since been deselected are ignored.
			if (sender != base.SelectedItem)
				return;
			if (String.IsNullOrEmpty(e.PropertyName))
				return;
			// Only a binding whose path equals the changed property name refreshes, so nested or
			// complex paths aren't detected.
			if ((this.TextMemberBinding is Binding textMemberBinding) && (textMemberBinding.Path == e.PropertyName))
				UpdateTextFromSelectedItem();
			else if (this.TextMemberBinding is CompiledBindingExtension textMemberCompiledBinding && (textMemberCompiledBinding.Path?.ToString() == e.PropertyName))
				UpdateTextFromSelectedItem();
			else if ((this.InlineIconMemberBinding is Binding iconMemberBinding) && (iconMemberBinding.Path == e.PropertyName))
				UpdateInlineIcon();
			else if (this.InlineIconMemberBinding is CompiledBindingExtension iconMemberCompiledBinding && (iconMemberCompiledBinding.Path?.ToString() == e.PropertyName))
				UpdateInlineIcon();
		}

		/// <summary>
		/// Invoked when an unhandled <see cref="InputElement.TextInputEvent"/> reaches an element in its route that
		/// is derived from this class. Implement this method to add class handling for this event.
		/// </summary>
		/// <param name="e">The <see cref="TextInputEventArgs"/> that contains the event data.</param>
		protected override void OnTextInput(TextInputEventArgs e)
		{
			if ((!e.Handled) && (!this.IsEditable))
			{
				e.Handled = true;
				var previousKeyText = _keyText;
				_keyText += e.Text;
				StartKeyTimer();
				// A keystroke that matches nothing is dropped from the buffer, so the next key is
				// tried against the earlier prefix. The buffer resets after one second without
				// input.
				if (!HighlightItemFromTextAndPerformCompletion(_keyText))
					_keyText = previousKeyText;
			}

			base.OnTextInput(e);
		}

		/// <summary>
		/// Invoked when this element is removed from a rooted element tree.
		/// </summary>
		protected override void OnUnloaded(RoutedEventArgs e)
		{
			base.OnUnloaded(e);

			AttachSelectedItemPropertyChangedListener();
		}

		/// <summary>
		/// Gets or sets a placeholder text value that is displayed in the text box part if it is empty and not focused.
		/// </summary>
		public string? PlaceholderText
		{
			get => GetValue(PlaceholderTextProperty);
			set => SetValue(PlaceholderTextProperty, value);
		}

		/// <summary>
		/// Gets or sets a template for the indicator that shows a popup is attached to the combo box.
		/// </summary>
		public IDataTemplate? PopupIndicatorTemplate
		{
			get => GetValue(PopupIndicatorTemplateProperty);
			set => SetValue(PopupIndicatorTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets the requested width of the combo box.
		/// </summary>
		public double RequestedWidth
		{
			get => GetValue(RequestedWidthProperty);
			set => SetValue(RequestedWidthProperty, value);
		}

		/// <summary>
		/// Gets or sets an <see cref="IObjectTip"/> that indicates the screen tip's footer.
		/// </summary>
		/// <remarks>
		/// This accesses the <see cref="ScreenTipService.ScreenTipFooterProperty"/> attached property.
		/// </remarks>
		public new object? ScreenTipFooter
		{
			get => GetValue(ScreenTipFooterProperty);
			set => SetValue(ScreenTipFooterProperty, value);
		}

		/// <summary>
		/// Gets or sets an <see cref="IObjectTip"/> that indicates the screen tip's header.
		/// </summary>
		/// <remarks>
		/// This accesses the <see cref="ScreenTipService.ScreenTipHeaderProperty"/> attached property.
		/// </remarks>
		public new object? ScreenTipHeader
		{
			get => GetValue(ScreenTipHeaderProperty);
			set => SetValue(ScreenTipHeaderProperty, value);
		}

		/// <summary>
		/// Gets or sets the control's text.
		/// </summary>
		public string Text
		{
			get => GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		/// <summary>
		/// Gets or sets a binding that is used to define the item's text.
		/// </summary>
		[AssignBinding]
		[InheritDataTypeFromItems(nameof(ItemsSource))]
		public IBinding? TextMemberBinding
		{
			get => GetValue(TextMemberBindingProperty);
			set => SetValue(TextMemberBindingProperty, value);
		}

		/// <summary>
		/// Gets or sets the control's behavior when it is collapsed in a <see cref="BarToolBar"/> container.
		/// </summary>
		public ItemCollapseBehavior ToolBarItemCollapseBehavior
		{
			get => GetValue(ToolBarItemCollapseBehaviorProperty);
			set => SetValue(ToolBarItemCollapseBehaviorProperty, value);
		}

		/// <summary>
		/// Gets or sets the control's behavior when its variant changes size.
		/// </summary>
		public ItemVariantBehavior ToolBarItemVariantBehavior
		{
			get => GetValue(ToolBarItemVariantBehaviorProperty);
			set => SetValue(ToolBarItemVariantBehaviorProperty, value);
		}

		/// <summary>
		/// Gets or sets the command that will be executed when unmatched text is committed due to <see cref="IsUnmatchedTextAllowed"/> being <c>true</c>.
		/// </summary>
		public ICommand? UnmatchedTextCommand
		{
			get => GetValue(UnmatchedTextCommandProperty);
			set => SetValue(UnmatchedTextCommandProperty, value);
		}

		/// <summary>
		/// Gets or sets the control variant size.
		/// </summary>
		/// <remarks>
		/// This accesses the <see cref="BarControlService.VariantSizeProperty"/> attached property.
		/// </remarks>
		public VariantSize VariantSize
		{
			get => GetValue(VariantSizeProperty);
			set => SetValue(VariantSizeProperty, value);
		}
	}
}
