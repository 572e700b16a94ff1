namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents a list that is built from its items, for setters of an animation or a few windows or controls.
/// </summary>
/// <typeparam name="T">The type of the items.</typeparam>
internal sealed class SetterCollection<T> : List<T> {

	/// <summary>
	/// Initializes a new instance of the <see cref="SetterCollection{T}"/> class.
	/// </summary>
	/// <param name="items">The items.</param>
	public SetterCollection(params T[] items) : base(items) {
	}

}
