using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Represents a collapsible tab that is displayed in a <see cref="RibbonTabControl" /> above and managed in conjunction with a ribbon groups panel.
	/// </summary>
	[TemplatePart(Name = "PART_OverflowButton", Type = typeof(RibbonTabItemOverflowButton))]
	[TemplatePart(
		Name = "PART_OverflowPresenter",
		Type = typeof(ScrollableOverflowPresenter)
	)]
	public class RibbonTabItem : ItemsControl, IVariantSizeItemContainer, IOrientedElement, ISupportsCoerceLabel {

		/// <summary>
		/// Identifies the <see cref="ContextualTabGroup"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<RibbonContextualTabGroup?> ContextualTabGroupProperty = AvaloniaProperty.Register<RibbonTabItem, RibbonContextualTabGroup?>(nameof(ContextualTabGroup));

		/// <summary>
		/// Identifies the <see cref="ContextualTabGroupKey"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<string?> ContextualTabGroupKeyProperty = AvaloniaProperty.Register<RibbonTabItem, string?>(nameof(ContextualTabGroupKey));

		/// <summary>
		/// Identifies the <see cref="ControlVariants"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<VariantCollection?> ControlVariantsProperty = AvaloniaProperty.Register<RibbonTabItem, VariantCollection?>(nameof(ControlVariants));

		/// <summary>
		/// Identifies the <see cref="GroupLabelMode"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<RibbonGroupLabelMode> GroupLabelModeProperty = Bars.Ribbon.GroupLabelModeProperty.AddOwner<RibbonTabItem>();

		/// <summary>
		/// Identifies the <see cref="GroupVariants"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<VariantCollection?> GroupVariantsProperty = AvaloniaProperty.Register<RibbonTabItem, VariantCollection?>(nameof(GroupVariants));

		/// <summary>
		/// Identifies the <see cref="HeaderToolTip"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> HeaderToolTipProperty = AvaloniaProperty.Register<RibbonTabItem, object?>(nameof(HeaderToolTip));

		/// <summary>
		/// Identifies the <see cref="IsFirstTabInContextualTabGroup"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> IsFirstTabInContextualTabGroupProperty = AvaloniaProperty.Register<RibbonTabItem, bool>(nameof(IsFirstTabInContextualTabGroup), defaultValue: false);

		/// <summary>
		/// Identifies the <see cref="IsLastTabInContextualTabGroup"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> IsLastTabInContextualTabGroupProperty = AvaloniaProperty.Register<RibbonTabItem, bool>(nameof(IsLastTabInContextualTabGroup), defaultValue: false);

		/// <summary>
		/// Identifies the <see cref="IsOverflowButtonVisible"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> IsOverflowButtonVisibleProperty = AvaloniaProperty.Register<RibbonTabItem, bool>(nameof(IsOverflowButtonVisible), defaultValue: false);

		/// <summary>
		/// Identifies the <see cref="IsSelected"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> IsSelectedProperty = global::Avalonia.Controls.Primitives.SelectingItemsControl.IsSelectedProperty.AddOwner<RibbonTabItem>();

		/// <summary>
		/// Identifies the <see cref="Key"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<string?> KeyProperty = BarControlService.KeyProperty.AddOwner<RibbonTabItem>();

		/// <summary>
		/// Identifies the <see cref="KeyTipText"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<string?> KeyTipTextProperty = AvaloniaProperty.Register<RibbonTabItem, string?>(nameof(KeyTipText), validate: KeyTipService.ValidateKeyTipTextPropertyValue);

		/// <summary>
		/// Identifies the <see cref="Label"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty.AddOwner<RibbonTabItem>();

		/// <summary>
		/// Identifies the <see cref="LayoutMode"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<RibbonLayoutMode> LayoutModeProperty = Bars.Ribbon.LayoutModeProperty.AddOwner<RibbonTabItem>();

		/// <summary>
		/// Identifies the <see cref="OverflowButtonToolTip"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> OverflowButtonToolTipProperty = AvaloniaProperty.Register<RibbonTabItem, object?>(nameof(OverflowButtonToolTip), SR.GetString(SRName.UIRibbonTabItemOverflowButtonText));

		/// <summary>
		/// Identifies the <see cref="Ribbon"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<Primitives.IRootBarControl?> RibbonProperty = BarControlService.RootBarControlProperty.AddOwner<RibbonTabItem>();

		/// <summary>
		/// Identifies the <see cref="Title"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<string?> TitleProperty = BarControlService.TitleProperty.AddOwner<RibbonTabItem>();

		#region Private Members

		private VariantSizeItemContainerHelper? variantSizeHelper;

		#endregion

		#region Static Constructor

		/// <summary>
		/// Initializes static members of the <see cref="RibbonTabItem"/> class.
		/// </summary>
		static RibbonTabItem() {
			// Handlers
			IsVisibleProperty.OverrideMetadata<RibbonTabItem>(new StyledPropertyMetadata<bool>(
				coerce: (o, value) => (o as RibbonTabItem)?.ContextualTabGroup?.IsVisible ?? value
			));
			// Each tab is a key tip boundary by default, unless a style or a local value changes
			// it.
			KeyTipService.IsKeyTipBoundaryProperty.OverrideDefaultValue<RibbonTabItem>(true);

			// Observers/Listeners
			ContextualTabGroupKeyProperty.Changed.AddClassHandler<RibbonTabItem>((x, _) => {
				// Without a ribbon this does nothing. In that case the group is resolved later,
				// when the Ribbon property changes.
				x.Ribbon?.RequestUpdateContextualTabGroups();
			});
			ContextualTabGroupProperty.Changed.AddClassHandler<RibbonTabItem>((x, _) => {
				// The IsVisible coercion copies the contextual group's IsVisible whenever a group
				// is set, and the local value is ignored. Re-coercing here makes the tab pick up a
				// new group's visibility, or return to its own value when the group is cleared.
				x.CoerceValue(IsVisibleProperty);
			});
			ControlVariantsProperty.Changed.AddClassHandler<RibbonTabItem>((x, _) => {
				// Variant changes made before the control loads are not acted on here. The
				// helper's cache is built lazily and is only measured after load.
				x.InvalidateVariantsIfLoaded();
			});
			GroupVariantsProperty.Changed.AddClassHandler<RibbonTabItem>((x, _) => {
				x.InvalidateVariantsIfLoaded();
			});
			IsSelectedProperty.Changed.AddClassHandler<RibbonTabItem>((x, _) => x.OnIsSelectedChanged());
			// Hiding the tab, for example when its contextual group hides, moves the selection to
			// the first tab so a hidden tab does not stay selected.
			IsVisibleProperty.Changed.AddClassHandler<RibbonTabItem>((x, _) => x.OnIsVisibleChanged());
			LayoutModeProperty.Changed.AddClassHandler<RibbonTabItem>((x, _) => {
				// A layout mode change also switches which variant collection and which item set
				// the helper sees, so cached sizes are no longer valid.
				x.InvalidateVariantsIfLoaded();
			});
			RibbonProperty.Changed.AddClassHandler<RibbonTabItem>((x, _) => x.OnRibbonChanged());
		}

		#endregion

		#region Constructors

		public RibbonTabItem() {
			// The license is checked every time a tab is constructed.
			AssemblyInfo.Instance.ValidateLicense(this);
		}

		#endregion

		#region IOrientedElement Interface Implementation

		/// <summary>
		/// Tabs always lay out their content horizontally.
		/// </summary>
		Orientation IOrientedElement.Orientation => Orientation.Horizontal;

		#endregion

		#region IVariantSizeItemContainer Interface Implementation

		/// <summary>
		/// Gets or sets a value indicating whether this item container has at least one item that could not be
		/// displayed under the current orientation or size constraints.
		/// </summary>
		bool IVariantSizeItemContainer.HasOverflowedItems {
			// The sizing helper reports overflow through this property, so setting it shows or
			// hides the overflow button directly.
			get => IsOverflowButtonVisible;
			set => IsOverflowButtonVisible = value;
		}

		/// <summary>
		/// Gets the child <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.Bars.IVariantSizeItem" /> instances.
		/// </summary>
		IEnumerable<IVariantSizeItem> IVariantSizeItemContainer.Items {
			get {
				// In Simplified mode each group is yielded first and then its contained items, so
				// single controls can be sized too. Other modes yield only the groups. Indexes
				// whose container is not a RibbonGroup are skipped, as are null contained items.
				// The variants used here follow the same rule: GroupVariants outside Simplified
				// mode, ControlVariants in it.
				var isSimplified = (LayoutMode == RibbonLayoutMode.Simplified);
				for (var index = 0; index < Items.Count; index++) {
					if (ContainerFromIndex(index) is RibbonGroup ribbonGroup) {
						yield return ribbonGroup;

						if (isSimplified) {
							foreach (var item in ribbonGroup.GetContainedVariantSizeItems()) {
								if (item != null)
									yield return item;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets a collection of available variants.
		/// </summary>
		IEnumerable<IVariant> IVariantSizeItemContainer.Variants => (LayoutMode != RibbonLayoutMode.Simplified) ? GroupVariants : ControlVariants;

		/// <summary>
		/// Applies the specified available size to calculate the variant to use.
		/// </summary>
		/// <param name="availableSize">The available size that the parent can give to the child.</param>
		/// <returns>
		/// The maximum size of the item.
		/// </returns>
		Size IVariantSizeItemContainer.ApplyVariantSizing(Size availableSize) => VariantSizeHelper.ApplyVariantSizing(availableSize);

		#endregion

		#region Protected Internal Properties

		/// <summary>
		/// Gets the panel that is currently hosting the items.
		/// </summary>
		internal RibbonTabItemPanel? ItemsHostPanel => ItemsPanelRoot as RibbonTabItemPanel;

		#endregion

		#region Private Properties

		/// <summary>
		/// Gets the overflow button.
		/// </summary>
		internal RibbonTabItemOverflowButton? OverflowButton { get; private set; }

		/// <summary>
		/// Gets the presenter through which the overflowed items can be scrolled.
		/// </summary>
		internal ScrollableOverflowPresenter? OverflowPresenter { get; private set; }

		/// <summary>
		/// Gets the <see cref="Ribbon"/>.
		/// </summary>
		private Ribbon? Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;

		#endregion

		#region Private Methods

		private void InvalidateMeasureNotify() {
			// ItemsHostPanel is assumed to be non-null here. Only InvalidateVariantsIfLoaded calls
			// this method, and only once the control is loaded, when the items panel is expected
			// to exist.
			ItemsHostPanel!.InvalidateMeasureForVisualAncestorPath<RibbonTabItem>(true);
		}

		/// <summary>
		/// Invalidates the cached variant sizing when the control is loaded.
		/// </summary>
		internal void InvalidateVariantsIfLoaded() {
			if (IsLoaded) {
				// The cache is cleared before the measure is invalidated, so the next measure pass
				// chooses a variant again instead of reusing the old one.
				VariantSizeHelper.InvalidateCache();
				InvalidateMeasureNotify();
			}
		}

		private void OnIsSelectedChanged() {
			if (this.Ribbon != null) {
				// The ribbon is notified at Loaded priority, after the current property change
				// finishes. The ribbon is read again inside the callback because it may have
				// changed or gone away while the call was queued. IsSelected is checked again
				// because the tab may have been deselected in the meantime. The callback does
				// nothing if the ribbon already has this tab as its selected tab, so a selection
				// the ribbon made itself is not reported back to it.
				Dispatcher.UIThread.InvokeAsync(
					() => {
						var ribbon = this.Ribbon;
						if (IsSelected && ribbon != null && ribbon.SelectedTabItem != this) {
							var tabHeader = ribbon.GetTabHeaderForTabItem(this);
							if (tabHeader != null)
								ribbon.NotifyTabHeaderSelected(tabHeader);
						}
					},
					DispatcherPriority.Loaded
				);
			}

			// This runs whether or not a ribbon is present. A deselected tab's animated panels
			// start from a reset state the next time the tab is shown.
			if (!IsSelected)
				ResetAnimatablePanelsAnimationState();
		}

		private void OnIsVisibleChanged() {
			if (!this.IsVisible && IsSelected)
				this.Ribbon?.SelectFirstTab();
		}

		/// <summary>
		/// Resolving a group from its key needs the ribbon, so the group is looked up again
		/// whenever the ribbon changes.
		/// </summary>
		private void OnRibbonChanged() => UpdateContextualTabGroupFromKey();

		/// <summary>
		/// Resets the animation state of any animatable panels contained within the tab item.
		/// </summary>
		internal void ResetAnimatablePanelsAnimationState() {
			// This walks every visual descendant on each call, and only AnimatedPanelBase
			// instances are reset.
			foreach (var panel in this.GetVisualDescendants().OfType<AnimatedPanelBase>())
				panel.ResetAnimationState();
		}

		/// <summary>
		/// Updates the <see cref="ContextualTabGroup"/> based on the value of the <see cref="ContextualTabGroupKey"/> property.
		/// </summary>
		internal void UpdateContextualTabGroupFromKey() {
			var contextualTabGroupKey = this.ContextualTabGroupKey;
			// A null or empty key always clears the group. A non-empty key with no ribbon also
			// leaves the group null.
			if (string.IsNullOrEmpty(contextualTabGroupKey))
				this.ContextualTabGroup = null;
			else
				this.ContextualTabGroup = this.Ribbon?.GetContextualTabGroup(contextualTabGroupKey);
		}

		#endregion

		#region Private Properties

		/// <summary>
		/// The helper is created on first use and then kept for the life of the tab.
		/// </summary>
		private VariantSizeItemContainerHelper VariantSizeHelper => variantSizeHelper ??= new(this);

		#endregion

		#region Protected Methods

		/// <summary>
		/// Clears the containers for the current items.
		/// </summary>
		/// <param name="container">The container to clear.</param>
		protected override void ClearContainerForItemOverride(Control container) {
			// The property list here must match the one in PrepareContainerForItemOverride, or a
			// recycled container keeps bindings that point at this tab.
			container.ClearCommonParentElementPropertyBindings([
				Bars.Ribbon.GroupLabelModeProperty,
				Bars.Ribbon.LayoutModeProperty
			]);
			base.ClearContainerForItemOverride(container);
		}

		/// <summary>
		/// Gets/sets the <see cref="RibbonContextualTabGroup"/> from which this tab originates.
		/// </summary>
		public RibbonContextualTabGroup? ContextualTabGroup {
			get => GetValue(ContextualTabGroupProperty);
			// The setter is private. This value only changes through
			// UpdateContextualTabGroupFromKey.
			private set => SetValue(ContextualTabGroupProperty, value);
		}

		/// <summary>
		/// Gets/sets the key used to identify the <see cref="RibbonContextualTabGroup"/> from which this tab originates.
		/// </summary>
		public string? ContextualTabGroupKey {
			get => GetValue(ContextualTabGroupKeyProperty);
			set => SetValue(ContextualTabGroupKeyProperty, value);
		}

		/// <summary>
		/// Gets/sets the <see cref="VariantCollection"/> that controls the layout of controls in <see cref="RibbonLayoutMode.Simplified"/> mode.
		/// </summary>
		public VariantCollection? ControlVariants {
			get => GetValue(ControlVariantsProperty);
			set => SetValue(ControlVariantsProperty, value);
		}

		/// <summary>
		/// Creates and returns a new container used to display any item in the control.
		/// </summary>
		/// <param name="item">The item the container will display.</param>
		/// <param name="index">The index of the item the container will display.</param>
		/// <param name="recycleKey">The recycle key generated by <see cref="Controls.ItemsControl.NeedsContainerOverride"/>.</param>
		/// <returns>
		/// The created container.
		/// </returns>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
			=> BarControlService.GetItemContainerTemplateSelector(this)?.CreateItemsControlContainer(this, item)
				?? new RibbonGroup();

		/// <summary>
		/// Gets/sets the label mode for all <see cref="RibbonGroup"/> controls owned by the tab.
		/// </summary>
		public RibbonGroupLabelMode GroupLabelMode {
			get => GetValue(GroupLabelModeProperty);
			// The setter is private. The property is Ribbon's GroupLabelModeProperty added as an
			// owner, so it shares that property's identity.
			private set => SetValue(GroupLabelModeProperty, value);
		}

		/// <summary>
		/// Gets/sets the <see cref="VariantCollection"/> that controls the layout of the groups.
		/// </summary>
		public VariantCollection? GroupVariants {
			get => GetValue(GroupVariantsProperty);
			set => SetValue(GroupVariantsProperty, value);
		}

		/// <summary>
		/// Gets/sets the contents of the tool tip for the item container.
		/// </summary>
		public object? HeaderToolTip {
			get => GetValue(HeaderToolTipProperty);
			set => SetValue(HeaderToolTipProperty, value);
		}

		/// <summary>
		/// Gets/sets a value indicating whether this is the first tab in its <see cref="ContextualTabGroup"/>.
		/// </summary>
		public bool IsFirstTabInContextualTabGroup {
			get => GetValue(IsFirstTabInContextualTabGroupProperty);
			// The setter is internal, so this flag cannot be set from outside the assembly.
			internal set => SetValue(IsFirstTabInContextualTabGroupProperty, value);
		}

		/// <summary>
		/// Gets/sets a value indicating whether this is the last tab in its <see cref="ContextualTabGroup"/>.
		/// </summary>
		public bool IsLastTabInContextualTabGroup {
			get => GetValue(IsLastTabInContextualTabGroupProperty);
			internal set => SetValue(IsLastTabInContextualTabGroupProperty, value);
		}

		/// <summary>
		/// Gets/sets a value indicating whether the overflow button is visible.
		/// </summary>
		public bool IsOverflowButtonVisible {
			get => GetValue(IsOverflowButtonVisibleProperty);
			// The setter is private. Outside the class this value changes only through
			// IVariantSizeItemContainer.HasOverflowedItems.
			private set => SetValue(IsOverflowButtonVisibleProperty, value);
		}

		/// <summary>
		/// Gets/sets a value indicating whether the tab item is selected.
		/// </summary>
		public bool IsSelected {
			get => GetValue(IsSelectedProperty);
			set => SetValue(IsSelectedProperty, value);
		}

		/// <summary>
		/// Gets/sets a unique key associated with the tab.
		/// </summary>
		public string? Key {
			get => GetValue(KeyProperty);
			set => SetValue(KeyProperty, value);
		}

		/// <summary>
		/// Gets/sets the case-insensitive key tip for the tab header.
		/// </summary>
		public string? KeyTipText {
			get => GetValue(KeyTipTextProperty);
			set => SetValue(KeyTipTextProperty, value);
		}

		/// <summary>
		/// Gets/sets the label that is displayed for the tab.
		/// </summary>
		public string? Label {
			get => GetValue(LabelProperty);
			set => SetValue(LabelProperty, value);
		}

		/// <summary>
		/// Gets/sets the layout mode for rendering groups on the tab.
		/// </summary>
		public RibbonLayoutMode LayoutMode {
			get => GetValue(LayoutModeProperty);
			// The setter is private. The property is Ribbon's LayoutModeProperty added as an
			// owner, and a change to it invalidates the cached variants.
			private set => SetValue(LayoutModeProperty, value);
		}

		/// <summary>
		/// Determines if the specified item requires a new container be prepared for it.
		/// </summary>
		/// <param name="item">The item to check.</param>
		/// <param name="index">The index of the item to check.</param>
		/// <param name="recycleKey">When this method returns, contains a recycle key that can be persisted and used in future calls to the method for the specified item.</param>
		/// <returns>
		/// <c>true</c> if the specified item requires a new container be prepared for it; otherwise <c>false</c>.
		/// </returns>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
			// A Visual item is used as its own container. Any other item gets a container created
			// by the template selector, or else a new RibbonGroup, under the default recycle key.
			if (item is not Visual) {
				recycleKey = DefaultRecycleKey;
				return true;
			}

			recycleKey = null;
			return false;
		}

		/// <summary>
		/// Occurs when the control is being templated (see <see cref="Controls.Control.OnApplyTemplate"/>).
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
			base.OnApplyTemplate(e);
			// Get requires both named parts to be in the template, so a template without either of
			// them fails here.
			this.OverflowButton = e.NameScope.Get<RibbonTabItemOverflowButton>("PART_OverflowButton");
			this.OverflowPresenter = e.NameScope.Get<ScrollableOverflowPresenter>("PART_OverflowPresenter");
		}

		/// <summary>
		/// When overridden in a derived class, returns class-specific instances of <see cref="AutomationPeer"/>.
		/// </summary>
		/// <returns>The class-specific <see cref="AutomationPeer"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() => new RibbonTabItemAutomationPeer(this);

		/// <summary>
		/// Gets/sets the contents of the tool tip for the <see cref="RibbonTabItemOverflowButton"/>.
		/// </summary>
		public object? OverflowButtonToolTip {
			get => GetValue(OverflowButtonToolTipProperty);
			set => SetValue(OverflowButtonToolTipProperty, value);
		}

		/// <summary>
		/// Prepares the specified element to display the specified item.
		/// </summary>
		/// <param name="container">The element that is used to display the specified item.</param>
		/// <param name="item">The item to display.</param>
		/// <param name="index">The index of the item to display.</param>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
			// Groups take their label mode and layout mode from the tab. The bindings are set up
			// before the base preparation runs.
			container.BindToCommonPropertiesFromParentElement(this, [
				Bars.Ribbon.GroupLabelModeProperty,
				Bars.Ribbon.LayoutModeProperty
			]);
			base.PrepareContainerForItemOverride(container, item, index);
		}

		/// <summary>
		/// Gets/sets the title of the tab.  It is unused in the default ribbon styles.
		/// </summary>
		public string? Title {
			get => GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		/// <summary>
		/// Returns the name of this <see cref="RibbonTabItem"/> to help differentiate from other controls when debugging.
		/// </summary>
		/// <returns>A string representation of this object.</returns>
		public override string ToString() => GetType().FullName + "[Label='" + this.Label + "']";

		#endregion
	}
}
