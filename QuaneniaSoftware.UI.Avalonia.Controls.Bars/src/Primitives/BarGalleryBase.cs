using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using System;
using System.Linq;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents the base class for items controls containing <see cref="BarGalleryItem"/> items.
	/// </summary>
	/// <remarks>
	///
	/// <para>
	/// This class is extended by, but not limited to, the following types: <see cref="BarGallery"/> and <see cref="RibbonGallery"/>.
	/// </para>
	///
	/// </remarks>
	public abstract class BarGalleryBase : SelectingItemsControl, ICommandSource, ISupportsCoerceLabel
	{

		private static readonly Logger Log = LoggerFactory.DefaultInstance.CreateLogger(typeof(BarGalleryBase));

		/// <summary>
		/// Identifies the <see cref="HighlightedItemChanged"/> routed event.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> HighlightedItemChangedEvent = RoutedEvent.Register<BarGalleryBase, RoutedEventArgs>(
			"HighlightedItemChanged", RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="BetweenPreviewDelay"/> styled property.
		/// </summary>
		public static readonly StyledProperty<int> BetweenPreviewDelayProperty = AvaloniaProperty.Register<BarGalleryBase, int>(
			nameof(BetweenPreviewDelay), 0);

		/// <summary>
		/// Identifies the <see cref="CanCloneToRibbonQuickAccessToolBar"/> styled property.
		/// </summary>
		public static readonly StyledProperty<bool> CanCloneToRibbonQuickAccessToolBarProperty =
			BarControlService.CanCloneToRibbonQuickAccessToolBarProperty.AddOwner<BarGalleryBase>(new StyledPropertyMetadata<bool>(true));

		/// <summary>
		/// Identifies the <see cref="Command"/> styled property.
		/// </summary>
		public static readonly StyledProperty<ICommand> CommandProperty =
			AvaloniaProperty.Register<BarGalleryBase, ICommand>(nameof(Command), default, false, BindingMode.OneWay, null, null, true);

		/// <summary>
		/// Identifies the <see cref="CommandParameter"/> styled property.
		/// </summary>
		public static readonly StyledProperty<object?> CommandParameterProperty = AvaloniaProperty.Register<BarGalleryBase, object?>(nameof(CommandParameter));

		/// <summary>
		/// Identifies the <see cref="HighlightedItem"/> styled property.
		/// </summary>
		public static readonly StyledProperty<object?> HighlightedItemProperty = AvaloniaProperty.Register<BarGalleryBase, object?>(nameof(HighlightedItem));

		/// <summary>
		/// Identifies the <see cref="InitialPreviewDelay"/> styled property.
		/// </summary>
		public static readonly StyledProperty<int> InitialPreviewDelayProperty = AvaloniaProperty.Register<BarGalleryBase, int>(
			nameof(InitialPreviewDelay), 300);

		/// <summary>
		/// Identifies the <see cref="IsSelectionSupported"/> styled property.
		/// </summary>
		public static readonly StyledProperty<bool> IsSelectionSupportedProperty = AvaloniaProperty.Register<BarGalleryBase, bool>(
			nameof(IsSelectionSupported), true);

		/// <summary>
		/// Identifies the ItemContainerTemplateSelector styled property.
		/// </summary>
		public static readonly StyledProperty<QuaneniaSoftware.UI.Avalonia.Controls.Templates.IItemContainerTemplateSelector?> ItemContainerTemplateSelectorProperty =
			BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<BarGalleryBase>();

		/// <summary>
		/// Identifies the <see cref="ItemSpacing"/> styled property.
		/// </summary>
		public static readonly StyledProperty<double> ItemSpacingProperty = AvaloniaProperty.Register<BarGalleryBase, double>(
			nameof(ItemSpacing), 0d);

		/// <summary>
		/// Identifies the <see cref="Key"/> styled property.
		/// </summary>
		public static readonly StyledProperty<string?> KeyProperty = BarControlService.KeyProperty.AddOwner<BarGalleryBase>();

		/// <summary>
		/// Identifies the <see cref="Label"/> styled property.
		/// </summary>
		public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty.AddOwner<BarGalleryBase>();

		/// <summary>
		/// Identifies the <see cref="LargeIcon"/> styled property.
		/// </summary>
		public static readonly StyledProperty<object?> LargeIconProperty = BarControlService.LargeIconProperty.AddOwner<BarGalleryBase>();

		/// <summary>
		/// Identifies the <see cref="MediumIcon"/> styled property.
		/// </summary>
		public static readonly StyledProperty<object?> MediumIconProperty = BarControlService.MediumIconProperty.AddOwner<BarGalleryBase>();

		/// <summary>
		/// Identifies the <see cref="MinItemHeight"/> styled property.
		/// </summary>
		public static readonly StyledProperty<double> MinItemHeightProperty = AvaloniaProperty.Register<BarGalleryBase, double>(
			nameof(MinItemHeight), 16d);

		/// <summary>
		/// Identifies the <see cref="MinItemWidth"/> styled property.
		/// </summary>
		public static readonly StyledProperty<double> MinItemWidthProperty = AvaloniaProperty.Register<BarGalleryBase, double>(
			nameof(MinItemWidth), 16d);

		/// <summary>
		/// Identifies the <see cref="PreviewedItem"/> styled property.
		/// </summary>
		/// <remarks>
		/// Use <see cref="AvaloniaObject.SetValue"/> or <see cref="AvaloniaObject.SetCurrentValue"/> to set the value of this property.
		/// </remarks>
		public static readonly StyledProperty<object?> PreviewedItemProperty = AvaloniaProperty.Register<BarGalleryBase, object?>(nameof(PreviewedItem));

		/// <summary>
		/// Identifies the <see cref="SmallIcon"/> styled property.
		/// </summary>
		public static readonly StyledProperty<object?> SmallIconProperty = BarControlService.SmallIconProperty.AddOwner<BarGalleryBase>();

		/// <summary>
		/// Identifies the <see cref="Title"/> styled property.
		/// </summary>
		public static readonly StyledProperty<string?> TitleProperty = BarControlService.TitleProperty.AddOwner<BarGalleryBase>();

		/// <summary>
		/// Identifies the UseAccentedItemBorder styled property.
		/// </summary>
		public static readonly StyledProperty<bool> UseAccentedItemBorderProperty =
			AvaloniaProperty.Register<BarGalleryItem, bool>(nameof(UseAccentedItemBorder), false);

		private bool m_isEnabledInternal = true;
		private bool m_isItemSelecting;
		private PreviewStates m_previewState;
		private object? m_queuedPreviewItem;
		private DispatcherTimer? m_timer;

		/// <summary>
		/// Occurs when the value of the <see cref="HighlightedItem"/> property changes.
		/// </summary>
		public event EventHandler<RoutedEventArgs>? HighlightedItemChanged
		{
			add => AddHandler(HighlightedItemChangedEvent, value);
			remove => RemoveHandler(HighlightedItemChangedEvent, value);
		}

		/// <summary>
		/// Initializes type-level information.
		/// </summary>
		static BarGalleryBase()
		{
			// IsEnabled is coerced so that command availability and the user-set value combine
			// without overwriting each other.
			InputElement.IsEnabledProperty.OverrideMetadata<BarGalleryBase>(new StyledPropertyMetadata<bool>(true, coerce: CoerceIsEnabled));

			ItemSpacingProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => { x.OnItemSpacingPropertyValueChanged(e); });
			MinItemHeightProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => { x.OnMinItemHeightPropertyValueChanged(e); });
			MinItemWidthProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => { x.OnMinItemWidthPropertyValueChanged(e); });
			PreviewedItemProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnPreviewedItemChanged(e));
			UseAccentedItemBorderProperty.Changed.AddClassHandler<BarGalleryBase>((x, _) => x.UpdateAccentedItemBorder());

			CommandProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnCommandChanged(e));
			HighlightedItemProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnHighlightedItemChanged(e));
			InputElement.IsKeyboardFocusWithinProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnIsKeyboardFocusWithinChanged(e));
			IsSelectionSupportedProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnIsSelectionSupportedChanged(e));
			ItemContainerTemplateSelectorProperty.Changed.AddClassHandler<BarGalleryBase>((x, _) => x.RefreshContainers());
		}

		/// <summary>
		/// A false internal flag, which tracks the command's CanExecute, forces IsEnabled to false
		/// whatever value was set. When the flag is true, the incoming value passes through
		/// unchanged.
		/// </summary>
		private static bool CoerceIsEnabled(AvaloniaObject obj, bool coercedValue)
		{
			if (!((BarGalleryBase)obj).m_isEnabledInternal)
				return false;

			return coercedValue;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BarGalleryBase"/> class.
		/// </summary>
		protected BarGalleryBase()
		{
			// Validate license
			AssemblyInfo.Instance.ValidateLicense(this);

			// The handler is subscribed in the constructor, so selection rules apply from the
			// first selection change.
			SelectionChanged += OnSelectionChanged;
			CoerceValue(KeyProperty);
		}

		#region ICommandSource Implementation

		/// <summary>
		/// Called when <see cref="ICommandSource.Command"/> changes.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">
		/// A <see cref="EventArgs"/> that contains the event data.
		/// </param>
		void ICommandSource.CanExecuteChanged(object? sender, EventArgs e) => OnCommandCanExecuteChanged(sender, e);

		/// <summary>
		/// Gets the command parameter associated with the <see cref="ICommandSource.Command"/> property.
		/// </summary>
		object? ICommandSource.CommandParameter => SelectedItem;

		#endregion ICommandSource Implementation

		/// <summary>
		/// Gets or sets a value indicating whether the control is enabled based on the state of the associated command.
		/// </summary>
		private bool IsEnabledInternal
		{
			get => m_isEnabledInternal;
			set
			{
				// CoerceValue runs only on a real change. It re-evaluates IsEnabled through
				// CoerceIsEnabled.
				if (m_isEnabledInternal == value)
					return;

				m_isEnabledInternal = value;
				CoerceValue(InputElement.IsEnabledProperty);
			}
		}

		/// <summary>
		/// Gets or sets the delay (in milliseconds) between the time that the pointer leaves the last item in the collection and the time that the preview ends.
		/// </summary>
		/// <returns>
		/// The delay (in milliseconds) between the time that the pointer leaves the last item in the collection and the time that the preview ends.  The default is 0.
		/// </returns>
		public int BetweenPreviewDelay
		{
			get => GetValue(BetweenPreviewDelayProperty);
			set => SetValue(BetweenPreviewDelayProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the instance can be cloned to a <see cref="Ribbon"/> control's <see cref="IRibbonQuickAccessToolBarHost.QuickAccessToolBar"/>.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the instance can be cloned to a <see cref="Ribbon"/> control's <see cref="IRibbonQuickAccessToolBarHost.QuickAccessToolBar"/>;
		/// otherwise, <c>false</c>. The default is <c>true</c>.
		/// </returns>
		/// <remarks>Note that this property is only relevant if the <see cref="BarGalleryBase"/> resides in a <see cref="RibbonGroup.Items"/> collection.</remarks>
		public bool CanCloneToRibbonQuickAccessToolBar
		{
			get => GetValue(CanCloneToRibbonQuickAccessToolBarProperty);
			set => SetValue(CanCloneToRibbonQuickAccessToolBarProperty, value);
		}

		/// <summary>
		/// Gets a value indicating whether previewing should only stop when the mouse leaves the container.  By default, this is <c>true</c>, but can be overridden to <c>false</c>.
		/// </summary>
		/// <value>
		/// <c>true</c> if previewing should only stop when the mouse leaves the container; otherwise <c>false</c>.
		/// </value>
		protected virtual bool CanStopPreviewingOnMouseLeave => true;

		/// <summary>
		/// Undoes the effects of the <see cref="PrepareContainerForItemOverride"/> method, and removes any other bindings and/or property values that the <see cref="BarGalleryBase"/> has installed.
		/// </summary>
		/// <param name="container">The container element for which to clear property values.</param>
		protected override void ClearContainerForItemOverride(Control container)
		{
			BarsHelper.ClearCommonParentElementPropertyBindings(container);

			// A container that is cleared for reuse must not stay the highlight source, so its
			// highlight is released before it is reused for another item.
			if (container is BarGalleryItem galleryItem)
				UpdateHighlightedItem(galleryItem, false);

			base.ClearContainerForItemOverride(container);
		}

		/// <summary>
		/// Gets or sets a command that is invoked when a menu item is clicked.
		/// </summary>
		/// <returns>
		/// A command that is invoked when a menu item is clicked.  The default is <c>null</c>.
		/// </returns>
		public ICommand? Command
		{
			get => GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		/// <summary>
		/// Gets or sets a user-defined value associated with the <see cref="MenuItem"/>, typically used with <see cref="Command"/>.
		/// </summary>
		/// <returns>
		/// A user-defined value that is associated with <see cref="CommandProperty"/>.  The default is <c>null</c>.
		/// </returns>
		public object? CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		/// <summary>
		/// Creates or identifies the element that is used to display the given item.
		/// </summary>
		/// <param name="item">The item to check.</param>
		/// <param name="index">The index of the item.</param>
		/// <param name="recycleKey">The recycle key to use.</param>
		/// <returns>The element that is used to display the given item.</returns>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
		{
			// With no selector, or a selector that returns null, a plain BarGalleryItem is used.
			var selector = BarControlService.GetItemContainerTemplateSelector(this);
			var container = selector is null ? null : BarsHelper.CreateItemsControlContainer(selector, this, item);
			return container ?? new BarGalleryItem();
		}

		/// <summary>
		/// Gets the item that is currently highlighted.
		/// </summary>
		/// <value>
		/// The item that is currently highlighted.  The default is <c>null</c>.
		/// </value>
		/// <remarks>Use <see cref="AvaloniaObject.SetValue"/> or <see cref="AvaloniaObject.SetCurrentValue"/> to set the value of this property.</remarks>
		public object? HighlightedItem
		{
			get => GetValue(HighlightedItemProperty);
			private set => SetValue(HighlightedItemProperty, value);
		}

		/// <summary>
		/// Gets or sets the initial delay (in milliseconds) before the item preview begins when the pointer enters the popup.
		/// </summary>
		/// <returns>
		/// The initial delay (in milliseconds) before the item preview begins when the pointer enters the popup. The default is 300.
		/// </returns>
		public int InitialPreviewDelay
		{
			get => GetValue(InitialPreviewDelayProperty);
			set => SetValue(InitialPreviewDelayProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether an item's <see cref="ISelectable.IsSelected"/> can be programmatically set.
		/// </summary>
		/// <returns>
		/// <c>true</c> if an item's <see cref="ISelectable.IsSelected"/> can be programmatically set; otherwise, <c>false</c>. The default is <c>true</c>.
		/// </returns>
		public bool IsSelectionSupported
		{
			get => GetValue(IsSelectionSupportedProperty);
			set => SetValue(IsSelectionSupportedProperty, value);
		}

		/// <summary>
		/// Gets or sets the spacing between items in the popup.
		/// </summary>
		/// <returns>
		/// The spacing between items in the popup. The default is 0.
		/// </returns>
		public double ItemSpacing
		{
			get => GetValue(ItemSpacingProperty);
			set => SetValue(ItemSpacingProperty, value);
		}

		/// <summary>
		/// Gets or sets the key of the <see cref="BarGalleryBase"/>.
		/// </summary>
		/// <returns>
		/// The key of the <see cref="BarGalleryBase"/>.
		/// </returns>
		public string? Key
		{
			get => GetValue(KeyProperty);
			set => SetValue(KeyProperty, value);
		}

		/// <summary>
		/// Gets or sets the label of the <see cref="BarGalleryBase"/>.
		/// </summary>
		/// <returns>
		/// The label of the <see cref="BarGalleryBase"/>.
		/// </returns>
		public string? Label
		{
			get => GetValue(LabelProperty);
			set => SetValue(LabelProperty, value);
		}

		/// <summary>
		/// Gets or sets the large icon associated with the <see cref="BarGalleryBase"/>.
		/// </summary>
		/// <returns>
		/// The large icon associated with the <see cref="BarGalleryBase"/>.
		/// </returns>
		public object? LargeIcon
		{
			get => GetValue(LargeIconProperty);
			set => SetValue(LargeIconProperty, value);
		}

		/// <summary>
		/// Gets or sets the medium icon of the <see cref="BarGalleryBase"/>.
		/// </summary>
		/// <returns>
		/// The medium icon of the <see cref="BarGalleryBase"/>.
		/// </returns>
		public object? MediumIcon
		{
			get => GetValue(MediumIconProperty);
			set => SetValue(MediumIconProperty, value);
		}

		/// <summary>
		/// Gets or sets the minimum height of each item.
		/// </summary>
		/// <returns>
		/// The minimum height of each item. The default is 16.
		/// </returns>
		public double MinItemHeight
		{
			get => GetValue(MinItemHeightProperty);
			set => SetValue(MinItemHeightProperty, value);
		}

		/// <summary>
		/// Gets or sets the minimum width of each item.
		/// </summary>
		/// <returns>
		/// The minimum width of each item. The default is 16.
		/// </returns>
		public double MinItemWidth
		{
			get => GetValue(MinItemWidthProperty);
			set => SetValue(MinItemWidthProperty, value);
		}

		/// <summary>
		/// Determines if an item should be wrapped in a <see cref="BarGalleryItem"/>.
		/// </summary>
		/// <param name="item">The item to check.</param>
		/// <param name="index">The index of the item.</param>
		/// <param name="recycleKey">The recycle key to use.</param>
		/// <returns>
		/// <c>true</c> if the specified item should be wrapped in a <see cref="BarGalleryItem"/>; otherwise, <c>false</c>.
		/// </returns>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
		{
			// Visual items act as their own containers. A null recycle key keeps them out of
			// container recycling.
			if (item is Visual)
			{
				// Don't re-use visuals
				recycleKey = null;
				return false;
			}

			recycleKey = DefaultRecycleKey;
			return true;
		}

		/// <summary>
		/// Called when the control is added to a rooted logical tree.
		/// </summary>
		/// <param name="e">Event args</param>
		protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e)
		{
			base.OnAttachedToLogicalTree(e);

			// The CanExecuteChanged handler is attached only while the control is in the logical
			// tree and removed on detach. This keeps subscriptions paired.
			if (Command is not null)
			{
				Command.CanExecuteChanged += OnCommandCanExecuteChanged;
				UpdateCanExecuteFromCommand();
			}
		}

		/// <summary>
		/// Called when the control is removed from a rooted logical tree.
		/// </summary>
		/// <param name="e">Event args</param>
		protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e)
		{
			base.OnDetachedFromLogicalTree(e);

			if (Command is not null)
				Command.CanExecuteChanged -= OnCommandCanExecuteChanged;
		}

		/// <summary>
		/// Called when the control is removed from the visual tree.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
		{
			base.OnDetachedFromVisualTree(e);

			// The highlight is cleared first. A null highlight queues nothing, and
			// StopPreviewingItem then cancels any running countdown and active preview.
			HighlightedItem = null;
			StopPreviewingItem();
		}

		/// <summary>
		/// Raises the <see cref="HighlightedItemChanged"/> routed event.
		/// </summary>
		protected virtual void OnHighlightedItemChanged()
		{
			RaiseEvent(new RoutedEventArgs
			{
				RoutedEvent = HighlightedItemChangedEvent,
				Source = this,
			});
		}

		/// <summary>
		/// Called when the value of <see cref="InputElement.IsKeyboardFocusWithinProperty"/> changes.
		/// </summary>
		/// <param name="e">
		/// <see cref="AvaloniaPropertyChangedEventArgs" /> that contains the event data.
		/// </param>
		protected virtual void OnIsKeyboardFocusWithinChanged(AvaloniaPropertyChangedEventArgs e)
		{
			// Comparing through false.Equals handles a boxed or null value. Only losing focus
			// stops the preview; gaining focus does nothing here.
			if (false.Equals(e.NewValue))
				StopPreviewingItem();
		}

		/// <summary>
		/// Called when the value of the <see cref="ItemSpacing"/> property changes.
		/// </summary>
		/// <param name="e">
		/// <see cref="AvaloniaPropertyChangedEventArgs" /> that contains the event data.
		/// </param>
		protected virtual void OnItemSpacingPropertyValueChanged(AvaloniaPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Called when the value of the <see cref="MinItemHeight"/> property changes.
		/// </summary>
		/// <param name="e">
		/// <see cref="AvaloniaPropertyChangedEventArgs" /> that contains the event data.
		/// </param>
		protected virtual void OnMinItemHeightPropertyValueChanged(AvaloniaPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Called when the value of the <see cref="MinItemWidth"/> property changes.
		/// </summary>
		/// <param name="e">
		/// <see cref="AvaloniaPropertyChangedEventArgs" /> that contains the event data.
		/// </param>
		protected virtual void OnMinItemWidthPropertyValueChanged(AvaloniaPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Called before the <see cref="InputElement.PointerExitedEvent"/> event occurs.
		/// </summary>
		/// <param name="e">Event data.</param>
		protected override void OnPointerExited(PointerEventArgs e)
		{
			base.OnPointerExited(e);
			if (CanStopPreviewingOnMouseLeave)
				StopPreviewingItem();
		}

		/// <summary>
		/// Called before the <see cref="InputElement.PointerMovedEvent"/> event occurs.
		/// </summary>
		/// <param name="e">Event data.</param>
		protected override void OnPointerMoved(PointerEventArgs e)
		{
			base.OnPointerMoved(e);
			RefreshPreviewCountdown();
		}

		/// <summary>
		/// Prepares the specified element to display the specified item. This method is called just before the <see cref="ItemsControl.ContainerPrepared"/> event occurs.
		/// </summary>
		/// <param name="container">Element used to display the specified item.</param>
		/// <param name="item">The item to display.</param>
		/// <param name="index">The index of the item that will be displayed.</param>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
		{
			BarsHelper.BindToCommonPropertiesFromParentElement(container, this);
			BarsHelper.TransferPropertyValueToControlChild<BarGalleryItem>(container, BarGalleryItem.UseAccentedBorderProperty, UseAccentedItemBorder);

			base.PrepareContainerForItemOverride(container, item, index);
		}

		/// <summary>
		/// Gets the item that is currently being previewed.
		/// </summary>
		/// <value>
		/// The item that is currently being previewed.  The default is <c>null</c>.
		/// </value>
		/// <remarks>Use <see cref="AvaloniaObject.SetValue"/> or <see cref="AvaloniaObject.SetCurrentValue"/> to set the value of this property.</remarks>
		public object? PreviewedItem
		{
			get => GetValue(PreviewedItemProperty);
			private set => SetValue(PreviewedItemProperty, value);
		}

		/// <summary>
		/// Scrolls to <see cref="ItemsControl.SelectedItem"/> when the <see cref="BarGalleryBase"/> control is in PopupControl mode.
		/// </summary>
		/// <param name="canFocus">A value indicating whether to call Focus on the selected item.</param>
		public void ScrollToSelectedItem(bool canFocus)
		{
			// This does nothing when there is no selection or the selected item has no realized
			// BarGalleryItem container.
			if (SelectedItem != null && ContainerFromItem(SelectedItem) is BarGalleryItem selectedGalleryItem)
			{
				selectedGalleryItem.BringIntoView();
				if (canFocus)
					selectedGalleryItem.Focus();
			}
		}

		/// <summary>
		/// Gets or sets the small icon associated with the <see cref="BarGalleryBase"/>.
		/// </summary>
		/// <returns>
		/// The small icon associated with the <see cref="BarGalleryBase"/>.
		/// </returns>
		public object? SmallIcon
		{
			get => GetValue(SmallIconProperty);
			set => SetValue(SmallIconProperty, value);
		}

		/// <summary>
		/// Gets or sets the title showing over the popup if the <see cref="BarGalleryBase"/> is in PopupControl mode.
		/// </summary>
		/// <returns>
		/// The title showing over the popup.
		/// </returns>
		public string? Title
		{
			get => GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		/// <summary>
		/// Returns a <see cref="String"/> that represents the current <see cref="Object"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="String"/> that represents the current <see cref="Object"/>.
		/// </returns>
		public override string ToString() => $"{GetType().FullName}[Label='{Label}', Items.Count={Items.Count}]";

		/// <summary>
		/// Gets a value indicating whether <see cref="BarGalleryItem"/> instances should use an accented border.  The default is <c>false</c>.
		/// </summary>
		/// <returns>
		/// A <see cref="bool"/> that indicates whether <see cref="BarGalleryItem"/> instances should use an accented border.
		/// </returns>
		public bool UseAccentedItemBorder
		{
			get => GetValue(UseAccentedItemBorderProperty);
			set => SetValue(UseAccentedItemBorderProperty, value);
		}

		/// <summary> 
		/// Highlights the specified item, or clears the highlight when the item is <c>null</c>.
		/// </summary>
		/// <param name="item">The item to highlight.</param>
		internal void HighlightItem(object? item)
		{
			HighlightedItem = item;

			// Stop previewing when the highlight is cleared
			if (item == null)
			{
				StopPreviewingItem();
				return;
			}

			// Highlighting scrolls the item's container into view when one is realized. Keyboard
			// navigation depends on this to keep the highlight visible.
			if (ContainerFromItem(item) is BarGalleryItem galleryItem)
				galleryItem.BringIntoView();
		}

		/// <summary>
		/// Highlights the next item in a specific direction.
		/// </summary>
		/// <param name="direction">The direction in which to move.</param>
		/// <param name="canFocusExternal">A value indicating whether focus can be moved to another element external to the <see cref="BarGalleryBase"/> in the specified direction.</param>
		/// <returns>
		/// The item that is highlighted, or <see langword="null" /> if focus moved to an external element or no item was found.
		/// </returns>
		internal object? HighlightNextItem(NavigationDirection direction, bool canFocusExternal)
		{
			bool getNext; // True - get the next item, False - get the previous item

			// An empty gallery returns null without changing the highlight.
			if (Items.Count <= 0)
				return null;

			// Get current highlighted gallery item
			var itemToFind = HighlightedItem ?? this.SelectedItem;
			var itemToFindContainer = itemToFind is null ? null : ContainerFromItem(itemToFind) as BarGalleryItem;

			// Try to locate the next container within the gallery
			if (itemToFindContainer != null
				&& KeyboardNavigationHelper.GetNext(itemToFindContainer, direction, this) is Control nextContainer
				&& ItemsControl.ItemsControlFromItemContainer(nextContainer) == this)
			{
				// When a container has no separate item, as with visual items, the container
				// itself is the item.
				object nextItem = ItemFromContainer(nextContainer) ?? nextContainer;
				if (Items.Contains(nextItem))
				{
					HighlightItem(nextItem);
					return nextItem;
				}
			}

			// Previous, First, Left and Up search backward. Every other direction searches
			// forward.
			switch (direction)
			{
				case NavigationDirection.Previous:
				case NavigationDirection.First:
				case NavigationDirection.Left:
				case NavigationDirection.Up:
					getNext = false;
					break;
				default:
					getNext = true;
					break;
			}

			// Get the current highlighted item's index
			var currentIndex = Items.IndexOf(itemToFind);
			// When the item is not in Items, the selected index is used. That index can also be
			// -1. Going forward from -1 then reaches the first non-group item, and going backward
			// finds nothing until the wrap below.
			if (currentIndex == -1)
				currentIndex = this.SelectedIndex;		// Get the selected item's index

			// Determine the item ahead or behind
			object? lastItem = null;
			if (getNext)
			{
				// Group headers are skipped so that only real items can be highlighted.
				if (currentIndex < Items.Count - 1)
					lastItem = Items.Skip(currentIndex + 1).FirstOrDefault(i => !(i is CollectionViewGroup));
			}
			else
			{
				if (currentIndex > 0)
					lastItem = Items.Take(currentIndex).LastOrDefault(i => !(i is CollectionViewGroup));
			}

			// Try to move focus to an external element
			if (canFocusExternal && lastItem == null)
			{
				var topLevel = TopLevel.GetTopLevel(this);
				if (topLevel != null)
				{
					var externalElement = KeyboardNavigationHelper.GetNext(this, direction, topLevel);
					if (externalElement != null && externalElement.Focus())
						return null;
				}
			}

			// We couldn't find an item ahead or behind, so check the beginning or end, depending on which direction we're looking
			if (lastItem == null)
			{
				if (getNext)
				{
					if (currentIndex > 0)
						lastItem = Items.Take(currentIndex).FirstOrDefault(i => !(i is CollectionViewGroup));
				}
				else
				{
					if (currentIndex < Items.Count - 1)
						lastItem = Items.Skip(currentIndex + 1).LastOrDefault(i => !(i is CollectionViewGroup));
				}
			}

			if (lastItem != null)
				HighlightItem(lastItem);

			return lastItem;
		}

		/// <summary> 
		/// Notifies this item of a Click event from one of its items.  This allows the event to be sent back to the external controls via dependency properties.
		/// </summary>
		/// <param name="container">The container element.</param>
		internal void NotifyItemClick(BarGalleryItem container)
		{
			// The item, not the container, is selected and passed to the command.
			var item = ItemFromContainer(container);
			SelectItemAndExecuteCommand(item);
		}

		private void OnCommandCanExecuteChanged(object? sender, EventArgs e)
		{
			UpdateCanExecuteFromCommand();
		}

		private void OnCommandChanged(AvaloniaPropertyChangedEventArgs e)
		{
			// The handler is swapped only while attached, which matches the attach and detach
			// subscriptions. When detached, the new command is subscribed at attach time instead.
			if (((ILogical)this).IsAttachedToLogicalTree)
			{
				var (oldValue, newValue) = e.GetOldAndNewValue<ICommand?>();

				if (oldValue != null)
					oldValue.CanExecuteChanged -= OnCommandCanExecuteChanged;

				if (newValue != null)
					newValue.CanExecuteChanged += OnCommandCanExecuteChanged;
			}

			// Enablement is refreshed even when detached, so IsEnabled already matches the new
			// command, or is true when the command is null.
			UpdateCanExecuteFromCommand();

			BarControlService.RequestCoerceLabelPropertyValue(this);
			ScreenTipService.RequestCoerceToolTipPropertyValue(this);

			// Refresh key tips
			if (this is ISupportsCoerceKeyTipText)
				KeyTipService.RequestCoerceKeyTipTextPropertyValue(this);
		}

		/// <summary>
		/// m_isItemSelecting blocks re-entry. A HighlightedItem change made while container
		/// highlight flags are being updated is not processed again here: it gets no flag update,
		/// no queued preview and no event.
		/// </summary>
		private void OnHighlightedItemChanged(AvaloniaPropertyChangedEventArgs e)
		{
			if (m_isItemSelecting)
				return;
			var oldValue = e.OldValue;
			var newValue = e.NewValue;

			try
			{
				m_isItemSelecting = true;

				{
					// Either container may be missing, for example when the item is not realized.
					// In that case only the flag on the container that exists is changed.
					var oldContainer = oldValue == null ? null : ContainerFromItem(oldValue) as BarGalleryItem;
					var newContainer = newValue == null ? null : ContainerFromItem(newValue) as BarGalleryItem;
					if (oldContainer != null)
						oldContainer.HasHighlight = false;
					if (newContainer != null)
						newContainer.HasHighlight = true;
				}

				QueuePreviewItem(newValue);
			}
			finally
			{
				m_isItemSelecting = false;
			}

			// The routed event is raised outside the guarded block, and only for changes that
			// passed the re-entry check.
			OnHighlightedItemChanged();
		}

		private void OnIsSelectionSupportedChanged(AvaloniaPropertyChangedEventArgs e)
		{
			// Turning selection support off clears the current selection at once.
			if (e.NewValue is bool isSupported && !isSupported)
				SelectedItem = null;
		}

		/// <summary>
		/// The old item is cancelled before the new one is previewed, so the command never sees two
		/// previews active at once. Changing from an item to null only cancels.
		/// </summary>
		private void OnPreviewedItemChanged(AvaloniaPropertyChangedEventArgs e)
		{
			var oldItem = e.OldValue;
			var newItem = e.NewValue;

			// Invoke preview and cancel preview on the associated command

			// Cancel old
			if (oldItem != null)
				CommandHelper.Invoke(Command, oldItem, CommandOperation.CancelPreview);

			// Preview new
			if (newItem != null)
				CommandHelper.Invoke(Command, newItem, CommandOperation.Preview);
		}

		/// <summary>
		/// The tick only acts while one of the two delay states is active. Any other state just
		/// stops the timer and keeps the state as it is.
		/// </summary>
		private void OnPreviewTimerTick(object? sender, EventArgs e)
		{
			if (m_previewState == PreviewStates.PreviewDelayBeforeFirstItem || m_previewState == PreviewStates.PreviewDelayBetweenItems)
			{
				// Preview the queued item, or the highlighted item if nothing is queued
				var item = m_queuedPreviewItem ?? HighlightedItem;
				// The state changes before PreviewedItem is assigned, so it already reads
				// Previewing or NoPreview when the change handler invokes the command. A null item
				// returns to NoPreview, so the next highlight waits the initial delay again.
				StopPreviewCountdown(item != null ? PreviewStates.Previewing : PreviewStates.NoPreview);
				PreviewedItem = item;
			}
			else
			{
				StopPreviewCountdown(null);
			}
		}

		private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged bubbles, so changes raised by nested selecting controls are ignored
			// here.
			if (!(e.Source == this))
				return;

			// Ensure that items can't be selected when selection is not supported
			if (!IsSelectionSupported)
				SelectedItem = null;

			UpdateCanExecuteFromCommand();
		}

		private void UpdateAccentedItemBorder()
		{
			BarsHelper.TransferPropertyValueToItemsControlChildren<BarGalleryItem>(this, BarGalleryItem.UseAccentedBorderProperty, (container) => UseAccentedItemBorder);
		}

		/// <summary>
		/// A null item never starts a countdown, so clearing the highlight cannot schedule a
		/// preview.
		/// </summary>
		private void QueuePreviewItem(object? item)
		{
			if (item == null)
				return;

			// Queue
			m_queuedPreviewItem = item;

			switch (m_previewState)
			{
				case PreviewStates.NoPreview:
					StartPreviewCountdown(PreviewStates.PreviewDelayBeforeFirstItem);
					break;
				case PreviewStates.Previewing:
					StartPreviewCountdown(PreviewStates.PreviewDelayBetweenItems);
					break;
			}
		}

		/// <summary>
		/// Only the initial delay restarts on pointer movement, so the first preview waits until
		/// the pointer rests for InitialPreviewDelay. Once previewing has begun, movement does not
		/// push back the between-items countdown.
		/// </summary>
		private void RefreshPreviewCountdown()
		{
			// Restart the initial countdown while still waiting for the first preview
			if (m_previewState == PreviewStates.PreviewDelayBeforeFirstItem)
				StartPreviewCountdown(PreviewStates.PreviewDelayBeforeFirstItem);
		}

		/// <summary> 
		/// Invokes the command immediately.
		/// </summary>
		/// <param name="item">The item.</param>
		internal bool SelectItemAndExecuteCommand(object? item)
		{
			// The selection is set before the command executes, so the command runs with the same
			// item that is now selected. The selection change also refreshes the CanExecute state.
			// The return value is the result of CommandHelper.Invoke.
			this.SelectedItem = item;
			return CommandHelper.Invoke(Command, item, CommandOperation.Execute);
		}

		/// <summary>
		/// Recreating the timer is avoided: one timer is reused for every countdown. A restart
		/// stops it first, so the interval always counts from this call.
		/// </summary>
		private void StartPreviewCountdown(PreviewStates state)
		{
			// Create or stop the timer
			if (m_timer == null)
			{
				m_timer = new DispatcherTimer();
				m_timer.Tick += OnPreviewTimerTick;
			}
			else if (m_timer.IsEnabled)
			{
				m_timer.Stop();
			}

			// The state is set before the timer starts so that the tick handler can tell the
			// first-item delay from the between-items delay.
			m_previewState = state;

			// Calculate delay
			int delay = state == PreviewStates.PreviewDelayBeforeFirstItem ?
				InitialPreviewDelay : BetweenPreviewDelay;

			// Start timer
			m_timer.Interval = TimeSpan.FromMilliseconds(Math.Max(1, delay));
			m_timer.Start();
		}

		/// <summary>
		/// A null state leaves m_previewState unchanged. The queued item is always dropped, so a
		/// stale item cannot be previewed by a later tick.
		/// </summary>
		private void StopPreviewCountdown(PreviewStates? state)
		{
			m_queuedPreviewItem = null;

			if (state.HasValue)
				m_previewState = state.Value;

			if (m_timer is { IsEnabled: true })
				m_timer.Stop();
		}

		/// <summary>
		/// The state returns to NoPreview before PreviewedItem is cleared, so a later highlight
		/// starts with the initial delay rather than the between-items delay.
		/// </summary>
		private void StopPreviewingItem()
		{
			// Clear preview item, which will cancel preview on the command
			StopPreviewCountdown(PreviewStates.NoPreview);
			PreviewedItem = null;
		}

		private void UpdateCanExecuteFromCommand()
		{
			// If we have a command, update IsEnabled if necessary
			if (Command is null)
			{
				IsEnabledInternal = true;
			}
			else
			{
				// CanExecute is evaluated against the selected item, so enablement can change
				// whenever the selection changes.
				IsEnabledInternal = CommandHelper.CanExecute(Command, this.SelectedItem);
			}
		}

		internal void UpdateHighlightedItem(BarGalleryItem container, bool isHighlighted)
		{
			// Get the associted item
			var item = ItemFromContainer(container);

			// If it's the highlighted item and it's not highlighted, clear highlight
			if (HighlightedItem == item && !isHighlighted)
			{
				HighlightedItem = null;
				return;
			}

			// Check if it is not the highlighted item
			if (HighlightedItem != item && isHighlighted)
				this.HighlightedItem = item;
		}

		/// <summary>
		/// The states of the item preview countdown.
		/// </summary>
		private enum PreviewStates
		{
			/// <summary>
			/// The flow between states is as follows. NoPreview moves to
			/// PreviewDelayBeforeFirstItem on the first highlight. That delay moves to Previewing
			/// on the tick. Previewing moves to PreviewDelayBetweenItems when the highlight
			/// changes, and that delay returns to Previewing on the tick. Stopping always returns
			/// to NoPreview.
			/// </summary>
			NoPreview,
			PreviewDelayBeforeFirstItem,
			PreviewDelayBetweenItems,
			Previewing,
		}
	}
}
