using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents the container of one group of items: a header followed by the group's items.
/// </summary>
public class GroupItem : HeaderedItemsControl {
}
