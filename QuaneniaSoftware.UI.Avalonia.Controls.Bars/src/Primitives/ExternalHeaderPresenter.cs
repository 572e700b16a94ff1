using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {
	
	/// <summary>
	/// Represents a content presenter for an external header element.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	[global::Avalonia.Controls.Metadata.PseudoClasses(":indented-content")]
	public class ExternalHeaderPresenter : TemplatedControl {

		#region Fields

		
		// *** Private members ***
		
		private Size requestedSize;
		
		#endregion

		#region Dependency Properties
		
		/// <summary>
		/// Identifies the <see cref="CanIndentContent"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> CanIndentContentProperty = AvaloniaProperty.Register<ExternalHeaderPresenter, bool>(nameof(CanIndentContent), false, false, BindingMode.OneWay, null, null, false);

		/// <summary>
		/// Identifies the <see cref="CanShowImage"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> CanShowImageProperty = AvaloniaProperty.Register<ExternalHeaderPresenter, bool>(nameof(CanShowImage), true, false, BindingMode.OneWay, null, null, false);
		
		/// <summary>
		/// Identifies the <see cref="ExternalHeaderPresenter"/> attached property.
		/// </summary>
		internal static readonly AttachedProperty<ExternalHeaderPresenter> ExternalHeaderPresenterProperty = AvaloniaProperty.RegisterAttached<Visual, ExternalHeaderPresenter>("ExternalHeaderPresenter", typeof(ExternalHeaderPresenter), null, false, BindingMode.OneWay, null, null);

		/// <summary>
		/// Identifies the <see cref="HasImage"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> HasImageProperty = AvaloniaProperty.Register<ExternalHeaderPresenter, bool>(nameof(HasImage), false, false, BindingMode.OneWay, null, null, false);

		/// <summary>
		/// Identifies the <see cref="HasLabel"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> HasLabelProperty = AvaloniaProperty.Register<ExternalHeaderPresenter, bool>(nameof(HasLabel), false, false, BindingMode.OneWay, null, null, false);

		/// <summary>
		/// Identifies the <see cref="Label"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<string> LabelProperty = BarControlService.LabelProperty.AddOwner<ExternalHeaderPresenter>(new StyledPropertyMetadata<string>(default(Optional<string>), BindingMode.Default, CoerceLabel, false));

		/// <summary>
		/// Identifies the <see cref="SmallIcon"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<object> SmallIconProperty = BarControlService.SmallIconProperty.AddOwner<ExternalHeaderPresenter>();

		/// <summary>
		/// Identifies the <see cref="SourceElement"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<Control> SourceElementProperty = AvaloniaProperty.Register<ExternalHeaderPresenter, Control>(nameof(SourceElement), null, false, BindingMode.OneWay, null, null, false);

		#endregion
		
		#region Constructors

		/// <summary>
		/// Initializes the <see cref="ExternalHeaderPresenter"/> class.
		/// </summary>
		static ExternalHeaderPresenter() {

			// Handle property changes
			CanIndentContentProperty.Changed.AddClassHandler<ExternalHeaderPresenter>((x, e) => x.UpdateIndentContentPseudoClass());
			// HasImage depends on CanShowImage and SmallIcon, so a change to either one recomputes
			// it.
			CanShowImageProperty.Changed.AddClassHandler<ExternalHeaderPresenter>((x, e) => x.UpdateHasImage());

			// A change to HasImage alters the indentation and the header width, so the enclosing
			// group has to lay out again.
			HasImageProperty.Changed.AddClassHandler<ExternalHeaderPresenter>((x, e) => x.OnHasImageChanged());
			HasLabelProperty.Changed.AddClassHandler<ExternalHeaderPresenter>((x, e) => x.UpdateIndentContentPseudoClass());
			// Label arrives already coerced into the header format. Its change updates HasLabel
			// and relays out the group.
			LabelProperty.Changed.AddClassHandler<ExternalHeaderPresenter>((x, e) => x.OnLabelChanged());

			SmallIconProperty.Changed.AddClassHandler<ExternalHeaderPresenter>((x, e) => x.UpdateHasImage());

			// The old value is needed here to clear the bindings and the back-reference set on the
			// element that was shown before.
			SourceElementProperty.Changed.AddClassHandler<ExternalHeaderPresenter>((x, e) => x.HandleSourceElementChanged(e));
			
			// Configure screen tip properties
			ScreenTipService.ConfigureScreenTipProperties<ExternalHeaderPresenter>();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Attaches the presenter to the specified host panel.
		/// </summary>
		/// <param name="hostPanel">The panel to host the presenter.</param>
		/// <param name="sourceElement">The element for which the presenter displays an external header.</param>
		internal void Attach(Panel hostPanel, Control sourceElement) {
			// Both arguments are checked before the presenter is added to the panel, so a failed
			// call leaves the panel unchanged.
			if (hostPanel == null) throw new ArgumentNullException("hostPanel");
			if (sourceElement == null) throw new ArgumentNullException("sourceElement");

			// Add to the host panel
			hostPanel.Children.Add(this);

			// Set the source element
			this.SourceElement = (sourceElement);
		}

		/// <summary>
		/// Coerces the <see cref="Label"/> property value into the external header format.
		/// </summary>
		private static string CoerceLabel(AvaloniaObject obj, string b) {
			// Only a non-empty label is wrapped in the header format. Null and empty pass through
			// as they are, which keeps HasLabel false for them.
			if (b != null) {
				string label = b;
				if (!string.IsNullOrEmpty(label))
					return SR.GetString(SRName.UIExternalHeaderFormatText, label);
			}
			return b;
		}

		/// <summary>
		/// Detaches the presenter from the host panel.
		/// </summary>
		internal void Detach() {
			// The presenter is removed only if its visual parent is a Panel. SourceElement is
			// cleared in every case, which unbinds the old element.
			Panel hostPanel = this.GetVisualParent() as Panel;
			if (hostPanel != null) hostPanel.Children.Remove(this);
			this.SourceElement = null;
		}

		/// <summary>
		/// Invalidates the layout of the first ancestor <see cref="RibbonControlGroup"/> element.
		/// </summary>
		private void UpdateAncestorRibbonControlGroupLayout() {
			RibbonControlGroup controlGroup = this.FindAncestorOfType<RibbonControlGroup>(false);
			if (controlGroup != null) {
				// Every external header is measured again, not just this one, because the group
				// measures them all against each other. The items host panel is laid out again
				// after that.
				controlGroup.InvalidateAllExternalHeaderMeasure();
				controlGroup.InvalidateItemsHostPanelLayout();
			}
		}

		/// <summary>
		/// Called when the <see cref="HasImage"/> property has changed.
		/// </summary>
		private void OnHasImageChanged() {
			this.UpdateIndentContentPseudoClass();
			this.UpdateAncestorRibbonControlGroupLayout();
		}

		/// <summary>
		/// Called when the <see cref="Label"/> property has changed.
		/// </summary>
		private void OnLabelChanged() {
			this.UpdateHasLabel();
			this.UpdateAncestorRibbonControlGroupLayout();
		}

		/// <summary>
		/// Called when the <see cref="SourceElement"/> property has changed.
		/// </summary>
		private void HandleSourceElementChanged(AvaloniaPropertyChangedEventArgs e) {
			
			// Process old element
			Control oldElement = e.OldValue as Control;
			if (oldElement != null) {
				// The property list matches the one bound below. A property left off here would
				// stay bound to the old element.
				BarsHelper.ClearParentElementPropertyBindings(this, BarControlService.LabelProperty, BarControlService.RootBarControlProperty, BarControlService.SmallIconProperty, Control.DataContextProperty, Control.IsEnabledProperty, Control.IsVisibleProperty, ToolTip.ServiceEnabledProperty, ToolTip.TipProperty);
				// The back-reference on the old element is removed, so GetExternalHeaderPresenter
				// on that element returns nothing afterwards.
				oldElement.ClearValue<ExternalHeaderPresenter>(ExternalHeaderPresenter.ExternalHeaderPresenterProperty);
			}
			
			// Process new element
			Control newElement = e.NewValue as Control;
			if (newElement != null) {
				// The back-reference is set before binding, so it is already in place when the
				// bound values start raising change handlers.
				ExternalHeaderPresenter.SetExternalHeaderPresenter(newElement, this);
				BarsHelper.BindToPropertiesFromParentElement(this, newElement, BarControlService.LabelProperty, BarControlService.RootBarControlProperty, BarControlService.SmallIconProperty, Control.DataContextProperty, Control.IsEnabledProperty, Control.IsVisibleProperty, ToolTip.ServiceEnabledProperty, ToolTip.TipProperty);
			}
		}
		
		/// <summary>
		/// Sets the requested size of the presenter and invalidates its measure when it changes.
		/// </summary>
		internal void SetRequestedSize(Size newRequestedSize) {
			// Measure is invalidated only when the size actually changes. This avoids a layout
			// loop when the group sets the same size on every pass.
			if (requestedSize != newRequestedSize) {
				requestedSize = newRequestedSize;
				this.InvalidateMeasure();
			}
		}
		
		/// <summary>
		/// Returns a value that indicates whether an external header presenter should be attached to the element.
		/// </summary>
		/// <returns><c>true</c> if a presenter should be attached; otherwise, <c>false</c>.</returns>
		internal static bool ShouldAttachPresenter(Control sourceElement) {
			return BarControlService.GetHasExternalHeader(sourceElement);
		}

		/// <summary>
		/// Updates the <see cref="HasImage"/> property when its related properties have changed.
		/// </summary>
		private void UpdateHasImage() {
			// An icon that is present is still not shown while CanShowImage is false.
			HasImage = this.CanShowImage && (this.SmallIcon != null);
		}
		
		/// <summary>
		/// Updates the <see cref="HasLabel"/> property when its related properties have changed.
		/// </summary>
		private void UpdateHasLabel() {
			HasLabel = !string.IsNullOrEmpty(this.Label);
		}
		
		/// <summary>
		/// Updates the indent content pseudo-class when its related properties have changed.
		/// </summary>
		private void UpdateIndentContentPseudoClass() {
			// Indentation is applied only when it is allowed and there is something to show, an
			// image or a label. An empty header does not shift the content.
			PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":indented-content", CanIndentContent && (HasImage || HasLabel));
		}
		
		#endregion
		
		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether content can be indented by the presenter.
		/// </summary>
		/// <value><c>true</c> if content can be indented by the presenter; otherwise, <c>false</c>.</value>
		public bool CanIndentContent {
			get { return this.GetValue<bool>(ExternalHeaderPresenter.CanIndentContentProperty); }
			set { this.SetValue<bool>(ExternalHeaderPresenter.CanIndentContentProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the image can be displayed by the presenter.
		/// </summary>
		/// <value><c>true</c> if the image can be displayed by the presenter; otherwise, <c>false</c>.</value>
		public bool CanShowImage {
			get { return this.GetValue<bool>(ExternalHeaderPresenter.CanShowImageProperty); }
			set { this.SetValue<bool>(ExternalHeaderPresenter.CanShowImageProperty, value); }
		}
		
		/// <summary>
		/// Gets the <see cref="ExternalHeaderPresenter"/> instance's <see cref="ExternalHeaderPresenter"/> attached property value for the specified source object.
		/// </summary>
		/// <param name="obj">The <see cref="AvaloniaObject"/> whose property to get.</param>
		public static ExternalHeaderPresenter GetExternalHeaderPresenter(AvaloniaObject obj) {
			return obj.GetValue<ExternalHeaderPresenter>(ExternalHeaderPresenter.ExternalHeaderPresenterProperty);
		}

		/// <summary>
		/// Sets the <see cref="ExternalHeaderPresenter"/> instance's <see cref="ExternalHeaderPresenter"/> attached property value for the specified source object.
		/// </summary>
		/// <param name="obj">The <see cref="AvaloniaObject"/> whose property to set.</param>
		/// <param name="value">The value to assign to the property.</param>
		public static void SetExternalHeaderPresenter(AvaloniaObject obj, ExternalHeaderPresenter value) {
			obj.SetValue<ExternalHeaderPresenter>(ExternalHeaderPresenter.ExternalHeaderPresenterProperty, value);
		}
		
		/// <summary>
		/// Gets a read-only value indicating whether the presenter displays an image.
		/// </summary>
		/// <value><c>true</c> if the presenter displays an image; otherwise, <c>false</c>.</value>
		public bool HasImage {
			get { return this.GetValue<bool>(ExternalHeaderPresenter.HasImageProperty); }
			private set { this.SetValue<bool>(ExternalHeaderPresenter.HasImageProperty, value); }
		}
		
		/// <summary>
		/// Gets a read-only value indicating whether the element has its <see cref="Label"/> property set.
		/// </summary>
		/// <value><c>true</c> if the element has its <see cref="Label"/> property set; otherwise, <c>false</c>.</value>
		public bool HasLabel {
			get { return this.GetValue<bool>(ExternalHeaderPresenter.HasLabelProperty); }
			private set { this.SetValue<bool>(ExternalHeaderPresenter.HasLabelProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets a value that indicates the text label for the item.
		/// </summary>
		/// <value>The text label.</value>
		public string Label {
			get { return this.GetValue<string>(ExternalHeaderPresenter.LabelProperty); }
			set { this.SetValue<string>(ExternalHeaderPresenter.LabelProperty, value); }
		}
		
		/// <summary>
		/// Provides the behavior for the Measure pass of Avalonia layout. Classes can override this method to define their own Measure pass behavior.
		/// </summary>
		/// <param name="constraint">The available size that this object can give to child objects. Infinity (<see cref="double.PositiveInfinity"/>) can be specified as a value to indicate that the object will size to whatever content is available.</param>
		/// <returns>The size that this object determines it needs during layout, based on its calculations of child object allocated sizes.</returns>
		protected override Size MeasureOverride(Size constraint) {

			// Get the desired size
			Size desiredSize = base.MeasureOverride(constraint);

			// Pad around the external header size
			return new Size(Math.Max(desiredSize.Width, this.requestedSize.Width), Math.Max(desiredSize.Height, this.requestedSize.Height));
		}

		/// <summary>
		/// Gets or sets a value that indicates the object to display as a small icon.
		/// </summary>
		/// <value>
		/// The icon. The default value is <see langword="null"/>.
		/// </value>
		public object SmallIcon {
			get { return this.GetValue<object>(ExternalHeaderPresenter.SmallIconProperty); }
			set { this.SetValue<object>(ExternalHeaderPresenter.SmallIconProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the element for which the presenter displays an external header.
		/// </summary>
		/// <value>The control.</value>
		public Control SourceElement {
			get { return this.GetValue<Control>(ExternalHeaderPresenter.SourceElementProperty); }
			set { this.SetValue<Control>(ExternalHeaderPresenter.SourceElementProperty, value); }
		}

		#endregion
   }
}
