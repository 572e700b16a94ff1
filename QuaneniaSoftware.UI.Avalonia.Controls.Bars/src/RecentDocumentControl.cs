using System;
using System.Collections.Specialized;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using QuaneniaSoftware.Properties.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents the list of recent documents in a <see cref="RibbonBackstage"/>, which orders its
/// <see cref="RecentDocumentItem"/> instances with the pinned ones first, then by the date they were last opened, and
/// heads each run of items with its group: pinned, future, today, yesterday, older or other.
/// </summary>
public class RecentDocumentControl : ItemsControl {
	/// <summary>
	/// Identifies the GroupHeader attached property: the group label shown above an item that starts a group, or
	/// <c>null</c>.
	/// </summary>
	public static readonly AttachedProperty<string?> GroupHeaderProperty =
		AvaloniaProperty.RegisterAttached<RecentDocumentControl, RecentDocumentItem, string?>("GroupHeader");

	private bool isRefreshing;

	/// <summary>
	/// Initializes a new instance of the <see cref="RecentDocumentControl"/> class.
	/// </summary>
	public RecentDocumentControl() {
		this.Items.CollectionChanged += this.OnItemsCollectionChanged;
	}

	/// <summary>
	/// Gets the value of the GroupHeader attached property.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <returns>The group label shown above the item, or <c>null</c>.</returns>
	public static string? GetGroupHeader(RecentDocumentItem item) => item.GetValue(GroupHeaderProperty);

	/// <summary>
	/// Returns the group label of the specified item.
	/// </summary>
	private static string? GetGroupName(RecentDocumentItem item) {
		if (item.IsPinned)
			return SR.GetString(SRName.UIRecentDocumentGroupPinnedText);

		var date = item.LastOpenedDateTime.Date;
		var today = DateTime.Today;
		if (date == DateTime.MinValue.Date)
			return SR.GetString(SRName.UIRecentDocumentGroupOtherText);
		if (date > today)
			return SR.GetString(SRName.UIRecentDocumentGroupFutureText);
		if (date == today)
			return SR.GetString(SRName.UIRecentDocumentGroupTodayText);
		if (date == today.AddDays(-1))
			return SR.GetString(SRName.UIRecentDocumentGroupYesterdayText);
		return SR.GetString(SRName.UIRecentDocumentGroupOlderText);
	}

	private void OnItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => this.Refresh();

	/// <summary>
	/// Orders the items and updates their group headers, after an item was added, pinned or opened.
	/// </summary>
	public void Refresh() {
		if (this.isRefreshing)
			return;

		this.isRefreshing = true;
		try {
			// Items given by the application through ItemsSource, or mixed with other items, keep their order
			if ((this.ItemsSource == null) && this.Items.All(x => x is RecentDocumentItem)) {
				var ordered = this.Items.OfType<RecentDocumentItem>()
					.OrderByDescending(x => x.IsPinned)
					.ThenByDescending(x => x.LastOpenedDateTime)
					.ToList();
				for (var index = 0; index < ordered.Count; index++) {
					if (!ReferenceEquals(this.Items[index], ordered[index])) {
						this.Items.Remove(ordered[index]);
						this.Items.Insert(index, ordered[index]);
					}
				}
			}

			string? previousGroupName = null;
			for (var index = 0; index < this.ItemCount; index++) {
				if ((this.ContainerFromIndex(index) ?? this.Items[index] as Control) is RecentDocumentItem item) {
					var groupName = GetGroupName(item);
					item.SetValue(GroupHeaderProperty, (groupName != previousGroupName) ? groupName : null);
					previousGroupName = groupName;
				}
			}
		}
		finally {
			this.isRefreshing = false;
		}
	}

	/// <inheritdoc />
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		base.PrepareContainerForItemOverride(container, item, index);
		this.Refresh();
	}
}
