namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a service that clones objects, such as bar controls copied into the quick access toolbar or a menu.
/// </summary>
public interface ICloneService {
	/// <summary>
	/// Creates a clone of the specified object.
	/// </summary>
	/// <param name="original">The object to clone.</param>
	/// <param name="options">The options that control the clone.</param>
	/// <returns>The clone.</returns>
	object CreateClone(object original, CloneOptions options);
}
