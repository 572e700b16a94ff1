namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
  using global::Avalonia.Interactivity;



/// <summary>
  /// Provides data for the QuickAccessToolBarItemAdded routed event.
  /// </summary>
  public class RibbonQuickAccessToolBarItemAddedEventArgs : RoutedEventArgs
  {

    /// <summary>
    /// Both fields are readonly, so handlers of the Added event see the key and item exactly as
    /// they were passed in and cannot change them after the add.
    /// </summary>
    private readonly string key;
    private readonly object item;

    /// <summary>
    /// Initializes a new instance of the <see cref="RibbonQuickAccessToolBarItemAddedEventArgs"/> class.
    /// </summary>
    public RibbonQuickAccessToolBarItemAddedEventArgs(string key, object item)
      : base()
    {
      // The routed event is fixed here, so a raising call does not need to set it before routing
      // these args.
      this.RoutedEvent = Ribbon.QuickAccessToolBarItemAddedEvent;
      this.key = key;
      this.item = item;
    }

    /// <summary>
    /// Gets the key assigned to the item added to the Ribbon quick access toolbar.
    /// </summary>
    public string Key
    {
      get { return this.key; }
    }

    /// <summary>
    /// Gets the item added to the Ribbon quick access toolbar.
    /// </summary>
    public object Item
    {
      get { return this.item; }
    }

  }

}
