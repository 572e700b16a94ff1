namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies how a <see cref="Badge"/> is presented.
/// </summary>
public enum BadgeKind {
	/// <summary>A dot when the badge has no content, otherwise its content.</summary>
	Default = 0,
	/// <summary>Always a dot.</summary>
	Dot,
	/// <summary>Always the content.</summary>
	Content,
}
