using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives
{
	/// <summary>
	/// Provides the visuals for the standard switcher item.
	/// </summary>
	[PseudoClasses(":selected")]
	public class StandardSwitcherItem : ContentControl
	{
		private static void OnIsSelectedChanged(StandardSwitcherItem sender, AvaloniaPropertyChangedEventArgs e)
		{
			sender.OnIsSelectedChanged();
		}

		private void OnIsSelectedChanged()
		{
			base.PseudoClasses.Set(":selected", IsSelected);
		}

		/// <summary>
		/// Identifies the <see cref="IsSelected"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> IsSelectedProperty = SelectingItemsControl.IsSelectedProperty.AddOwner<StandardSwitcherItem>();

		/// <summary>
		/// Null whenever the DataContext is not a DockingWindow.
		/// </summary>
		internal DockingWindow? HostWindow => this.DataContext as DockingWindow;

		/// <summary>
		/// Gets or sets the value indicating whether the switcher item is selected.
		/// </summary>
		/// <value>
		/// <c>true</c> if the switcher item is selected; otherwise, <c>false</c>.
		/// </value>
		public bool IsSelected
		{
			get => GetValue(IsSelectedProperty);
			set => SetValue(IsSelectedProperty, value);
		}

		/// <inheritdoc />
		protected override AutomationPeer? OnCreateAutomationPeer()
			=> new StandardSwitcherItemAutomationPeer(this);

		/// <inheritdoc />
		protected override void OnPointerPressed(PointerPressedEventArgs e)
		{
			var standardSwitcher = this.FindAncestorOfType<StandardSwitcher>();
			// Outside a switcher this notifies nobody, but base handling still runs.
			standardSwitcher?.OnSwitcherItemPointerPressed(this);
			base.OnPointerPressed(e);
		}

		/// <inheritdoc />
		protected override void OnPointerReleased(PointerReleasedEventArgs e)
		{
			var standardSwitcher = this.FindAncestorOfType<StandardSwitcher>();
			// Only an open switcher is closed. With no switcher ancestor, the null falls back to
			// false and nothing is closed.
			if (standardSwitcher?.IsOpen ?? false)
				standardSwitcher.Close();
			base.OnPointerReleased(e);
		}

		/// <summary>
		/// The class handler runs for every instance on any IsSelected change, including styled
		/// values, so the ":selected" pseudo-class never drifts from the property.
		/// </summary>
		static StandardSwitcherItem() => IsSelectedProperty.Changed.AddClassHandler<StandardSwitcherItem>(OnIsSelectedChanged);
	}
}
