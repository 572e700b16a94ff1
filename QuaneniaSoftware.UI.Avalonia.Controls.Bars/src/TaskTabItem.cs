using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Represents a <see cref="TabItem"/> that will be hosted by a <see cref="TaskTabControl"/>.
	/// </summary>
	public class TaskTabItem : TabItem {

		/// <summary>
		/// Identifies the <see cref="AvaloniaProperty"/> for the <see cref="Key"/> property.
		/// </summary>
		public static readonly StyledProperty<string?> KeyProperty;
		
		/// <summary>
		/// Identifies the <see cref="AvaloniaProperty"/> for the <see cref="KeyTipText"/> property.
		/// </summary>
		public static readonly StyledProperty<string?> KeyTipTextProperty;
		
		/// <summary>
		/// Identifies the <see cref="AvaloniaProperty"/> for the <see cref="Label"/> property.
		/// </summary>
		public static readonly StyledProperty<string?> LabelProperty;

		/// <summary>
		/// Identifies the <see cref="AvaloniaProperty"/> for the <see cref="LargeIcon"/> property.
		/// </summary>
		public static readonly StyledProperty<object?> LargeIconProperty;

		/// <summary>
		/// AddOwner shares each property with its service, so values set through the service's
		/// attached property and through these properties are the same value.
		/// </summary>
		static TaskTabItem() {
			KeyProperty = BarControlService.KeyProperty.AddOwner<TaskTabItem>();
			KeyTipTextProperty = KeyTipService.KeyTipTextProperty.AddOwner<TaskTabItem>();
			LabelProperty = BarControlService.LabelProperty.AddOwner<TaskTabItem>(new StyledPropertyMetadata<string?>(
				coerce: (obj, b) => {
					// A non-empty explicit label always wins over anything derived.
					if (!string.IsNullOrEmpty(b))
						return b;

					string? label = null;
					var tabItem = obj as TaskTabItem;
					if (tabItem != null)
						label = tabItem.Header?.ToString();
					
					if (label == null)
						label = BarControlService.CoerceLabelPropertyValue(obj, b);
					if (!string.IsNullOrEmpty(label))
						return label;

					// Nothing usable was found, so the original value stays, even if null or
					// empty.
					return b;
				}));
			LargeIconProperty = BarControlService.LargeIconProperty.AddOwner<TaskTabItem>();
			// Class handlers also see events raised by descendants, so each handler checks the
			// event source.
			KeyTipService.KeyTipInvokedEvent.AddClassHandler<TaskTabItem>((sender, e) => ((TaskTabItem)sender)?.OnKeyTipInvoked(e));
			KeyTipService.KeyTipOpeningEvent.AddClassHandler<TaskTabItem>((sender, e) => ((TaskTabItem)sender)?.OnKeyTipOpening(e));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TaskTabItem"/> class.
		/// </summary>
		public TaskTabItem() {
			// Runs any key coercion once, so an item that never sets Key still gets the coerced
			// value.
			CoerceValue(KeyProperty);
		}
		
		/// <summary>
		/// Gets or sets the key associated with this instance that is used to identify the container.
		/// </summary>
		public string? Key {
			get => GetValue(KeyProperty);
			set => SetValue(KeyProperty, value);
		}
		
		/// <summary>
		/// Gets or sets the suffix text to use for the key tip.
		/// </summary>
		public string? KeyTipText {
			get => GetValue(KeyTipTextProperty);
			set => SetValue(KeyTipTextProperty, value);
		}

		/// <summary>
		/// Gets or sets the button's label.
		/// </summary>
		public string? Label {
			get => GetValue(LabelProperty);
			set => SetValue(LabelProperty, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="object"/> used as the large icon.
		/// </summary>
		public object? LargeIcon {
			get => GetValue(LargeIconProperty);
			set => SetValue(LargeIconProperty, value);
		}

		/// <inheritdoc/>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new TaskTabItemAutomationPeer(this);
		}

		/// <inheritdoc/>
		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);

			// Enter and Space select the tab only when the base class has not already handled the
			// key.
			if (!e.Handled) {
				var key = e.Key;
				if ((key == global::Avalonia.Input.Key.Enter) || (key == global::Avalonia.Input.Key.Space))
					IsSelected = true;
			}
		}

		/// <summary>
		/// Handles when the <see cref="KeyTipService.KeyTipInvokedEvent"/> is raised on the instance.
		/// </summary>
		/// <param name="e">The <see cref="KeyTipInvokedEventArgs"/> instance containing the event data.</param>
		protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
			// Ignores key tips that bubble up from the tab's content.
			if (ReferenceEquals(e.Source, this)) {
				// Selects first, so the presenter that becomes the next scope already shows this
				// tab's content.
				IsSelected = true;
				var tabControl = ItemsControl.ItemsControlFromItemContainer(this) as TaskTabControl;
				e.Handled = true;
				// Null when the item is not hosted by a TaskTabControl or no template has been
				// applied.
				e.TargetScope = tabControl?.SelectedContentPresenter;
			}
		}

		/// <summary>
		/// Handles when the <see cref="KeyTipService.KeyTipOpeningEvent"/> is raised on the instance.
		/// </summary>
		/// <param name="e">The <see cref="KeyTipOpeningEventArgs"/> instance containing the event data.</param>
		protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
			if (ReferenceEquals(e.Source, this)) {
				e.HorizontalAlignment = KeyTipHorizontalAlignment.KeyTipLeftAtTargetLeft;
				// Places the key tip 40 units right of and 2 units above the item's top-left
				// corner.
				e.HorizontalOffset = 40d;
				e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetTop;
				e.VerticalOffset = -2d;
			}
		}
	}
}
