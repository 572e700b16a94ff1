using System;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Represents a <see cref="TabControl"/> that will host <see cref="TaskTabItem"/> instances.
	/// </summary>
	[TemplatePart(Name = "PART_SelectedContentHost", Type = typeof(ContentPresenter))]
	public class TaskTabControl : TabControl {

		/// <summary>
		/// Stays null until a template containing the named selected-content host is applied.
		/// </summary>
		private ContentPresenter _selectedContentPresenter;

		/// <summary>
		/// Initializes a new instance of the <see cref="TaskTabControl"/> class.
		/// </summary>
		public TaskTabControl() {
			AssemblyInfo licenseInfo = AssemblyInfo.Instance;
			licenseInfo.ValidateLicense(this);
		}

		/// <summary>
		/// Gets the <see cref="ContentPresenter"/> instance that displays the selected content.
		/// </summary>
		internal ContentPresenter SelectedContentPresenter {
			get => _selectedContentPresenter; 
			set {

				// Is the property already set to this value?
				if (_selectedContentPresenter == value)
					return;
			
				// Set the value now
				_selectedContentPresenter = value;

				// Mark the new presenter as a key tip boundary
				if (_selectedContentPresenter != null) {
					// Key tips inside the selected tab's content are scoped to this presenter;
					// TaskTabItem makes it the target scope when its own key tip is invoked.
					KeyTipService.SetIsKeyTipBoundary(_selectedContentPresenter, true);
				}
			}
		}

		/// <inheritdoc/>
		protected override void ClearContainerForItemOverride(Control element) {
			// Removes the parent-derived bindings set up in PrepareContainerForItemOverride before
			// base cleanup, so a recycled container does not keep them.
			BarsHelper.ClearCommonParentElementPropertyBindings(element);
			base.ClearContainerForItemOverride(element);
		}

		/// <inheritdoc/>
		protected override Control CreateContainerForItemOverride(object item, int index, object recycleKey) {
			var itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(this);
			// Falls back to a TaskTabItem when there is no selector or the selector yields no
			// container.
			var result = itemContainerTemplateSelector == null ? null : BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, item);
			return result ?? new TaskTabItem();
		}

		/// <inheritdoc/>
		protected override bool NeedsContainerOverride(object item, int index, out object recycleKey) {
			// Separators are shown as themselves, with no container; a null recycle key goes with
			// every no-container result.
			if (!base.NeedsContainerOverride(item, index, out _) || (item is Separator)) {
				recycleKey = null;
				return false;
			}
			else {
				recycleKey = ItemsControl.DefaultRecycleKey;
				return true;
			}
		}

		/// <inheritdoc/>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
			base.OnApplyTemplate(e);

			// Runs on every template application, so a template without the part resets the
			// presenter to null.
			SelectedContentPresenter = e.NameScope.Find<ContentPresenter>("PART_SelectedContentHost");
		}

		/// <inheritdoc/>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new TaskTabControlAutomationPeer(this);
		}

		/// <inheritdoc/>
		protected override void PrepareContainerForItemOverride(Control element, object item, int index) {
			element.BindToCommonPropertiesFromParentElement(this);
			base.PrepareContainerForItemOverride(element, item, index);
		}

		/// <inheritdoc/>
		protected override bool RegisterContentPresenter(ContentPresenter presenter) {
			// The selected-content host is claimed here; every other presenter is left to the base
			// class.
			if (presenter.Name == "PART_SelectedContentHost")
				return true;
			return base.RegisterContentPresenter(presenter);
		}
	}
}
