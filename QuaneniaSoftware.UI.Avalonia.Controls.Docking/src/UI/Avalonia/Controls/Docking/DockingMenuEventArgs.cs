namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using global::Avalonia.Controls;

/// <summary>
/// Provides data for the menu being displayed in a <see cref="DockingManager"/>.
/// </summary>
public class DockingMenuEventArgs : DockingWindowEventArgs
{
    // Private fields
    private MenuFlyout menu;
    private readonly DockingMenuKind kind;

    /// <summary>
    /// Starts as null until something assigns it; because it is static, every caller sees the same
    /// instance and its Menu.
    /// </summary>
    internal static DockingMenuEventArgs sharedInstance;

    /// <summary>
    /// Initializes a new instance of the <see cref="DockingMenuEventArgs"/> class.
    /// </summary>
    /// <param name="kind">A <see cref="DockingMenuKind"/> enumeration value indicating the kind of menu to display.</param>
    public DockingMenuEventArgs(DockingMenuKind kind)
    {
        this.kind = kind;
    }

    /// <summary>
    /// Gets or sets the menu.
    /// </summary>
    /// <value>
    /// An <see cref="MenuFlyout"/> object containing the menu, if any.
    /// </value>
    public MenuFlyout Menu
    {
        get => this.menu;
        // Any handler can set or replace the menu, including with null, so readers should expect
        // it to be empty.
        set => this.menu = value;
    }

    /// <summary>
    /// Gets the kind of menu to display.
    /// </summary>
    /// <value>A value from the <see cref="DockingMenuKind"/> enumeration.</value>
    public DockingMenuKind Kind
    {
        get => kind;
    }

    /// <summary>
    /// Lets callers check for null before using GetSharedInstance, which returns null until an
    /// instance is assigned.
    /// </summary>
    internal static bool HasNoSharedInstance()
    {
        return sharedInstance is null;
    }

    internal static DockingMenuEventArgs GetSharedInstance()
    {
        return sharedInstance;
    }
}
