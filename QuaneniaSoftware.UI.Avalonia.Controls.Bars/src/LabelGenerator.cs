using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// A standard implementation of ILabelGenerator.
/// </summary>
public class LabelGenerator : ILabelGenerator {
	private static readonly Regex SingleCaseRegex;
	private static readonly Regex KeyRegex;
	private static readonly Regex WordBoundaryRegex;
	private static readonly Regex AcronymRegex;

	/// <summary>
	/// Initializes static members of the <see cref="LabelGenerator"/> class.
	/// </summary>
	static LabelGenerator() {
		SingleCaseRegex = new Regex(@"^(?:[a-z]+|[A-Z]+)$", RegexOptions.Compiled);
		KeyRegex = new Regex(@"^[a-z0-9_-]+$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		WordBoundaryRegex = new Regex(@"((?<=[a-z0-9])(?:[A-Z])|(?<=[a-zA-Z])(?:[0-9]))", RegexOptions.Compiled);
		AcronymRegex = new Regex(@"(?<=[A-Z]+)([A-Z])(?![A-Z]|$)", RegexOptions.Compiled);
	}

	/// <summary>
	/// Formats the first letter of the specified string as uppercase.
	/// </summary>
	/// <param name="value">The <see cref="string"/>.</param>
	/// <returns>The formatted <see cref="string"/>.</returns>
	private static string CapitalizeFirst(string value) {
		// Unlike ToWord, the rest of the string keeps its case.
		switch (value?.Length ?? 0) {
			case 0:
				return value;
			case 1:
				return value.ToUpper();
			default:
				return value[0].ToString().ToUpper() + value.Substring(1);
		}
	}

	/// <summary>
	/// Formats the string as a word.
	/// </summary>
	/// <param name="value">The <see cref="string"/>.</param>
	/// <returns>The formatted <see cref="string"/>.</returns>
	private static string ToWord(string value) {
		switch (value?.Length ?? 0) {
			case 0:
				return value;
			case 1:
				return value.ToUpper();
			default:
				return value[0].ToString().ToUpper() + value.Substring(1).ToLower();
		}
	}

	/// <summary>
	/// Generates a label based on the secified command.
	/// </summary>
	/// <param name="command">The <see cref="ICommand"/>.</param>
	/// <returns>The generated label.</returns>
	public virtual string FromCommand(ICommand command) {
		return null;
	}

	/// <summary>
	/// Generates a label based on the secified key.
	/// </summary>
	/// <param name="key">The <see cref="string"/>.</param>
	/// <returns>The generated label.</returns>
	public virtual string FromKey(string key) {
		if (!string.IsNullOrWhiteSpace(key)) {
			// Keys containing spaces or other symbols are returned unchanged, since they are
			// assumed to be readable already.
			if (KeyRegex.IsMatch(key)) {
				string[] parts = key.Split(new char[] { '-', '_' }, StringSplitOptions.RemoveEmptyEntries);
				// Dashed or underscored keys become one word per part, for example
				// "open-recent_files" gives "Open Recent Files".
				if (parts.Length > 1)
					return string.Join(" ", parts.Select(w => ToWord(w)));
				else {
					// Don't split words with just uppercase or just lowercase characters
					if (SingleCaseRegex.IsMatch(key))
						return ToWord(key);

					// Camel-case path: "saveAs2" becomes "SaveAs2", then "Save As 2" once word
					// boundaries are split.
					string caption = CapitalizeFirst(key) ?? string.Empty;
					// A space goes before an uppercase letter that follows a lowercase letter or
					// digit, and before a digit that follows a letter.
					caption = WordBoundaryRegex.Replace(caption, " $1");
					// Splits a run of capitals before the final capital that starts the next word,
					// so "HTMLFile" becomes "HTML File". A capital at the end of the word is not
					// split.
					caption = string.Join(" ", caption.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(w => AcronymRegex.Replace(w?.Trim() ?? string.Empty, " $1")));
					return caption;
				}
			}
			else
				return key;
		}
		// Null or whitespace-only keys give null.
		return null;
	}
}
