namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
  using global::Avalonia.Interactivity;



/// <summary>
  /// Provides data for the QuickAccessToolBarItemAdding routed event.
  /// </summary>
  public class RibbonQuickAccessToolBarItemAddingEventArgs : CancelRoutedEventArgs
  {

    private readonly string key;
    /// <summary>
    /// Not readonly, unlike key, because handlers of the Adding event may replace the item before
    /// it is added.
    /// </summary>
    private object item;

    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonQuickAccessToolBarItemAddingEventArgs"/> class.
    /// </summary>
    public RibbonQuickAccessToolBarItemAddingEventArgs(string key, object item)
      : base()
    {
      this.RoutedEvent = Ribbon.QuickAccessToolBarItemAddingEvent;
      this.key = key;
      // Assigned through the property setter, so the constructor uses the same path that handlers
      // use to swap the item.
      this.Item = item;
    }

    /// <summary>
    /// Gets the key assigned to the item to add to the Ribbon quick access toolbar.
    /// </summary>
    public string Key
    {
      get { return this.key; }
    }

    /// <summary>
    /// Gets or sets the item to add to the Ribbon quick access toolbar.
    /// </summary>
    public object Item
    {
      get { return this.item; }
      // Whatever value is here after the handlers run is the item that the add should use, and no
      // null check is made.
      set { this.item = value; }
    }

  }

}
