using System;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking {

	/// <summary>
	/// Provides information about a <see cref="AdvancedTabControl.MenuOpening">MenuOpening</see> event.
	/// </summary>
	public class AdvancedTabControlMenuEventArgs : EventArgs {
		
		private readonly AdvancedTabItem tabItem;
		
		/// <summary>
		/// Stays null unless the raiser or a handler assigns it.
		/// </summary>
		private MenuFlyout menu;

	#region Public Properties

		/// <summary>
		/// Gets or sets the menu that will be shown.
		/// </summary>
		/// <value>
		/// A <see cref="MenuFlyout"/> that represents the menu that will be shown.
		/// The default value is <see langword="null"/>.
		/// </value>
		public MenuFlyout Menu {
			get { return menu; }
			set { menu = value; }
		}

		/// <summary>
		/// Gets the tab item for which the menu will be shown.
		/// </summary>
		/// <value>
		/// The <see cref="AdvancedTabItem"/> representing the tab item.
		/// </value>
		public AdvancedTabItem TabItem {
			get { return tabItem; }
			// Only code in this assembly can set the tab, and only during object initialization,
			// so handlers see a fixed tab while they are free to change Menu.
			internal init { this.tabItem = value; }
		}

	#endregion
	}
}
