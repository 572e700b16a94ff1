using System;
using System.Collections.Generic;
using System.ComponentModel;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Represents a group of <see cref="RibbonControl"/>.
	/// </summary>
	[ToolboxItem(false)]
	public class RibbonMultiRowControlGroup : ItemsControl {
		
		/// <summary>
		/// Identifies the <see cref="LayoutMode"/> property.
		/// </summary>
		public static readonly StyledProperty<RibbonLayoutMode> LayoutModeProperty;
		/// <summary>
		/// Identifies the <see cref="SeparatorBrush"/> property.
		/// </summary>
		public static readonly StyledProperty<IBrush> SeparatorBrushProperty;
		/// <summary>
		/// Identifies the <see cref="ThreeRowItemSortOrder"/> property.
		/// </summary>
		public static readonly StyledProperty<ICollection<Int32>> ThreeRowItemSortOrderProperty;
		/// <summary>
		/// Identifies the <see cref="VariantSize"/> property.
		/// </summary>
		public static readonly StyledProperty<VariantSize> VariantSizeProperty;

		/// <summary>
		/// Initializes the <see cref="RibbonMultiRowControlGroup"/> class.
		/// </summary>
		static RibbonMultiRowControlGroup() {
			LayoutModeProperty = Ribbon.LayoutModeProperty.AddOwner<RibbonMultiRowControlGroup>();
			SeparatorBrushProperty = AvaloniaProperty.Register<RibbonMultiRowControlGroup, IBrush>(nameof(SeparatorBrush));
			ThreeRowItemSortOrderProperty = AvaloniaProperty.Register<RibbonMultiRowControlGroup, ICollection<Int32>>(nameof(ThreeRowItemSortOrder));
			// Defaults to Large, which PanelLayoutMode maps to the two-row layout.
			VariantSizeProperty = BarControlService.VariantSizeProperty.AddOwner<RibbonMultiRowControlGroup>(new StyledPropertyMetadata<VariantSize>(VariantSize.Large));

			// Affects render
			Visual.AffectsRender<RibbonMultiRowControlGroup>(SeparatorBrushProperty);

			// Config
			AvaloniaObjectExtensions.AddClassHandler<RibbonMultiRowControlGroup>(LayoutModeProperty.Changed, (x, e) => x.OnLayoutModeChanged());
			// Sort order and size change the arrangement, so the panel must be measured again.
			AvaloniaObjectExtensions.AddClassHandler<RibbonMultiRowControlGroup>(ThreeRowItemSortOrderProperty.Changed, (x, e) => x.InvalidatePanel());
			AvaloniaObjectExtensions.AddClassHandler<RibbonMultiRowControlGroup>(VariantSizeProperty.Changed, (x, e) => x.InvalidatePanel());
		}
		
		/// <summary>
		/// Re-measures the hosting panel and its visual ancestors up to this group, then repaints
		/// it. Nothing happens while the items panel has not been created.
		/// </summary>
		private void InvalidatePanel() {
			// Invalidate
			if (this.ItemsHostPanel is RibbonMultiRowControlGroupPanel itemsPanel)
				itemsPanel.InvalidateMeasureForVisualAncestorPath<RibbonMultiRowControlGroup>(true);
			
			// Invalidate visual
			RibbonMultiRowControlGroupPanel panel = this.ItemsHostPanel;
			if (panel != null)
				panel.InvalidateVisual();
		}
		
		/// <summary>
		/// In Simplified mode this is true as soon as one item supports the size. An empty group,
		/// or an item without IVariantSizeItem, counts as supporting. Every other layout mode
		/// always returns true.
		/// </summary>
		internal bool IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) {
			bool result = false;
			if (LayoutMode == RibbonLayoutMode.Simplified) {
				// Only if at least one item supports the size
				if (this.Items.Count > 0) {
					for (int index = this.Items.Count - 1; index >= 0; index--) {
						// Prefers the realized container. If there is none and the raw item is not
						// a Control, item is null and counts as supporting.
						Control item = ContainerFromIndex(index) ?? base.Items[index] as Control;
						if (item is IVariantSizeItem variantSizeItem)
							result |= variantSizeItem.IsVariantSizeSupported(container, variantSize);
						else result = true;
						// Results are only ever OR-ed in, so the first true is final and the scan
						// can stop.
						if (result)
							break;
					}
				}
				else result = true;
			}
			else result = true;
			return result;
		}
		
		/// <summary>
		/// Gets the panel that is hosting child items.
		/// </summary>
		internal RibbonMultiRowControlGroupPanel ItemsHostPanel {
			get {  return this.ItemsPanelRoot as RibbonMultiRowControlGroupPanel; }
		}
		
		private void OnLayoutModeChanged() {
			// Entering Classic replaces Inherit with Small on the children. Explicitly chosen
			// sizes are left as they are.
			if (LayoutMode == RibbonLayoutMode.Classic)
				BarsHelper.ExecuteOnItemsControlChildren<Control>(this, delegate(Control c) { if (BarControlService.GetVariantSize(c) == VariantSize.Inherit) BarControlService.SetVariantSize(c, VariantSize.Small); });
			InvalidatePanel();
		}
		
		/// <summary>
		/// Gets the <see cref="RibbonGroupPanelLayoutMode"/> to use for the panel.
		/// </summary>
		internal RibbonGroupPanelLayoutMode PanelLayoutMode {
			get {
				// Simplified always stacks horizontally, whatever VariantSize is.
				if (this.LayoutMode == RibbonLayoutMode.Simplified)
					return RibbonGroupPanelLayoutMode.HorizontalStacking;
				
				// Inherit and Large give two rows. Small and every other size give three rows.
				switch (this.VariantSize) {
					case VariantSize.Inherit:
					case VariantSize.Large:
						return RibbonGroupPanelLayoutMode.TwoRow;
					default:
						return RibbonGroupPanelLayoutMode.ThreeRow;
				}
			}
		}
		
		/// <summary>
		/// Gets the value of the <see cref="LayoutMode"/> property.
		/// </summary>
		public RibbonLayoutMode LayoutMode {
			get { return GetValue(LayoutModeProperty); }
			// The setter is private, so code outside the class cannot assign this through the
			// property.
			private set { SetValue(LayoutModeProperty, value); }
		}
		
		/// <summary>
		/// Returns a new <see cref="RibbonMultiRowControlGroupAutomationPeer"/> to use for automation.
		/// </summary>
		/// <returns>A <see cref="RibbonMultiRowControlGroupAutomationPeer"/> to use for automation.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new RibbonMultiRowControlGroupAutomationPeer(this);
		}
		
		/// <summary>Called to clear a container for an item.</summary>
		/// <param name="container">The container to clear.</param>
		protected override void ClearContainerForItemOverride(Control container) {
			// Clear bindings to common parent element properties
			BarsHelper.ClearCommonParentElementPropertyBindings(container, new AvaloniaProperty[] {
				Ribbon.LayoutModeProperty,
			});
			
			// The property list must match the one bound in PrepareContainerForItemOverride, or
			// bindings would be left behind on recycled containers.
			base.ClearContainerForItemOverride(container);
		}
		
		/// <summary>Called to create a new container for an item.</summary>
		/// <param name="item">The item to create the container for.</param>
		/// <param name="index">The index of the item to create a container for.</param>
		/// <param name="recycleKey">The value that identifies the type of container to create, as provided by the <see cref="ItemsControl.NeedsContainer"/> call.</param>
		/// <returns>A container.</returns>
		protected override Control CreateContainerForItemOverride(Object item, Int32 index, Object? recycleKey) {
			// A container from the template selector takes priority. A null selector or a null
			// result falls back to the default container.
			var itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(this);
			if (itemContainerTemplateSelector != null) {
				var container = BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, item);
				if (container != null)
					return container;
			}
			
			return base.CreateContainerForItemOverride(item, index, recycleKey);
		}
		
		/// <summary>Determines whether the specified item needs to be wrapped in a container.</summary>
		protected override Boolean NeedsContainerOverride(Object item, Int32 index, out Object? recycleKey) {
			// Visuals act as their own containers. A null recycle key keeps them out of container
			// recycling.
			if (!(item is Visual)) {
				recycleKey = ItemsControl.DefaultRecycleKey;
				return true;
			}
			
			recycleKey = null;
			return false;
		}
		
		/// <summary>Called to prepare the provided container to represent the provided item.</summary>
		/// <param name="container">The container that was created to represent the item.</param>
		/// <param name="item">The item to prepare the container for.</param>
		/// <param name="index">The index of the item being prepared.</param>
		protected override void PrepareContainerForItemOverride(Control container, Object item, Int32 index) {
			BarsHelper.ValidateContainerForDefaultContext(container);
			
			// Bind to common properties from the parent items control
			BarsHelper.BindToCommonPropertiesFromParentElement(container, this, new AvaloniaProperty[] {
				Ribbon.LayoutModeProperty,
			});
			
			// The parent bindings are set before base preparation runs.
			base.PrepareContainerForItemOverride(container, item, index);
		}
		
		/// <summary>
		/// Renders the current <see cref="RibbonMultiRowControlGroup"/> to the specified drawing context.
		/// </summary>
		/// <param name="context">The current drawing context.</param>
		public override void Render(DrawingContext context) {
			base.Render(context);
			
			// The panel's own drawing is added after the group's base rendering.
			if (ItemsHostPanel is IRenderingControl renderingControl) {
				// Switch the drawing context to be relative to the ItemsHostPanel
				var itemsHostPanelTransformation = this.ItemsHostPanel.TransformToVisual(this);
				if (itemsHostPanelTransformation.HasValue) {
					// Moves the context into panel coordinates. When no transform can be computed,
					// the panel draws in this group's coordinates.
					using (context.PushTransform(itemsHostPanelTransformation.GetValueOrDefault()))
						renderingControl.Render(context);
				}
				else renderingControl.Render(context);
			}
		}
		
		/// <summary>
		/// Gets or sets the brush to use for separators.
		/// </summary>
		public IBrush? SeparatorBrush {
			get { return GetValue(SeparatorBrushProperty); }
			set { SetValue(SeparatorBrushProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the sort order of elements when they are arranged in three rows.
		/// </summary>
		/// <value>The sort order of elements when they are arranged in three rows.</value>
		public ICollection<Int32> ThreeRowItemSortOrder {
			get { return GetValue(ThreeRowItemSortOrderProperty); }
			set { SetValue(ThreeRowItemSortOrderProperty, value); }
		}
		
		/// <summary>
		/// Returns a string representation of the <see cref="RibbonMultiRowControlGroup"/>.
		/// </summary>
		/// <returns>A string representation of the <see cref="RibbonMultiRowControlGroup"/>.</returns>
		public override String ToString() {
			// For example "QuaneniaSoftware.UI.Avalonia.Controls.Bars.RibbonMultiRowControlGroup[3
			// items]".
			return GetType().FullName + "[" + this.Items.Count + " items]";
		}
		
		/// <summary>
		/// Gets the value of the <see cref="VariantSize"/> property.
		/// </summary>
		public VariantSize VariantSize {
			get { return GetValue(VariantSizeProperty); }
			set { SetValue(VariantSizeProperty, value); }
		}
	}
}
