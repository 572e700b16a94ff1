namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {

	using global::Avalonia;
	using global::Avalonia.Controls.Primitives;
	using global::Avalonia.Input;
	using Primitives;

	public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl {

		/// <summary>
		/// Sets a value indicating whether the ribbon is minimized.
		/// </summary>
		/// <param name="isMinimized">Whether the ribbon is minimized.</param>
		private void SetIsMinimized(bool isMinimized) {
			// The value is assigned directly, unlike the quick access tool bar setters, which use
			// SetCurrentValue.
			IsMinimized = isMinimized;
		}

		/// <summary>
		/// Adds the specified item to the quick access tool bar.
		/// </summary>
		/// <param name="item">The item to add to the quick access tool bar.</param>
		private void OnAddToQuickAccessToolBarExecute(AvaloniaObject item) {
			AddToQuickAccessToolBar(item);
		}

		/// <summary>
		/// Returns a value indicating if the specified item can be added to the quick access tool bar.
		/// </summary>
		/// <param name="item">The item to check.</param>
		/// <returns>
		/// <see langword="true"/> if the specified item can be added to the quick access tool bar; otherwise <see langword="false"/>.
		/// </returns>
		private bool CanExecuteAddToQuickAccessToolBar(AvaloniaObject item) {
			// Items that fail the general quick access tool bar check are rejected before the
			// second test runs.
			if (!CanAddToQuickAccessToolBar(item))
				return false;

			// ContainsQuickAccessToolBarItem must return false for the item as well, so passing the
			// first check is not enough to enable the add command.
			return !ContainsQuickAccessToolBarItem(item);
		}

		/// <summary>
		/// Removes the specified item from the quick access tool bar.
		/// </summary>
		/// <param name="item">The item to remove from the quick access tool bar.</param>
		private void OnRemoveFromQuickAccessToolBarExecute(AvaloniaObject item) {
			RemoveFromQuickAccessToolBar(item);
		}

		/// <summary>
		/// Returns a value indicating if the specified item can be removed from the quick access tool bar.
		/// </summary>
		/// <param name="item">The item to check.</param>
		/// <returns>
		/// <see langword="true"/> if the specified item can be removed from the quick access tool bar; otherwise <see langword="false"/>.
		/// </returns>
		private bool CanExecuteRemoveFromQuickAccessToolBar(AvaloniaObject item) {
			return CanRemoveFromQuickAccessToolBar(item);
		}

		/// <summary>
		/// Sets the location of the quick access tool bar.
		/// </summary>
		/// <param name="location">The location of the quick access tool bar.</param>
		private void SetQuickAccessToolBarLocation(RibbonQuickAccessToolBarLocation location) {
			// SetCurrentValue changes the effective value without replacing a binding or style
			// setter on the property.
			SetCurrentValue(QuickAccessToolBarLocationProperty, location);
		}

		/// <summary>
		/// Sets the mode of the quick access tool bar.
		/// </summary>
		/// <param name="mode">The mode of the quick access tool bar.</param>
		private void SetQuickAccessToolBarMode(RibbonQuickAccessToolBarMode mode) {
			// As with the location, SetCurrentValue keeps any existing binding on the mode
			// property.
			SetCurrentValue(QuickAccessToolBarModeProperty, mode);
		}

		/// <summary>
		/// Toggles whether buttons in the quick access tool bar show their labels.
		/// </summary>
		/// <param name="parameter">The command parameter.</param>
		private void OnToggleAllowLabelsOnQuickAccessToolBarExecute(object parameter) {
			// The new value is the inverse of the current one, so each execution flips the setting
			// and the command parameter is ignored.
			SetCurrentValue(AllowLabelsOnQuickAccessToolBarProperty, !AllowLabelsOnQuickAccessToolBar);
		}

	}
}
