using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;

using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {

	/// <summary>
	/// Implements a base class for <see cref="BarMenuGallery"/> hosts.
	/// </summary>
	public abstract class BarMenuGalleryHostBase : BarGalleryBase {
		
		private ObservableCollection<object>? menuItemsSource;

		/// <summary>
		/// Identifies the <see cref="AboveMenuItems"/> property.
		/// </summary>
		public static readonly StyledProperty<IList?> AboveMenuItemsProperty =
			AvaloniaProperty.Register<BarMenuGalleryHostBase, IList?>(nameof(AboveMenuItems));
		/// <summary>
		/// Identifies the <see cref="AreSurroundingSeparatorsAllowedOnMenu"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> AreSurroundingSeparatorsAllowedOnMenuProperty =
			AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(AreSurroundingSeparatorsAllowedOnMenu), true);
		/// <summary>
		/// Identifies the <see cref="BelowMenuItems"/> property.
		/// </summary>
		public static readonly StyledProperty<IList?> BelowMenuItemsProperty =
			AvaloniaProperty.Register<BarMenuGalleryHostBase, IList?>(nameof(BelowMenuItems));
		/// <summary>
		/// Identifies the <see cref="CanCategorizeOnMenu"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanCategorizeOnMenuProperty =
			AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(CanCategorizeOnMenu), true);
		/// <summary>
		/// Identifies the <see cref="CanFilterOnMenu"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanFilterOnMenuProperty =
			AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(CanFilterOnMenu), false);
		/// <summary>
		/// Identifies the <see cref="CategoryHeaderTemplate"/> property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> CategoryHeaderTemplateProperty =
			AvaloniaProperty.Register<BarMenuGalleryHostBase, IDataTemplate?>(nameof(CategoryHeaderTemplate));
		/// <summary>
		/// Identifies the <see cref="HasCategoryHeadersOnMenu"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> HasCategoryHeadersOnMenuProperty =
			AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(HasCategoryHeadersOnMenu), true);
		/// <summary>
		/// Identifies the <see cref="ItemTemplateSelector"/> property.
		/// </summary>
		public static readonly StyledProperty<QuaneniaSoftware.UI.Avalonia.Controls.Templates.IDataTemplateSelector?> ItemTemplateSelectorProperty =
			AvaloniaProperty.Register<BarMenuGalleryHostBase, QuaneniaSoftware.UI.Avalonia.Controls.Templates.IDataTemplateSelector?>(nameof(ItemTemplateSelector));
		/// <summary>
		/// Identifies the <see cref="MaxMenuColumnCount"/> property.
		/// </summary>
		public static readonly StyledProperty<int> MaxMenuColumnCountProperty =
			AvaloniaProperty.Register<BarMenuGalleryHostBase, int>(nameof(MaxMenuColumnCount), Int32.MaxValue, validate: Int32Extensions.IsPositive);
		/// <summary>
		/// Identifies the <see cref="MenuResizeMode"/> property.
		/// </summary>
		public static readonly StyledProperty<ControlResizeMode> MenuResizeModeProperty =
			AvaloniaProperty.Register<BarMenuGalleryHostBase, ControlResizeMode>(nameof(MenuResizeMode));
		/// <summary>
		/// Identifies the <see cref="MinMenuColumnCount"/> property.
		/// </summary>
		public static readonly StyledProperty<int> MinMenuColumnCountProperty =
			AvaloniaProperty.Register<BarMenuGalleryHostBase, int>(nameof(MinMenuColumnCount), 1, validate: Int32Extensions.IsPositive);
		/// <summary>
		/// Identifies the <see cref="PopupOpeningCommand"/> property.
		/// </summary>
		public static readonly StyledProperty<System.Windows.Input.ICommand?> PopupOpeningCommandProperty =
			AvaloniaProperty.Register<BarMenuGalleryHostBase, System.Windows.Input.ICommand?>(nameof(PopupOpeningCommand));
		/// <summary>
		/// Identifies the <see cref="SelectedFilterCategory"/> property.
		/// </summary>
		public static readonly StyledProperty<string?> SelectedFilterCategoryProperty =
			AvaloniaProperty.Register<BarMenuGalleryHostBase, string?>(nameof(SelectedFilterCategory), defaultBindingMode: BindingMode.TwoWay);
		/// <summary>
		/// Identifies the <see cref="UseMenuItemAppearance"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> UseMenuItemAppearanceProperty =
			AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(UseMenuItemAppearance), false);
		/// <summary>
		/// Identifies the <see cref="UseMenuItemIndent"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> UseMenuItemIndentProperty =
			AvaloniaProperty.Register<BarMenuGalleryHostBase, bool>(nameof(UseMenuItemIndent), false);

		/// <summary>
		/// Initializes static members of the <see cref="BarMenuGalleryHostBase"/> class. 
		/// </summary>
		static BarMenuGalleryHostBase() {
			// Both lists share one handler, so replacing either one rebuilds the whole menu items
			// source and moves the collection-changed subscription to the new list.
			AboveMenuItemsProperty.Changed.AddClassHandler<BarMenuGalleryHostBase>((x, e) => x.UpdateMenuItemsSource(e));
			BelowMenuItemsProperty.Changed.AddClassHandler<BarMenuGalleryHostBase>((x, e) => x.UpdateMenuItemsSource(e));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BarMenuGalleryHostBase"/> class.
		/// </summary>
		protected BarMenuGalleryHostBase() {

			// Ensure editor collections exist
			AboveMenuItems = new ObservableCollection<object>();
			BelowMenuItems = new ObservableCollection<object>();
		}

		/// <summary>
		/// Gets whether an item container can be created for the data context.
		/// </summary>
		private bool CanCreateDataContextContainer {
			get {
				// Creating a container here only tests whether one can be made. The result is
				// discarded, and the call runs again on every rebuild.
				var itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(this);
				var container = (itemContainerTemplateSelector != null)
					? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, DataContext)
					: null;
				return (container != null);
			}
		}

		/// <summary>
		/// Gets the item to place between the above and below menu items, which is either the data context
		/// or a new <see cref="BarMenuGallery"/> bound to this host.
		/// </summary>
		private object? MenuGalleryItem {
			get {
				// When the host's item container template selector yields a container for the data
				// context, the data context itself stands in for the gallery, and no
				// BarMenuGallery or bindings are created.
				if (CanCreateDataContextContainer)
					return DataContext;

				var menuGallery = new BarMenuGallery();
				menuGallery.BindToProperty(BarMenuGallery.AreSurroundingSeparatorsAllowedProperty, this, AreSurroundingSeparatorsAllowedOnMenuProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(BarGalleryBase.BetweenPreviewDelayProperty, this, BarGalleryBase.BetweenPreviewDelayProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(BarMenuGallery.CanCategorizeProperty, this, CanCategorizeOnMenuProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(BarMenuGallery.CanFilterProperty, this, CanFilterOnMenuProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(BarMenuGallery.CategoryHeaderTemplateProperty, this, CategoryHeaderTemplateProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(BarGalleryBase.CommandProperty, this, BarGalleryBase.CommandProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(BarMenuGallery.HasCategoryHeadersProperty, this, HasCategoryHeadersOnMenuProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(BarGalleryBase.InitialPreviewDelayProperty, this, BarGalleryBase.InitialPreviewDelayProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(BarGalleryBase.IsSelectionSupportedProperty, this, BarGalleryBase.IsSelectionSupportedProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(ItemsControl.ItemContainerThemeProperty, this, ItemsControl.ItemContainerThemeProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(BarGalleryBase.ItemSpacingProperty, this, BarGalleryBase.ItemSpacingProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(ItemsControl.ItemTemplateProperty, this, ItemsControl.ItemTemplateProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(BarMenuGallery.ItemTemplateSelectorProperty, this, ItemTemplateSelectorProperty, BindingMode.OneWay);
				// Both column counts are validated as positive on the host. The default maximum is
				// Int32.MaxValue and the default minimum is 1, so by default the column count is
				// effectively unbounded.
				menuGallery.BindToProperty(BarMenuGallery.MaxColumnCountProperty, this, MaxMenuColumnCountProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(BarMenuGallery.MinColumnCountProperty, this, MinMenuColumnCountProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(BarMenuGallery.ResizeModeProperty, this, MenuResizeModeProperty, BindingMode.OneWay);
				// Two-way, matching the host property's default binding mode, so a filter category
				// chosen inside the menu gallery is written back to this host.
				menuGallery.BindToProperty(BarMenuGallery.SelectedFilterCategoryProperty, this, SelectedFilterCategoryProperty, BindingMode.TwoWay);
				menuGallery.BindToProperty(BarGalleryBase.UseAccentedItemBorderProperty, this, BarGalleryBase.UseAccentedItemBorderProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(BarMenuGallery.UseMenuItemAppearanceProperty, this, UseMenuItemAppearanceProperty, BindingMode.OneWay);
				menuGallery.BindToProperty(BarMenuGallery.UseMenuItemIndentProperty, this, UseMenuItemIndentProperty, BindingMode.OneWay);
				// The gallery shows the host's own ItemsSource, so both present the same items.
				menuGallery.BindToProperty(ItemsControl.ItemsSourceProperty, this, ItemsControl.ItemsSourceProperty, BindingMode.OneWay);
				// SelectedItem is bound two-way, so a pick made in the menu gallery flows back to
				// the host. All other settings except the filter category flow one way only, from
				// host to gallery.
				menuGallery.BindToProperty(SelectingItemsControl.SelectedItemProperty, this, SelectingItemsControl.SelectedItemProperty, BindingMode.TwoWay);
				return menuGallery;
			}
		}
		
		/// <summary>
		/// Gets the menu items source.
		/// </summary>
		internal IEnumerable? MenuItemsSource {
			get {
				// The collection is created lazily on first read and filled at once. Until then,
				// changes to the above or below lists rebuild nothing, because the rebuild returns
				// early while the field is null.
				if (menuItemsSource == null) {
					menuItemsSource = new ObservableCollection<object>();
					UpdateMenuItemsSource();
				}

				// Returns the same collection instance on every call, so a consumer bound to it
				// keeps seeing later rebuilds made in place by Clear and Add.
				return menuItemsSource;
			}
		}
		
		
		/// <summary>
		/// Updates the entire menu items source being used for the <see cref="BarMenuGallery"/> control.
		/// </summary>
		private void UpdateMenuItemsSource(AvaloniaPropertyChangedEventArgs e) {
			IList? oldValue, newValue;

			(oldValue, newValue) = e.GetOldAndNewValue<IList?>();

			// Unhook the old list before hooking the new one. Otherwise a replaced list would
			// still trigger rebuilds, and would keep this host reachable through its event
			// handler.
			if (oldValue is INotifyCollectionChanged oldCollection)
				oldCollection.CollectionChanged -= UpdateMenuItemsSource;
			if (newValue != null) {
				// A plain IList that does not raise change notifications is still read on each
				// rebuild, but edits made to it later are not picked up until something else
				// triggers a rebuild.
				if (newValue is INotifyCollectionChanged newCollection)
					newCollection.CollectionChanged += UpdateMenuItemsSource;
			}

			// Rebuild after the handlers are switched, so the contents reflect the new list even
			// when it is null.
			UpdateMenuItemsSource();
		}

		/// <summary>
		/// Fires when the collection changes.
		/// </summary>
		private void UpdateMenuItemsSource(object? sender, NotifyCollectionChangedEventArgs e) => UpdateMenuItemsSource();

		/// <summary>
		/// Updates the entire menu items source being used for the <see cref="BarMenuGallery"/> control.
		/// </summary>
		private void UpdateMenuItemsSource() {
			// Nothing has read the menu items source yet, so there is nothing to rebuild.
			if (menuItemsSource == null)
				return;

			// Update the collection
			menuItemsSource.Clear();

			// Add items above
			if (AboveMenuItems != null) {
				foreach (var item in AboveMenuItems) {
					// Null entries are skipped. Non-null duplicates are kept as they are, because
					// the rebuild does no de-duplication.
					if (item != null)
						menuItemsSource.Add(item);
				}
			}

			// Add the menu gallery, or the data context when a container can be created for it
			var menuGalleryItem = MenuGalleryItem;
			// MenuGalleryItem can be null only when the data context is null and a container can
			// be made for it. In that case no middle entry is added, and the above items sit
			// directly before the below items.
			if (menuGalleryItem != null)
				menuItemsSource.Add(menuGalleryItem);

			// Add items below
			if (BelowMenuItems != null) {
				foreach (var item in BelowMenuItems) {
					if (item != null)
						menuItemsSource.Add(item);
				}
			}
		}
		
		/// <summary>
		/// Gets or sets a collection of items to appear above the items of the menu's <see cref="BarMenuGallery"/>.
		/// </summary>
		/// <value>The collection of items to appear above the items of the menu's <see cref="BarMenuGallery"/>.</value>
		public IList? AboveMenuItems {
			get { return GetValue<IList?>(AboveMenuItemsProperty); }
			set { SetValue<IList?>(AboveMenuItemsProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets whether surrounding is allowed for separators within the menu's <see cref="BarMenuGallery"/>.
		/// </summary>
		/// <value>
		/// <c>true</c> if surrounding is allowed for separators within the menu's <see cref="BarMenuGallery"/>;
		/// otherwise, <c>false</c>. The default is <c>true</c>.
		/// </value>
		/// <remarks>
		/// This property determines whether top and bottom separators are added to an item group.
		/// </remarks>
		public bool AreSurroundingSeparatorsAllowedOnMenu {
			get { return GetValue<bool>(AreSurroundingSeparatorsAllowedOnMenuProperty); }
			set { SetValue<bool>(AreSurroundingSeparatorsAllowedOnMenuProperty, value); }
		}

		/// <summary>
		/// Gets or sets a collection of items to appear below the items of the menu's <see cref="BarMenuGallery"/>.
		/// </summary>
		/// <value>The collection of items to appear below the items of the menu's <see cref="BarMenuGallery"/>.</value>
		public IList? BelowMenuItems {
			get { return GetValue<IList?>(BelowMenuItemsProperty); }
			set { SetValue<IList?>(BelowMenuItemsProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether a filter-by-category mode is allowed on the menu's <see cref="BarMenuGallery"/>.
		/// </summary>
		/// <value>
		/// <c>true</c> if a filter-by-category mode is allowed on the menu's <see cref="BarMenuGallery"/>; otherwise, <c>false</c>. 
		/// The default is <c>true</c>.
		/// </value>
		public bool CanCategorizeOnMenu {
			get { return GetValue<bool>(CanCategorizeOnMenuProperty); }
			set { SetValue<bool>(CanCategorizeOnMenuProperty, value); }
		}


		/// <summary>
		/// Gets or sets a value indicating whether a filter UI is allowed on the menu's <see cref="BarMenuGallery"/>.
		/// </summary>
		/// <value>
		/// <c>true</c> if a filter UI is allowed on the menu's <see cref="BarMenuGallery"/>; otherwise, <c>false</c>.
		/// The default is <c>false</c>.
		/// </value>
		public bool CanFilterOnMenu {
			get { return GetValue<bool>(CanFilterOnMenuProperty); }
			set { SetValue<bool>(CanFilterOnMenuProperty, value); }
		}

		/// <summary>
		/// Gets or sets the data template for the <see cref="BarMenuGallery"/> category headers.
		/// </summary>
		/// <value>The data template for the <see cref="BarMenuGallery"/> category headers.</value>
		public IDataTemplate? CategoryHeaderTemplate {
			get { return GetValue<IDataTemplate?>(CategoryHeaderTemplateProperty); }
			set { SetValue<IDataTemplate?>(CategoryHeaderTemplateProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether the menu's <see cref="BarMenuGallery"/> should show headers for each category.
		/// </summary>
		/// <value>
		/// <c>true</c> if the menu's <see cref="BarMenuGallery"/> should show headers for each category;
		/// otherwise, <c>false</c>. The default is <c>true</c>.
		/// </value>
		public bool HasCategoryHeadersOnMenu {
			get { return GetValue<bool>(HasCategoryHeadersOnMenuProperty); }
			set { SetValue<bool>(HasCategoryHeadersOnMenuProperty, value); }
		}

		/// <summary>
		/// Gets or sets the data template selector for item templates.
		/// </summary>
		/// <value>The data template selector for item templates.</value>
		public QuaneniaSoftware.UI.Avalonia.Controls.Templates.IDataTemplateSelector? ItemTemplateSelector {
			get { return GetValue<QuaneniaSoftware.UI.Avalonia.Controls.Templates.IDataTemplateSelector?>(ItemTemplateSelectorProperty); }
			set { SetValue<QuaneniaSoftware.UI.Avalonia.Controls.Templates.IDataTemplateSelector?>(ItemTemplateSelectorProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the maximum column count to be used while rendering the menu's <see cref="BarMenuGallery"/>.
		/// </summary>
		/// <value>The maximum column count to be used while rendering the menu's <see cref="BarMenuGallery"/>.</value>
		public int MaxMenuColumnCount {
			get { return GetValue<int>(MaxMenuColumnCountProperty); }
			set { SetValue<int>(MaxMenuColumnCountProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets how the menu's <see cref="BarMenuGallery"/> can be resized. 
		/// This is a dependency property.
		/// </summary>
		/// <value>
		/// A <see cref="ControlResizeMode"/> indicating how the menu's <see cref="BarMenuGallery"/> can be resized.
		/// </value>
		public ControlResizeMode MenuResizeMode {
			get { return GetValue<ControlResizeMode>(MenuResizeModeProperty); }
			set { SetValue<ControlResizeMode>(MenuResizeModeProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the minimum column count to be used while rendering the menu's <see cref="BarMenuGallery"/>.
		/// </summary>
		/// <value>The minimum column count to be used while rendering the menu's <see cref="BarMenuGallery"/>.</value>
		public int MinMenuColumnCount {
			get { return GetValue<int>(MinMenuColumnCountProperty); }
			set { SetValue<int>(MinMenuColumnCountProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the <see cref="ICommand"/> to execute when the <see cref="BarMenuGallery"/>'s popup is opening.
		/// </summary>
		/// <value>The <see cref="ICommand"/> to execute when the <see cref="BarMenuGallery"/>'s popup is opening.</value>
		public System.Windows.Input.ICommand? PopupOpeningCommand {
			get { return GetValue<System.Windows.Input.ICommand?>(PopupOpeningCommandProperty); }
			set { SetValue<System.Windows.Input.ICommand?>(PopupOpeningCommandProperty, value); }
		}

		/// <summary>
		/// Prepares the specified element to display the specified item.
		/// </summary>
		/// <param name="container">The contentControl that is used to display the item.</param>
		/// <param name="item">The item to display.</param>
		/// <param name="index">The index of the item.</param>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
			base.PrepareContainerForItemOverride(container, item, index);

			// An item that is its own container is already a control, so no template is assigned
			// to it.
			if (container == item)
				return;

			// Assign the corresponding template
			if (container is ContentControl contentControl) {
				// A template already set on the container, for example by a style or an explicit
				// value, wins over the selector.
				if (!contentControl.IsSet(ContentControl.ContentTemplateProperty)) {
					var template = ItemTemplateSelector?.SelectTemplate(item, container);
					// SetCurrentValue is used so that a later style or binding for ContentTemplate
					// can still take effect. A null result from the selector leaves the container
					// unchanged.
					if (template != null)
						contentControl.SetCurrentValue(ContentControl.ContentTemplateProperty, template);
				}
			}
		}

		/// <summary>
		/// Gets or sets the selected filter category.
		/// </summary>
		/// <value>The selected filter category.</value>
		public string? SelectedFilterCategory {
			get { return GetValue<string?>(SelectedFilterCategoryProperty); }
			set { SetValue<string?>(SelectedFilterCategoryProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether the item appearance is used for all mouse-over, selection, 
		/// and pressed animations instead of standard background/foreground settings.
		/// This is a dependency property.
		/// </summary>
		/// <value>
		/// <c>true</c> if the item appearance is used for all mouse-over, selection, and
		/// pressed animation; otherwise, <c>false</c>. The default is <c>false</c>.
		/// </value>
		/// <remarks>For pressed animation, this property may be ignored depending on the theme.</remarks>
		public bool UseMenuItemAppearance {
			get { return GetValue<bool>(UseMenuItemAppearanceProperty); }
			set { SetValue<bool>(UseMenuItemAppearanceProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether the item is indented within the menu's <see cref="BarMenuGallery"/>.
		/// This is a dependency property.
		/// </summary>
		/// <value>
		/// <c>true</c> if the item is indented within the menu's <see cref="BarMenuGallery"/>;
		/// otherwise, <c>false</c> to embed the item by taking up the entire width of the menu. The default is <c>false</c>.
		/// </value>
		public bool UseMenuItemIndent {
			get { return GetValue<bool>(UseMenuItemIndentProperty); }
			set { SetValue<bool>(UseMenuItemIndentProperty, value); }
		}
	}
}
