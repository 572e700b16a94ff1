namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a collection of <see cref="ToolWindowContainer"/> objects.
/// </summary>
public class ToolWindowContainerCollection : DeferrableObservableCollection<ToolWindowContainer>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ToolWindowContainerCollection"/> class.
	/// </summary>
	public ToolWindowContainerCollection() : base(null, false)
	{
	}

	/// <summary>
	/// Replaces the items of the collection with the items of the specified collection, which is then emptied.
	/// </summary>
	/// <param name="source">The source <see cref="ToolWindowContainerCollection"/> to take the items from.</param>
	internal void TakeItemsFrom(ToolWindowContainerCollection? source)
	{
		// A null source leaves this collection unchanged rather than clearing it.
		if (source is not null)
		{
			for (var index = this.Count - 1; index >= 0; index--)
				this.RemoveAt(index);

			// Items are copied before the source is emptied, so each container sits in both
			// collections briefly and ends only here.
			this.AddRange(source);

			// Removing from the end avoids shifting remaining items on each removal.
			for (var index = source.Count - 1; index >= 0; index--)
				source.RemoveAt(index);
		}
	}
}
