using System;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
	/// <summary>
	/// Represents properties used to create a <see cref="UserPromptWindow"/>.
	/// </summary>
	public class UserPromptWindowOptions
	{
		/// <summary>
		/// Gets or sets a value indicating whether to enable resizing.
		/// </summary>
		/// <value>
		/// <see langword="true"/> to enable resizing; otherwise, <see langword="false"/>.
		/// </value>
		public bool? CanResize { get; set; }

		/// <summary>
		/// Gets or sets the chromed decorations options.
		/// </summary>
		/// <value>The chromed decorations options.</value>
		public ChromedDecorations? ChromedDecorations { get; set; }

		/// <summary>
		/// Gets or sets an <see cref="Action{UserPromptWindow}"/> delegate that provides unregistered initialization actions
		/// for the window after primary construction has completed, but before it is shown.
		/// </summary>
		/// <value>An <see cref="Action{UserPromptWindow}"/> delegate that provides unregistered
		/// initialization actions for the window after primary construction has completed,
		/// but before it is shown.</value>
		public Action<UserPromptWindow>? InitializeAction { get; set; }

		/// <summary>
		/// Gets or sets the owner.
		/// </summary>
		/// <value>The owner</value>
		public Window? Owner { get; set; }

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title to use for the window.</value>
		public string? Title { get; set; }
	}
}
