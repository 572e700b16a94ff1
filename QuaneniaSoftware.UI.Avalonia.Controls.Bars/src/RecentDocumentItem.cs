using System;
using System.ComponentModel;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Styling;
using Avalonia.Data;
using Avalonia.VisualTree;
using Avalonia.Threading;
using Avalonia.Interactivity;
using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using System.Runtime.CompilerServices;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.Properties.Bars;
using System.IO;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Represents an item within a <see cref="RecentDocumentControl"/> which represents a recently used document.
	/// </summary>
	public class RecentDocumentItem : Button
	{
		/// <summary>
		/// Identifies the <see cref="DescriptionProperty"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<String> DescriptionProperty =
			AvaloniaProperty<RecentDocumentItem>.Register<RecentDocumentItem, String>(nameof(RecentDocumentItem.Description), null);

		/// <summary>
		/// Identifies the <see cref="DocumentNameProperty"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<String> DocumentNameProperty =
			AvaloniaProperty<RecentDocumentItem>.Register<RecentDocumentItem, String>(nameof(RecentDocumentItem.DocumentName),
				coerce: (obj, b) => {
					// Derive a name from Location only while no name has been given, so an
					// explicit DocumentName always wins over the file name.
					if (obj is RecentDocumentItem item && b == null) {
						try {
							Uri location = item.Location;
							return (location == null) ? b : (location.IsAbsoluteUri) ? Path.GetFileName(location.LocalPath) : location.ToString();
						}
						catch (ArgumentException) { }
						catch (InvalidOperationException) { }
					}
					// Any URI that makes the name derivation throw falls back to the incoming
					// value instead of failing the property system.
					return b;
				});

		/// <summary>
		/// Identifies the <see cref="IsPinnedProperty"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<Boolean> IsPinnedProperty =
			AvaloniaProperty<RecentDocumentItem>.Register<RecentDocumentItem, Boolean>(nameof(RecentDocumentItem.IsPinned), false);

		/// <summary>
		/// Identifies the <see cref="KeyTipTextProperty"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<String> KeyTipTextProperty = KeyTipService.KeyTipTextProperty.AddOwner<RecentDocumentItem>();

		/// <summary>
		/// Identifies the <see cref="LargeIconProperty"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<Object> LargeIconProperty =
			AvaloniaProperty<RecentDocumentItem>.Register<RecentDocumentItem, Object>(nameof(RecentDocumentItem.LargeIcon), null);

		/// <summary>
		/// Identifies the <see cref="LastOpenedDateTimeProperty"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<DateTime> LastOpenedDateTimeProperty =
			AvaloniaProperty<RecentDocumentItem>.Register<RecentDocumentItem, DateTime>(nameof(RecentDocumentItem.LastOpenedDateTime), DateTime.Now);

		/// <summary>
		/// Identifies the <see cref="LocationProperty"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<Uri> LocationProperty =
			AvaloniaProperty<RecentDocumentItem>.Register<RecentDocumentItem, Uri>(nameof(RecentDocumentItem.Location), null);

		/// <summary>
		/// Identifies the <see cref="PinButtonThemeProperty"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<ControlTheme> PinButtonThemeProperty =
			AvaloniaProperty<RecentDocumentItem>.Register<RecentDocumentItem, ControlTheme>(nameof(RecentDocumentItem.PinButtonTheme), null);

		/// <summary>
		/// Identifies the <see cref="SmallIconProperty"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<Object> SmallIconProperty =
			AvaloniaProperty<RecentDocumentItem>.Register<RecentDocumentItem, Object>(nameof(RecentDocumentItem.SmallIcon), null);

		static RecentDocumentItem() {
			// Set up event handlers
			((AvaloniaProperty<Uri>)LocationProperty).Changed.AddClassHandler<RecentDocumentItem>((s, e) => {
				// DocumentName is only derived during coercion, so it must be re-coerced whenever
				// Location changes or a stale file name would remain.
				s.CoerceValue(RecentDocumentItem.DocumentNameProperty);
			});
			// Key tips reach the item through routed class handlers so subclasses can change the
			// behavior by overriding the virtual methods.
			KeyTipService.KeyTipInvokedEvent.AddClassHandler<RecentDocumentItem>((s, e) => { s.OnKeyTipInvoked(e); });
			KeyTipService.KeyTipOpeningEvent.AddClassHandler<RecentDocumentItem>((s, e) => { s.OnKeyTipOpening(e); });
			// The pin button of the template runs its command, but its click stops there instead of
			// going on to the item as if the document were opened.
			ClickEvent.AddClassHandler<RecentDocumentItem>((s, e) => {
				if ((e.Source is Button { Command: { } command } button) && (button.TemplatedParent == s)) {
					e.Handled = true;
					command.Execute(button.CommandParameter);
				}
			});
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RecentDocumentItem"/> class.
		/// </summary>
		public RecentDocumentItem() {
			// The menu is built on demand instead of through ContextMenu so it can reflect the
			// current pin state and the root control found at that moment.
			this.ContextRequested += this.OnContextRequested;
		}

		/// <summary>
		/// Gets or sets the description of the recently used document.
		/// </summary>
		/// <value>A <see cref="String"/> representing the recently used document's description.</value>
		/// <remarks>
		/// Unless explicitly set, the description will default to <c>null</c>.
		/// </remarks>
		public String Description {
			get => GetValue(DescriptionProperty);
			set => SetValue(DescriptionProperty, value);
		}

		/// <summary>
		/// Gets or sets the name of the document.
		/// </summary>
		/// <value>A <see cref="String"/> representing the document name.</value>
		/// <remarks>
		/// Unless explicitly set, the document name will default to the file name of the <see cref="Location"/>. If the
		/// location is not set, the value will default to <c>null</c>.
		/// </remarks>
		public String DocumentName {
			get => GetValue(DocumentNameProperty);
			set => SetValue(DocumentNameProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the recently used document is pinned.
		/// </summary>
		/// <value>
		/// <c>true</c> if the recently used document is part of the pinned section; otherwise, <c>false</c>.
		/// </value>
		/// <remarks>
		/// The default is <c>false</c>.
		/// </remarks>
		public Boolean IsPinned {
			get => GetValue(IsPinnedProperty);
			set => SetValue(IsPinnedProperty, value);
		}

		/// <summary>
		/// Gets or sets a string value containing the item's KeyTip text.
		/// </summary>
		/// <value>
		/// A <see cref="String"/> containing the item's KeyTip text. If the value is <c>null</c> (<c>Nothing</c> in Visual
		/// Basic), the item will not have a KeyTip.
		/// </value>
		public String KeyTipText {
			get => GetValue(KeyTipTextProperty);
			set => SetValue(KeyTipTextProperty, value);
		}

		/// <summary>
		/// Gets or sets the large icon.
		/// </summary>
		/// <value>An <see cref="Object"/> representing the large icon.</value>
		public Object LargeIcon {
			get => GetValue(LargeIconProperty);
			set => SetValue(LargeIconProperty, value);
		}

		/// <summary>
		/// Gets or sets the date and time that the recently used document was last opened.
		/// </summary>
		/// <value>A <see cref="DateTime"/> representing the recently used document's last opened date and time.</value>
		/// <remarks>
		/// Unless explicitly set, the last opened date/time will default to the date and time that the <see cref="RecentDocumentItem"/>
		/// type was first initialized.
		/// </remarks>
		public DateTime LastOpenedDateTime {
			get => GetValue(LastOpenedDateTimeProperty);
			set => SetValue(LastOpenedDateTimeProperty, value);
		}

		/// <summary>
		/// Gets or sets the location of the recently used document.
		/// </summary>
		/// <value>A <see cref="Uri"/> representing the location of the recently used document.</value>
		/// <remarks>
		/// Unless explicitly set, the location will default to <c>null</c>.
		/// </remarks>
		public Uri Location {
			get => GetValue(LocationProperty);
			set => SetValue(LocationProperty, value);
		}

		/// <summary>
		/// Gets the context menu for the <see cref="RecentDocumentItem"/> with respect to a specified <see cref="IRootBarControl"/>.
		/// </summary>
		/// <param name="rootBarControl">The instance of <see cref="IRootBarControl"/> to get the context menu for.</param>
		/// <returns>An instance of a context menu.</returns>
		internal MenuFlyout GetRecentDocumentItemContextMenu(IRootBarControl rootBarControl) {
			// Create the context menu
			var contextMenu = MenuHelper.CreateBarMenuFlyout(rootBarControl);

			// Add the "Open [FileName]" menu item
			var menuItem = MenuHelper.CreateBarMenuItem("OpenRecentDocument", SR.GetString(SRName.UIRecentDocumentItemMenuItemOpenText), this.Command, this.CommandParameter);
			// Gesture text is hidden because the item's own command may carry a gesture that does
			// not apply inside this menu.
			menuItem.IsInputGestureTextVisible = false;
			contextMenu.Items.Add(menuItem);

			// Add the "Pin [FileName]" menu item
			menuItem = MenuHelper.CreateBarMenuItem((this.IsPinned) ? "UnpinRecentDocument" : "PinRecentDocument", SR.GetString((this.IsPinned) ? SRName.UIRecentDocumentItemMenuItemUnpinText : SRName.UIRecentDocumentItemMenuItemPinText), this.TogglePinCommand, this.CommandParameter);
			contextMenu.Items.Add(menuItem);

			// Only a Ribbon can customize or cancel the menu; other root controls always get the
			// default two items.
			if (rootBarControl is Ribbon ribbon) {
				// Raise the MenuOpening event to allow for customization
				if (ribbon.RaiseMenuOpeningEvent(BarMenuKind.RecentDocumentItemContextMenu, contextMenu, this, out var _contextMenu))
					return _contextMenu;
				// When the Ribbon's MenuOpening handler does not supply a menu, no menu is shown
				// at all; the caller treats null as "show nothing".
				return null;
			}

			return contextMenu;
		}

		/// <summary>
		/// Called when the <see cref="ContextMenu"/> is requested.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The <see cref="ContextRequestedEventArgs"/> instance containing event parameters.</param>
		private void OnContextRequested(object sender, ContextRequestedEventArgs e) {
			// A handler earlier on the route has already shown its own menu, so none is added
			// here.
			if (e.Handled)
				return;

			// Get the IRootBarControl
			IRootBarControl rootBarControl = this.FindAncestorOfType<IRootBarControl>();
			if (rootBarControl == null)
				rootBarControl = this.FindAncestorOfType<RibbonBackstage>()?.Ribbon;

			// Get the context menu
			MenuFlyout contextMenu = this.GetRecentDocumentItemContextMenu(rootBarControl);
			if (contextMenu == null)
				return;

			// Show it
			contextMenu.ShowAt(this, true);
		}

		/// <summary>
		/// Notifies the control that this item represents a document that was just opened.
		/// </summary>
		/// <param name="lastOpenedDateTime">
		/// An optional <see cref="Nullable{T}"/> value representing the date and time that the document was opened; if it is
		/// <c>null</c> (<c>Nothing</c> in Visual Basic), the current date and time will be used.
		/// </param>
		public void NotifyDocumentOpened(DateTime? lastOpenedDateTime = null) {
			// SetCurrentValue keeps any binding or style on the property in place while updating
			// the date, which in turn triggers a list refresh.
			SetCurrentValue(RecentDocumentItem.LastOpenedDateTimeProperty, lastOpenedDateTime ?? DateTime.Now);
		}

		/// <summary>
		/// Returns an automation peer for this <see cref="RecentDocumentItem"/>.
		/// </summary>
		/// <returns>An <see cref="AutomationPeer"/> for this <see cref="RecentDocumentItem"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new RecentDocumentItemAutomationPeer(this);
		}

		/// <summary>
		/// Called when a key tip is invoked on the element.
		/// </summary>
		/// <param name="e">The <see cref="KeyTipInvokedEventArgs"/> instance containing event parameters.</param>
		protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
			// Key tip events bubble, so only events aimed at this item are handled; otherwise a
			// parent's key tip could click it.
			if (e.Source == this) {
				e.Handled = true;
				// Focus may return to its earlier element after the click.
				e.CanRestoreFocus = true;
				// Acts as a normal click, so Command and Click run the same way as for a mouse
				// press.
				this.OnClick();
			}
		}

		/// <summary>
		/// Called when the key tip is opening on the element.
		/// </summary>
		/// <param name="e">The <see cref="KeyTipOpeningEventArgs"/> instance containing event parameters.</param>
		protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
			// Placement is set only for this item's own key tip, leaving those of child elements
			// alone.
			if (e.Source == this) {
				e.HorizontalAlignment = KeyTipHorizontalAlignment.KeyTipLeftAtTargetLeft;
				e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetTop;
				// Shifts the key tip 32 pixels right of the item's left edge.
				e.HorizontalOffset = 32;
			}
		}

		/// <summary>
		/// Called when a <see cref="AvaloniaProperty"/> has changed for an element.
		/// </summary>
		/// <param name="change">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing event parameters.</param>
		protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
			// The base call runs first so Button's own property handling is done before the list
			// is refreshed.
			base.OnPropertyChanged(change);

			// Pin state and last-opened date decide how the list groups and orders items, so
			// changing either one must make the owning list refresh.
			if ((change.Property == RecentDocumentItem.IsPinnedProperty) ||
				(change.Property == RecentDocumentItem.LastOpenedDateTimeProperty)) {
				// A refresh is asked for only when the item sits as a container in an ItemsControl
				// inside a RecentDocumentControl; a standalone item changes silently.
				if (ItemsControl.ItemsControlFromItemContainer(this) is ItemsControl itemsControl) {
					if (itemsControl.FindAncestorOfType<RecentDocumentControl>(true) is RecentDocumentControl recentDocumentControl)
						recentDocumentControl.Refresh();
				}
			}
		}

		/// <summary>
		/// Gets or sets the theme for the "Pin" button associated with the element.
		/// </summary>
		public ControlTheme PinButtonTheme {
			get => GetValue(PinButtonThemeProperty);
			set => SetValue(PinButtonThemeProperty, value);
		}

		/// <summary>
		/// Gets or sets the small icon.
		/// </summary>
		/// <value>An <see cref="Object"/> representing the small icon.</value>
		public Object SmallIcon {
			get => GetValue(SmallIconProperty);
			set => SetValue(SmallIconProperty, value);
		}

		/// <summary>
		/// Toggles the item's pinned state.
		/// </summary>
		public void TogglePin() {
			// SetCurrentValue keeps bindings on IsPinned in place; the change raises a refresh of
			// the owning list.
			SetCurrentValue(RecentDocumentItem.IsPinnedProperty, !this.IsPinned);
		}

		private ICommand _togglePinCommand;

		/// <summary>
		/// Gets the command that toggles the item's pinned state.
		/// </summary>
		/// <value>An <see cref="ICommand"/> that is a wrapper for the <see cref="TogglePin"/> method.</value>
		public ICommand TogglePinCommand {
			// Created on first use and cached, so every caller gets the same command instance for
			// this item.
			get => _togglePinCommand ??= new DelegateCommand<Object>(this.OnTogglePinCommandExecute);
		}

		/// <summary>
		/// Executes the <see cref="TogglePinCommand"/>.
		/// </summary>
		/// <param name="parameter">The command parameter.</param>
		private void OnTogglePinCommandExecute(Object parameter) {
			// The command parameter is ignored; the toggle always acts on this item.
			this.TogglePin();
		}

		/// <summary>
		/// Creates and returns a string representation of the <see cref="RecentDocumentItem"/>.
		/// </summary>
		/// <returns>A string representation of the <see cref="RecentDocumentItem"/>.</returns>
		/// <overloads>
		/// Creates and returns a string representation of the <see cref="RecentDocumentItem"/>.
		/// </overloads>
		public override String ToString() {
			// Location and the date are formatted through their own ToString; a null location
			// appears as an empty string.
			return $"{this.GetType().FullName}[IsPinned='{this.IsPinned}', LastOpenedDateTime='{this.LastOpenedDateTime}', Location='{this.Location}']";
		}
	}
}
