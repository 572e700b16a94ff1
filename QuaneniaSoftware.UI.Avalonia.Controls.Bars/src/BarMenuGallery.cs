namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows.Input;
	using global::Avalonia;
	using global::Avalonia.Automation.Peers;
	using global::Avalonia.Controls;
	using global::Avalonia.Controls.Metadata;
	using global::Avalonia.Controls.Primitives;
	using global::Avalonia.Controls.Templates;
	using global::Avalonia.Data;
	using global::Avalonia.Interactivity;
	using global::Avalonia.Media;
	using global::Avalonia.Styling;
	using global::Avalonia.VisualTree;
	using QuaneniaSoftware.Extensions;
	using QuaneniaSoftware.Properties.Bars;
	using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
	using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
	using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
	using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
	using QuaneniaSoftware.UI.Avalonia.Data;
	using QuaneniaSoftware.UI.Avalonia.Input;

	/// <summary>
	/// Represents a menu gallery.
	/// </summary>
	[TemplatePart("PART_FilterButton", typeof(BarMenuGalleryFilterButton))]
	[TemplatePart("PART_ResizablePanel", typeof(BarMenuGalleryResizablePanel))]
	[PseudoClasses(":no-padding")]
	[ToolboxItem(false)]
	public class BarMenuGallery : BarGalleryBase, IDragResizableControl {
		#region Data Members

		/// <summary>
		/// Identifies the <see cref="AreSurroundingSeparatorsAllowed"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> AreSurroundingSeparatorsAllowedProperty = AvaloniaProperty.Register<BarMenuGallery, bool>(
			nameof(AreSurroundingSeparatorsAllowed),
			true);

		/// <summary>
		/// Identifies the <see cref="CanCategorize"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanCategorizeProperty = AvaloniaProperty.Register<BarMenuGallery, bool>(
			nameof(CanCategorize),
			true);

		/// <summary>
		/// Identifies the <see cref="CanFilter"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanFilterProperty = AvaloniaProperty.Register<BarMenuGallery, bool>(
			nameof(CanFilter));

		/// <summary>
		/// Identifies the <see cref="CategoryContainerTheme"/> property.
		/// </summary>
		public static readonly StyledProperty<ControlTheme?> CategoryContainerThemeProperty = AvaloniaProperty.Register<BarMenuGallery, ControlTheme?>(
			nameof(CategoryContainerTheme));

		/// <summary>
		/// Identifies the <see cref="CategoryHeaderTemplate"/> property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> CategoryHeaderTemplateProperty = AvaloniaProperty.Register<BarMenuGallery, IDataTemplate?>(
			nameof(CategoryHeaderTemplate),
			coerce: (o, v) => ((BarMenuGallery)o).GetCategoryHeaderTemplate(v));

		/// <summary>
		/// Identifies the <see cref="DefaultCategoryHeaderTemplate"/> property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> DefaultCategoryHeaderTemplateProperty = AvaloniaProperty.Register<BarMenuGallery, IDataTemplate?>(
			nameof(DefaultCategoryHeaderTemplate));

		/// <summary>
		/// Identifies the <see cref="HasCategoryHeaders"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> HasCategoryHeadersProperty = AvaloniaProperty.Register<BarMenuGallery, bool>(
			nameof(HasCategoryHeaders),
			true);

		/// <summary>
		/// Identifies the <see cref="IsFilterButtonVisible"/> property.
		/// </summary>
		public static readonly DirectProperty<BarMenuGallery, bool> IsFilterButtonVisibleProperty = AvaloniaProperty.RegisterDirect<BarMenuGallery, bool>(
			nameof(IsFilterButtonVisible),
			o => o.IsFilterButtonVisible);

		/// <summary>
		/// Identifies the <see cref="ItemTemplateSelector"/> property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplateSelector?> ItemTemplateSelectorProperty = AvaloniaProperty.Register<BarMenuGallery, IDataTemplateSelector?>(
			nameof(ItemTemplateSelector));

		/// <summary>
		/// Identifies the <see cref="MaxColumnCount"/> property.
		/// </summary>
		public static readonly StyledProperty<int> MaxColumnCountProperty = AvaloniaProperty.Register<BarMenuGallery, int>(
			nameof(MaxColumnCount),
			int.MaxValue,
			validate: Int32Extensions.IsPositive);

		/// <summary>
		/// Identifies the <see cref="MinColumnCount"/> property.
		/// </summary>
		public static readonly StyledProperty<int> MinColumnCountProperty = AvaloniaProperty.Register<BarMenuGallery, int>(
			nameof(MinColumnCount),
			1,
			validate: Int32Extensions.IsPositive);

		/// <summary>
		/// Identifies the <see cref="ResizeMode"/> property.
		/// </summary>
		public static readonly StyledProperty<ControlResizeMode> ResizeModeProperty = AvaloniaProperty.Register<BarMenuGallery, ControlResizeMode>(
			nameof(ResizeMode));

		/// <summary>
		/// Identifies the <see cref="SelectedFilterCategory"/> property.
		/// </summary>
		public static readonly StyledProperty<string?> SelectedFilterCategoryProperty = AvaloniaProperty.Register<BarMenuGallery, string?>(
			nameof(SelectedFilterCategory),
			defaultBindingMode: BindingMode.TwoWay);

		/// <summary>
		/// Identifies the <see cref="UseMenuItemAppearance"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> UseMenuItemAppearanceProperty = AvaloniaProperty.Register<BarMenuGallery, bool>(
			nameof(UseMenuItemAppearance));

		/// <summary>
		/// Identifies the <see cref="UseMenuItemIndent"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> UseMenuItemIndentProperty = AvaloniaProperty.Register<BarMenuGallery, bool>(
			nameof(UseMenuItemIndent));

		/// <summary>
		/// Records the content template that the item template selector applied to a container.
		/// </summary>
		private static readonly AttachedProperty<IDataTemplate?> SelectorContentTemplateProperty = AvaloniaProperty.RegisterAttached<BarMenuGallery, Control, IDataTemplate?>(
			"SelectorContentTemplate");

		private BarMenuGalleryFilterButton filterButton = null!;
		private bool isFilterButtonVisible;
		private IEnumerable itemsSource = null!;
		private DelegateCommand<string>? selectFilterCategoryCommand;
		private BarMenuGalleryResizablePanel? resizablePanel;

		/// <summary>
		/// Gets or sets the maximum width of the menu items surrounding the gallery.
		/// </summary>
		internal double? SurroundingMenuItemMaxWidth { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes static members of the <see cref="BarMenuGallery"/> class.
		/// </summary>
		static BarMenuGallery() {
			BarControlService.IsMenuControlProperty.OverrideDefaultValue<BarMenuGallery>(true);
			// Coercion is how ItemsSource gets replaced by the grouped projection; any property
			// that changes categorizing or filtering must call CoerceValue on ItemsSource to
			// rebuild it.
			ItemsControl.ItemsSourceProperty.OverrideMetadata<BarMenuGallery>(new StyledPropertyMetadata<IEnumerable>(coerce: (o, v) => ((BarMenuGallery)o).GetItemsSource(v)));

			AreSurroundingSeparatorsAllowedProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnAreSurroundingSeparatorsAllowedChanged());
			CanCategorizeProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnCanCategorizeChanged());
			CanFilterProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnCanFilterChanged());
			// A CategoryHeaderTemplate change is coerced again so that a null value falls back to
			// DefaultCategoryHeaderTemplate.
			CategoryHeaderTemplateProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => {
				x.CoerceValue(BarMenuGallery.CategoryHeaderTemplateProperty);
			});
			// A change to the default is pushed through by coercing CategoryHeaderTemplate, which
			// picks it up while that property is null.
			DefaultCategoryHeaderTemplateProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => {
				x.CoerceValue(BarMenuGallery.CategoryHeaderTemplateProperty);
			});
			ItemTemplateSelectorProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnItemTemplateSelectorChanged());
			MaxColumnCountProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnMaxColumnCountChanged());
			MinColumnCountProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnMinColumnCountChanged());
			SelectedFilterCategoryProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnSelectedFilterCategoryChanged());
			UseMenuItemAppearanceProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnUseMenuItemAppearanceChanged());
			UseMenuItemIndentProperty.Changed.AddClassHandler<BarMenuGallery>((x, e) => x.OnUseMenuItemIndentChanged());

			// Scrolling moves the items host, so this control is redrawn to keep what Render draws
			// for that panel aligned with it.
			ScrollViewer.ScrollChangedEvent.AddClassHandler<BarMenuGallery>(static (c, e) => c.InvalidateVisual());
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BarMenuGallery"/> class.
		/// </summary>
		public BarMenuGallery() => this.CoerceValue(ItemsControl.ItemsSourceProperty);

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the <see cref="BarMenuGalleryFilterButton"/> instance.
		/// </summary>
		internal BarMenuGalleryFilterButton FilterButton {
			get => this.filterButton;
			set {
				// Handlers are moved only when the button actually changes, which keeps them from
				// being attached twice to the same instance.
				if (this.filterButton == value)
					return;

				if (this.filterButton is not null) {
					this.filterButton.Opening -= this.FilterButton_Opening;
					this.filterButton.Closed -= this.FilterButton_Closed;
				}

				this.filterButton = value;

				// With a null button no handlers are attached; UpdateSelectedCategoryName then
				// returns early.
				if (this.filterButton is not null) {
					this.filterButton.Closed += this.FilterButton_Closed;
					this.filterButton.Opening += this.FilterButton_Opening;
				}

				// Ensure label updated
				this.UpdateSelectedCategoryName();
			}
		}

		/// <summary>
		/// Gets a value indicating whether the user resized the gallery, so that its panels keep the requested width.
		/// </summary>
		internal bool HasRequestedSize => this.resizablePanel?.RequestedSize.HasValue == true;

		/// <summary>
		/// Gets a <see cref="bool"/> value indicating whether this gallery is categorizing.
		/// </summary>
		internal bool IsCategorizing => this.CanCategorize && (this.itemsSource is ICollectionView collectionView) && collectionView.HasGroups;

		/// <summary>
		/// Gets or sets a <see cref="bool"/> value indicating whether separators surrounding the gallery are allowed.
		/// </summary>
		public bool AreSurroundingSeparatorsAllowed {
			get => this.GetValue(AreSurroundingSeparatorsAllowedProperty);
			set => this.SetValue(AreSurroundingSeparatorsAllowedProperty, value);
		}

		/// <summary>
		/// Gets or sets a <see cref="bool"/> value indicating whether the gallery can categorize its items.
		/// </summary>
		public bool CanCategorize {
			get => this.GetValue(CanCategorizeProperty);
			set => this.SetValue(CanCategorizeProperty, value);
		}

		/// <summary>
		/// Gets or sets a <see cref="bool"/> value indicating whether the gallery supports a filter dropdown.
		/// </summary>
		public bool CanFilter {
			get => this.GetValue(CanFilterProperty);
			set => this.SetValue(CanFilterProperty, value);
		}

		/// <summary>
		/// Gets or sets the theme to apply to the category containers.
		/// </summary>
		public ControlTheme? CategoryContainerTheme {
			get => this.GetValue(CategoryContainerThemeProperty);
			set => this.SetValue(CategoryContainerThemeProperty, value);
		}

		/// <summary>
		/// Gets or sets the template that displays category headers.
		/// </summary>
		public IDataTemplate? CategoryHeaderTemplate {
			get => this.GetValue(CategoryHeaderTemplateProperty);
			set => this.SetValue(CategoryHeaderTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets the default template that displays category headers.
		/// </summary>
		public IDataTemplate? DefaultCategoryHeaderTemplate {
			get => this.GetValue(DefaultCategoryHeaderTemplateProperty);
			set => this.SetValue(DefaultCategoryHeaderTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets a <see cref="bool"/> value indicating whether to show a header for each category.
		/// </summary>
		public bool HasCategoryHeaders {
			get => this.GetValue(HasCategoryHeadersProperty);
			set => this.SetValue(HasCategoryHeadersProperty, value);
		}

		/// <summary>
		/// Gets a <see cref="bool"/> value indicating whether the filter button is visible.
		/// </summary>
		public bool IsFilterButtonVisible {
			get => this.isFilterButtonVisible;
			private set => this.SetAndRaise(IsFilterButtonVisibleProperty, ref this.isFilterButtonVisible, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="IDataTemplateSelector"/> used to determine which item template to use for a data object.
		/// </summary>
		public IDataTemplateSelector? ItemTemplateSelector {
			get => this.GetValue(ItemTemplateSelectorProperty);
			set => this.SetValue(ItemTemplateSelectorProperty, value);
		}

		/// <summary>
		/// Gets or sets the maximum possible number of item columns in the gallery.
		/// </summary>
		public int MaxColumnCount {
			get => this.GetValue(MaxColumnCountProperty);
			set => this.SetValue(MaxColumnCountProperty, value);
		}

		/// <summary>
		/// Gets or sets the minimum possible number of item columns in the gallery.
		/// </summary>
		public int MinColumnCount {
			get => this.GetValue(MinColumnCountProperty);
			set => this.SetValue(MinColumnCountProperty, value);
		}

		/// <summary>
		/// Gets or sets how this gallery responds to an edge drag.
		/// </summary>
		public ControlResizeMode ResizeMode {
			get => this.GetValue(ResizeModeProperty);
			set => this.SetValue(ResizeModeProperty, value);
		}

		/// <summary>
		/// Gets or sets the category by which to filter.
		/// </summary>
		public string? SelectedFilterCategory {
			get => this.GetValue(SelectedFilterCategoryProperty);
			set => this.SetValue(SelectedFilterCategoryProperty, value);
		}

		/// <summary>
		/// Gets an <see cref="ICommand"/> that can be executed to select a filter category.
		/// </summary>
		public ICommand SelectFilterCategoryCommand
			=> this.selectFilterCategoryCommand ??= new DelegateCommand<string>(this.SelectFilterCategoryCommand_Execute);

		/// <summary>
		/// Gets or sets whether to show the theme <c>MenuItem</c> style to all child <c>GalleryItem</c> instances (versus the default <c>GalleryItem</c> style).
		/// </summary>
		public bool UseMenuItemAppearance {
			get => this.GetValue(UseMenuItemAppearanceProperty);
			set => this.SetValue(UseMenuItemAppearanceProperty, value);
		}

		/// <summary>
		/// Gets or sets whether gallery items should indent by an image width.
		/// </summary>
		public bool UseMenuItemIndent {
			get => this.GetValue(UseMenuItemIndentProperty);
			set => this.SetValue(UseMenuItemIndentProperty, value);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Applies a requested resize delta from edge dragging.
		/// </summary>
		/// <param name="horizontalDelta">The horizontal delta since the last applied drag resize delta.</param>
		/// <param name="verticalDelta">The vertical delta since the last applied drag resize delta.</param>
		void IDragResizableControl.ApplyDragResizeDelta(double horizontalDelta, double verticalDelta) {
			// Deltas accumulate onto RequestedSize when one exists; otherwise the current Bounds
			// are the starting size. Example: a 200x100 panel dragged by +30,-120 requests 230x0,
			// because each dimension is clamped at 0.
			var panel = this.resizablePanel;

			// Apply final size
			if (panel is not null) {
				Size? desiredSize;
				if (panel.RequestedSize.HasValue)
					desiredSize = new Size(Math.Max(0, panel.RequestedSize.Value.Width + horizontalDelta), Math.Max(0, panel.RequestedSize.Value.Height + verticalDelta));
				else if (panel.Bounds.Width > 0 && panel.Bounds.Height > 0)
					desiredSize = new Size(Math.Max(0, panel.Bounds.Width + horizontalDelta), Math.Max(0, panel.Bounds.Height + verticalDelta));
				else
					desiredSize = null;

				// Before the first layout, with no requested size and empty bounds, the drag is
				// ignored rather than growing from zero.
				if (desiredSize.HasValue) {
					panel.RequestedSize = desiredSize;
					// Measure is invalidated up to the hosting flyout presenter so the popup takes
					// the new size.
					panel.InvalidateMeasureForVisualAncestorPath<BarMenuFlyoutPresenter>();
				}
			}
		}

		/// <summary>
		/// Returns the <see cref="DefaultCategoryHeaderTemplate"/> if the specified template is <see langword="null"/>.
		/// </summary>
		/// <param name="template">The <see cref="IDataTemplate"/> to evaluate.</param>
		/// <returns>
		/// The <see cref="DefaultCategoryHeaderTemplate"/> if the specified template is <see langword="null"/>, otherwise the
		/// specified <see cref="IDataTemplate"/> if not <see langword="null"/>.
		/// </returns>
		private IDataTemplate? GetCategoryHeaderTemplate(IDataTemplate? template) => template is null ? DefaultCategoryHeaderTemplate : template;

		/// <summary>
		/// Gets an <see cref="IEnumerable"/> that represents the <see cref="ItemsControl.ItemsSource"/>.
		/// </summary>
		/// <param name="value">The value to set.</param>
		/// <returns>An <see cref="IEnumerable"/> that represents the <see cref="ItemsControl.ItemsSource"/>.</returns>
		private IEnumerable? GetItemsSource(IEnumerable? value) {
			// The raw source is stored before any projection, so IsCategorizing, filtering and the
			// filter drop-down always inspect the original ICollectionView, never the flattened
			// GroupItemUnionEnumerable returned below.
			this.itemsSource = value!;

			// Only a grouped ICollectionView is flattened; any other source, or one seen while
			// CanCategorize is false, is passed through unchanged and shown as plain items.
			if (this.IsCategorizing && value is ICollectionView collectionView) {
				// The filter is attached or detached on every coercion, so toggling CanFilter
				// takes effect as soon as ItemsSource is coerced again.
				collectionView.Filter = this.CanFilter ? this.OnFilterIsMatch : null;
				// The control receives the items of every group in group order rather than the
				// groups themselves, so no CollectionViewGroup containers are produced on this
				// path.
				value = new GroupItemUnionEnumerable(collectionView);
			}

			// Visibility depends on the categorizing and filter state that was just updated, so it
			// is recomputed on every coercion.
			this.UpdateIsFilterButtonVisible();

			return value;
		}

		/// <summary>
		/// Gets the minimum width requested by the popup content host that contains this gallery.
		/// </summary>
		/// <returns>The requested minimum width, or <c>0</c> if there is no popup content host.</returns>
		private double GetPopupContentHostMinWidth()
			=> this.FindAncestorOfType<ResizablePopupContentHost>()?.RequestedMinWidth ?? 0d;

		/// <summary>
		/// Gets the resolved minimum width of the gallery.
		/// </summary>
		/// <returns>The resolved minimum width of the gallery.</returns>
		internal double GetResolvedGalleryMinWidth() {
			var hostMinWidth = this.GetPopupContentHostMinWidth();
			var surroundingWidth = this.SurroundingMenuItemMaxWidth.GetValueOrDefault();
			var parentGalleryWidth = (ItemsControl.ItemsControlFromItemContainer(this) as BarPopupButtonBase)?.ParentGalleryMinWidth ?? 0;
			// The gallery is at least as wide as the widest of the popup host's minimum, the
			// surrounding menu items and the ribbon gallery whose More button shows it. Example: a
			// host minimum of 120 and items of 180 give 180.
			return Math.Max(Math.Max(hostMinWidth, surroundingWidth), parentGalleryWidth);
		}

		/// <summary>
		/// Refreshes the selected category name label.
		/// </summary>
		private void UpdateSelectedCategoryName() {
			if (this.FilterButton is null)
				return;

			// A null or empty category shows the localized "All" text.
			var label = !string.IsNullOrEmpty(this.SelectedFilterCategory)
				? this.SelectedFilterCategory
				: SR.GetString(SRName.UIRibbonMenuItemAllFilterText);
			this.FilterButton.Label = label;
		}

		/// <summary>
		/// Creates a new menu item for the given category name or null.
		/// </summary>
		/// <param name="category">The category name to build from or null.</param>
		/// <returns>A new menu item for the given category name or null.</returns>
		private BarMenuItem GetCategoryMenuItem(string? category) {
			var label = category ?? SR.GetString(SRName.UIRibbonMenuItemAllFilterText);
			// The "All" entry passes a null parameter and is checked only while no category is
			// selected; a named entry is checked on an exact, case-sensitive match.
			var item = MenuHelper.CreateBarMenuItem(null, label, this.SelectFilterCategoryCommand, category, category?.Equals(this.SelectedFilterCategory) ?? this.SelectedFilterCategory == null);
			// The menu stays open on click; SelectFilterCategoryCommand_Execute closes the
			// drop-down itself.
			item.StaysOpenOnClick = true;
			return item;
		}

		/// <summary>
		/// Gets a <see cref="BarMenuGalleryPanel"/> instance that represents the <see cref="ItemsControl.ItemsPanel"/>.
		/// </summary>
		/// <returns>A <see cref="BarMenuGalleryPanel"/> instance that represents the <see cref="ItemsControl.ItemsPanel"/>.</returns>
		private BarMenuGalleryPanel? GetItemsHostPanel() => this.ItemsPanelRoot as BarMenuGalleryPanel;

		/// <summary>
		/// Invalidates the layout for any items host panels.
		/// </summary>
		internal void InvalidateItemsHostPanelLayouts() {
			var panels = this.GetVisualDescendants().OfType<BarMenuGalleryPanel>();
			foreach (var gallery in panels)
				gallery.InvalidateMeasureForVisualAncestorPath<BarMenuGallery>();

			// The parent BarMenuPanel is also remeasured, because column changes alter the width
			// the gallery requests.
			if (this.GetVisualParent() is BarMenuPanel galleryPanel)
				galleryPanel.InvalidateMeasure();
		}

		/// <summary>
		/// Called when the <see cref="AreSurroundingSeparatorsAllowed"/> property has changed.
		/// </summary>
		private void OnAreSurroundingSeparatorsAllowedChanged() {
			this.InvalidateMeasureForVisualAncestorPath<BarMenuPanel>();
			this.EvaluateItemsHostAppearance();
		}

		/// <summary>
		/// Called when the <see cref="CanCategorize"/> property has changed.
		/// </summary>
		private void OnCanCategorizeChanged() {
			this.CoerceValue(ItemsControl.ItemsSourceProperty);
			this.UpdateIsFilterButtonVisible();
		}

		/// <summary>
		/// Called when the <see cref="CanFilter"/> property has changed.
		/// </summary>
		private void OnCanFilterChanged() {
			this.CoerceValue(ItemsControl.ItemsSourceProperty);
			this.UpdateIsFilterButtonVisible();
		}

		/// <summary>
		/// Called when the <see cref="ItemTemplateSelector"/> property has changed.
		/// </summary>
		private void OnItemTemplateSelectorChanged() => this.RefreshAllItemTemplates();

		/// <summary>
		/// Called when the <see cref="MaxColumnCount"/> property has changed.
		/// </summary>
		private void OnMaxColumnCountChanged() {
			this.InvalidateItemsHostPanelLayouts();
			this.EvaluateItemsHostAppearance();
		}

		/// <summary>
		/// Called when the <see cref="MinColumnCount"/> property has changed.
		/// </summary>
		private void OnMinColumnCountChanged() => this.InvalidateItemsHostPanelLayouts();

		/// <summary>
		/// Called when the <see cref="SelectedFilterCategory"/> property has changed.
		/// </summary>
		private void OnSelectedFilterCategoryChanged() {
			this.UpdateSelectedCategoryName();

			// Refresh is needed only when a filter is attached; coercing again rebuilds the
			// flattened projection from the refreshed groups.
			if (this.CanFilter && this.itemsSource is ICollectionView collectionView && collectionView.HasFilter) {
				collectionView.Refresh();
				this.CoerceValue(ItemsControl.ItemsSourceProperty);
			}
		}

		/// <summary>
		/// Called when the <see cref="UseMenuItemAppearance"/> property has changed.
		/// </summary>
		private void OnUseMenuItemAppearanceChanged() {
			BarsHelper.TransferPropertyValueToItemsControlChildren<BarGalleryItem>(this, BarGalleryItem.UseMenuItemAppearanceProperty, _ => this.UseMenuItemAppearance);
			this.EvaluateItemsHostAppearance();
		}

		/// <summary>
		/// Called when the <see cref="UseMenuItemIndent"/> property has changed.
		/// </summary>
		private void OnUseMenuItemIndentChanged() => this.InvalidateItemsHostPanelLayouts();

		/// <summary>
		/// Evaluates the "no-padding" pseudoclass on the items host panel.
		/// </summary>
		private void EvaluateItemsHostAppearance() => PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":no-padding", this.MaxColumnCount == 1 || !this.AreSurroundingSeparatorsAllowed || this.UseMenuItemAppearance);

		/// <summary>
		/// Gets whether the filter button should be shown, which requires <see cref="CanFilter"/>, categorizing,
		/// and a filtered <see cref="ICollectionView"/>.
		/// </summary>
		/// <returns><see langword="true"/> if the filter button should be shown; otherwise, <see langword="false"/>.</returns>
		private bool ShouldShowFilterButton() => this.CanFilter && this.IsCategorizing && this.itemsSource is ICollectionView { HasFilter: true };

		/// <inheritdoc/>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) =>
			item is CollectionViewGroup ? new BarMenuGalleryGroupItem() : base.CreateContainerForItemOverride(item, index, recycleKey);

		/// <inheritdoc/>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
			base.OnApplyTemplate(e);

			// The filter button part is expected in the template; assigning through the property
			// moves the event handlers and refreshes the label.
			this.FilterButton = e.NameScope.Find<BarMenuGalleryFilterButton>("PART_FilterButton")!;
			this.resizablePanel = e.NameScope.Find<BarMenuGalleryResizablePanel>("PART_ResizablePanel");
		}

		/// <inheritdoc/>
		protected override AutomationPeer OnCreateAutomationPeer() => new BarMenuGalleryAutomationPeer(this);

		/// <inheritdoc/>
		protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
			// The drag-resized size is discarded when the gallery is detached, so it opens at its
			// natural size next time.
			this.ResizeItemsHostPanelLayouts();

			base.OnDetachedFromVisualTree(e);
		}

		/// <inheritdoc/>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
			// The appearance is passed on before the base prepares the container, so the item is
			// styled when its template is applied.
			BarsHelper.TransferPropertyValueToControlChild<BarGalleryItem>(container, BarGalleryItem.UseMenuItemAppearanceProperty, this.UseMenuItemAppearance);

			base.PrepareContainerForItemOverride(container, item, index);

			// Group containers receive their header, their group's items and the category theme
			// instead of an item template.
			if (container is GroupItem groupItem && item is CollectionViewGroup collectionViewGroup) {
				groupItem.Header = collectionViewGroup.Name;
				groupItem.ItemsSource = collectionViewGroup.Items;
				groupItem.Theme = this.CategoryContainerTheme;
			}
			else
				SetupContainerContentTemplate(this, container, item);
		}

		/// <inheritdoc/>
		public override void Render(DrawingContext context) {
			base.Render(context);

			if (this.GetItemsHostPanel() is not { } itemsHostPanel)
				return;

			if (itemsHostPanel is IRenderingControl renderControl) {
				if (itemsHostPanel.TransformToVisual(this) is { } transform) {
					// The items host's own drawing is done in this control's coordinate space, so
					// it is shifted by the panel's transform relative to this control.
					using (context.PushTransform(transform))
						renderControl.Render(context);
				}
			}
		}

		/// <summary>
		/// Called when the <see cref="SelectFilterCategoryCommand"/> is invoked.
		/// </summary>
		/// <param name="value">The associated command parameter value.</param>
		private void SelectFilterCategoryCommand_Execute(string? value) {
			// An empty string parameter is treated the same as null, meaning all categories.
			this.SelectedFilterCategory = value == string.Empty ? null : value;

			// Close flyout when user selects a filter category
			if (this.FilterButton?.IsOpen == true)
				this.FilterButton.Close();
		}

		/// <summary>
		/// Called when the filter drop-down is closed.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event arguments.</param>
		private void FilterButton_Closed(object? sender, RoutedEventArgs e) {
			if (this.FilterButton is null)
				return;

			// The category entries are rebuilt on every opening, so they are cleared on close to
			// avoid keeping stale items.
			this.FilterButton.Items.Clear();
		}

		/// <summary>
		/// Called when the filter drop-down is opening.  Creates the list of categories available in the filter.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event arguments.</param>
		private void FilterButton_Opening(object? sender, CancelRoutedEventArgs e) {
			if (this.FilterButton is null)
				return;

			if (this.itemsSource is not ICollectionView collectionView || !collectionView.HasGroups)
				return;

			// Unnamed groups are left out; with no named groups the drop-down opens with whatever
			// items it already holds.
			var groupNames = collectionView.GetGroupNames(true)
										   .Where(static x => !string.IsNullOrEmpty(x));
			if (groupNames is null || !groupNames.Any())
				return;

			// Entries are cleared again before rebuilding, in case Closed did not run between
			// openings.
			this.FilterButton.Items.Clear();

			// Add "All" option to handle deselect
			this.FilterButton.Items.Add(this.GetCategoryMenuItem(null));

			// Categories are sorted by name after the fixed "All" entry, whatever the group order
			// in the view.
			foreach (var name in groupNames.OrderBy(static x => x))
				this.FilterButton.Items.Add(this.GetCategoryMenuItem(name));
		}

		/// <summary>
		/// Called to determine whether to include the item in the collection view.
		/// </summary>
		/// <param name="value">A value.</param>
		/// <returns><see langword="true"/> if the value is included; otherwise, <see langword="false"/>.</returns>
		private bool OnFilterIsMatch(object value) {
			var category = this.SelectedFilterCategory;

			if (string.IsNullOrEmpty(category))
				return true;

			// A view with no groups has no categories to match, so every item passes.
			if (this.itemsSource is not ICollectionView { HasGroups: true } groupedCollectionView)
				return true;

			// Matching ignores case here, while the check mark in GetCategoryMenuItem is
			// case-sensitive.
			return String.Compare(groupedCollectionView.ResolveGroupName(value), category, StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>
		/// Sets item container content templates from the item template selector, if possible.
		/// </summary>
		private void RefreshAllItemTemplates() {
			// Groups are skipped because their own containers apply templates to their children
			// when those are prepared.
			for (var index = this.Items.Count - 1; index >= 0; index--) {
				var container = this.ContainerFromIndex(index);
				var item = this.Items[index];
				if (container is GroupItem && item is CollectionViewGroup)
					continue;

				SetupContainerContentTemplate(this, container, item);
			}
		}

		/// <summary>
		/// Invalidates the measure of any items host panels and resets the requested size of the resizable panel.
		/// </summary>
		private void ResizeItemsHostPanelLayouts() {
			foreach (var panel in this.GetVisualDescendants().OfType<BarMenuGalleryPanel>())
				panel.InvalidateMeasure();

			this.resizablePanel?.ResetRequestedSize();
		}

		/// <summary>
		/// Updates the <see cref="IsFilterButtonVisible"/> value.
		/// </summary>
		private void UpdateIsFilterButtonVisible() => this.IsFilterButtonVisible = this.ShouldShowFilterButton();

		/// <summary>
		/// Applies the content template chosen by the gallery's <see cref="ItemTemplateSelector"/> to a container,
		/// unless the container has a content template set other than by the selector.
		/// </summary>
		/// <param name="gallery">The owning gallery, if any.</param>
		/// <param name="container">The item container.</param>
		/// <param name="item">The item.</param>
		private static void SetupContainerContentTemplate(BarMenuGallery? gallery, Control? container, object? item) {
			// An item that is its own container already has its content and gets no template.
			if (ReferenceEquals(container, item))
				return;

			if (container is not ContentControl contentControl)
				return;

			// A template set explicitly on the container takes precedence over the selector.
			var selectorTemplate = contentControl.GetValue(SelectorContentTemplateProperty);
			if (contentControl.IsSet(ContentControl.ContentTemplateProperty)
				&& (selectorTemplate is null || !ReferenceEquals(contentControl.ContentTemplate, selectorTemplate)))
				return;

			var template = gallery?.ItemTemplateSelector?.SelectTemplate(item, container);
			if (template is not null) {
				contentControl.SetCurrentValue(ContentControl.ContentTemplateProperty, template);
				contentControl.SetValue(SelectorContentTemplateProperty, template);
			}
			else if (selectorTemplate is not null) {
				contentControl.ClearValue(ContentControl.ContentTemplateProperty);
				contentControl.ClearValue(SelectorContentTemplateProperty);
			}
		}

		/// <summary>
		/// Provides a projection of a <see cref="ICollectionView"/> that groups while enumerating.
		/// </summary>
		internal class GroupItemUnionEnumerable : IEnumerable {
			private readonly ICollectionView collectionView;

			/// <summary>
			/// Initializes a new instance of the <see cref="GroupItemUnionEnumerable"/> class.
			/// </summary>
			/// <param name="collectionView">The <see cref="ICollectionView"/>.</param>
			public GroupItemUnionEnumerable(ICollectionView collectionView) => this.collectionView = collectionView;

			/// <inheritdoc/>
			public IEnumerator GetEnumerator() {
				// Items are yielded group by group, so the order of the output follows the order
				// of the groups.
				foreach (var group in this.collectionView.Groups)
					foreach (var item in group.Items)
						yield return item!;
			}
		}

		/// <summary>
		/// Represents a <see cref="GroupItem"/> to use within a menu gallery.
		/// </summary>
		internal class BarMenuGalleryGroupItem : GroupItem {
			/// <summary>
			/// Creates or identifies the element that is used to display the given item.
			/// </summary>
			/// <returns>The element that is used to display the given item.</returns>
			/// <remarks>The item is given the necessary style to display itself properly.</remarks>
			protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
				// Outside a gallery the default container is used; inside one, a container
				// selector is tried first and BarGalleryItem is the fallback.
				if (this.FindAncestorOfType<BarMenuGallery>() is not { } barMenuGallery)
					return base.CreateContainerForItemOverride(item, index, recycleKey);

				// Attempt to use selector
				var result = BarControlService.GetItemContainerTemplateSelector(barMenuGallery) is { } selector
					? BarsHelper.CreateItemsControlContainer(selector, barMenuGallery, item)
					: null;

				result ??= new BarGalleryItem();

				return result;
			}

			/// <summary>
			/// Prepares the specified element to display the specified item.
			/// </summary>
			/// <param name="container">Element used to display the specified item.</param>
			/// <param name="item">Specified item.</param>
			/// <param name="index">Specified index.</param>
			/// <remarks>
			/// Applies a content template to the element based on the <see cref="BarMenuGallery.ItemTemplateSelector"/> property value.
			/// </remarks>
			protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
				base.PrepareContainerForItemOverride(container, item, index);

				SetupContainerContentTemplate(this.FindAncestorOfType<BarMenuGallery>(), container, item);
			}
		}

		#endregion
	}
}
