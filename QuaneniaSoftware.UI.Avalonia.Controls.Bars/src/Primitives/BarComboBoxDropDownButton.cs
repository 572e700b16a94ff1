using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using System;
using System.Collections.Specialized;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
    /// <summary>Represents the drop-down button within a <see cref="BarComboBox" />.</summary>
    [global::System.ComponentModel.ToolboxItem(false)]
    public class BarComboBoxDropDownButton : BarPopupButtonBase
    {
        private WeakReference? firstGalleryWeakReference;
        private bool isSyncingPopupOpen;

        /// <summary>Initializes a new instance of the <see cref="BarComboBoxDropDownButton" /> class.</summary>
        public BarComboBoxDropDownButton()
        {
            // Listen for item collection changes
            this.Items.CollectionChanged += this.OnItemsCollectionChanged;
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="BarComboBoxDropDownButton" /> is allowed to drop when it is (possibly) triggered with the keyboard (such as pressing F4).
        /// </summary>
        /// <returns>
        /// <c>true</c> if the <see cref="BarComboBoxDropDownButton" /> can be dropped; otherwise, <c>false</c>.
        /// </returns>
        private bool AreKeyboardDropsAllowed
        {
            get
            {
                // An editable, writable combo box keeps its drops off the keyboard so keys like F4
                // stay with the text field. An editable read-only box, or a non-editable one,
                // allows them.
                if (this.ParentComboBox is { IsEditable: true })
                    return this.ParentComboBox.IsReadOnly;

                return true;
            }
        }

        internal BarMenuGallery? FirstGallery
        {
            get
            {
                // Only a weak reference is held, so a gallery dropped from the items can still be
                // collected. A dead reference is cleared and the lookup falls through to a fresh
                // search.
                if (this.firstGalleryWeakReference != null)
                {
                    if (this.firstGalleryWeakReference.IsAlive)
                        return this.firstGalleryWeakReference.Target as BarMenuGallery;
                    else
                        this.firstGalleryWeakReference = null;
                }

                if (this.Items.Count <= 0)
                    return null;

                // Only the container at index 0 is checked. When it is a gallery, the setter
                // caches it before it is returned. Otherwise null comes back and nothing is
                // cached, so the next read searches again.
                return this.ContainerFromIndex(0) is BarMenuGallery firstGallery ? (this.FirstGallery = firstGallery) : null;
            }
            private set
            {
                if (value == null)
                    this.firstGalleryWeakReference = null;
                else
                    this.firstGalleryWeakReference = new WeakReference(value);
            }
        }

        /// <summary>
        /// Handles any changes specific to the data-bound <see cref="BarComboBox" />.
        /// </summary>
        private void HandleDataBindings()
        {
            if (this.ParentComboBox == null)
                return;

            // Runs before each placement so the drop-down shows the parent's current
            // MenuItemsSource.
            this.ItemsSource = this.ParentComboBox.MenuItemsSource;
        }

        /// <summary>
        /// Clears the cached first gallery.
        /// </summary>
        private void InvalidateFirstGallery()
        {
            this.FirstGallery = null;
        }

        /// <summary>
        /// Opens the drop-down when a KeyTip has been invoked.
        /// </summary>
        /// <param name="e">The <see cref="KeyTipInvokedEventArgs" /> instance containing the event data.</param>
        internal void InvokeKeyTip(KeyTipInvokedEventArgs e)
        {
            // This is set before Open so the popup knows it was opened from the keyboard.
            this.WasPopupOpenedWithKeyboard = true;
            this.Open();

            e.Handled = true;
            // KeyTip handling moves into the popup content, and popping that scope closes the
            // popup.
            e.TargetScope = this.Popup?.Child;
            e.PopScopeAction = this.ClosePopup;
        }

        /// <summary>
        /// Occurs when a change is made to the Items collection.
        /// </summary>
        private void OnItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove, move or reset can change which container sits at index 0, so the
            // cached gallery is dropped.
            this.InvalidateFirstGallery();
        }

        /// <summary>
        /// Gets the parent BarComboBox <see cref="BarComboBox" />.
        /// </summary>
        /// <returns>
        /// The parent BarComboBox <see cref="BarComboBox" />.
        /// </returns>
        private BarComboBox? ParentComboBox => this.TemplatedParent as BarComboBox;

        protected override double MaxPopupHeight => this.ParentComboBox?.MaxPopupHeight ?? base.MaxPopupHeight;

        /// <summary>
        /// The popup is at least as wide as the whole combo box.
        /// </summary>
        protected override double MinPopupWidth => this.ParentComboBox is { } parentComboBox ? parentComboBox.Bounds.Width : base.MinPopupWidth;

        /// <inheritdoc />
        protected override void OnClosed(RoutedEventArgs e)
        {
            if (!this.isSyncingPopupOpen)
            {
                try
                {
                    // Raising the flag before setting IsPopupOpen keeps the parent's change from
                    // driving this popup back through OnClosed. The finally block clears it even
                    // if the parent throws, so later closes still sync.
                    this.isSyncingPopupOpen = true;
                    if (this.ParentComboBox is { } parentComboBox)
                        parentComboBox.IsPopupOpen = false;
                }
                finally
                {
                    this.isSyncingPopupOpen = false;
                }
            }

            base.OnClosed(e);
        }

        /// <inheritdoc />
        protected override AutomationPeer OnCreateAutomationPeer() => new BarComboBoxDropDownButtonAutomationPeer(this);

        /// <inheritdoc />
        protected override void OnOpened(RoutedEventArgs e)
        {
            if (!this.isSyncingPopupOpen)
            {
                try
                {
                    // Same guard as OnClosed: the parent's IsPopupOpen change can reopen this
                    // button, and the flag stops that from looping back here.
                    this.isSyncingPopupOpen = true;
                    if (this.ParentComboBox is { } parentComboBox)
                        parentComboBox.IsPopupOpen = true;
                }
                finally
                {
                    this.isSyncingPopupOpen = false;
                }
            }

            base.OnOpened(e);

            // Runs after base.OnOpened so the items are in place before the text is used to
            // highlight a match.
            if (this.ParentComboBox?.IsEditable == true)
                this.ParentComboBox.HighlightItemFromTextAndPerformCompletion(null);
        }

        /// <summary>
        /// Called when mouse left button is pressed over drop-down button.
        /// </summary>
        /// <returns>
        /// <c>true</c> if focus was forced; otherwise, <c>false</c>.
        /// </returns>
        protected override bool SetFocusForPopupTogglePointerPressed()
        {
            // When keyboard drops are blocked, a pointer press puts focus in the parent's text
            // field rather than on this button. The result is false when there is no parent or
            // text field.
            if (!this.AreKeyboardDropsAllowed)
                return this.ParentComboBox?.TextBox?.Focus() ?? false;

            return base.SetFocusForPopupTogglePointerPressed();
        }

        /// <summary>
        /// Updates the placement of the popup.
        /// </summary>
        protected override void UpdatePopupPlacement()
        {
            this.HandleDataBindings();

            // The base placement runs first so the settings below replace it, anchoring the popup
            // under the whole combo box rather than this button.
            base.UpdatePopupPlacement();

            if (this.ParentComboBox is { } parentComboBox && this.Popup is { } popup)
            {
                popup.PlacementTarget = parentComboBox;
                popup.Placement = PlacementMode.Bottom;
            }
        }

        private void ClosePopup()
        {
            this.Close();
            if (this.ParentComboBox is { } parent)
                parent.Focus(NavigationMethod.Tab);
        }
    }
}
