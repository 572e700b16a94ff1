using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// A standard implementation of IKeyTipTextGenerator.
/// </summary>
public class KeyTipTextGenerator : IKeyTipTextGenerator {
	private static readonly Regex LowercaseRegex;
	private static readonly Regex OtherLetterRegex;
	private static readonly Regex UppercaseRegex;
	private static readonly Regex NumericRegex;
	private static readonly Regex LowercaseWithinWordRegex;
	private static readonly Regex UppercaseWithinWordRegex;

	/// <summary>
	/// Initializes static members of the <see cref="KeyTipTextGenerator"/> class.
	/// </summary>
	static KeyTipTextGenerator() {
		// The lookahead needs two more word characters, so a letter starting a word of three or
		// more characters wins over a one- or two-letter word such as "of".
		LowercaseWithinWordRegex = new Regex(@"\b(\p{Ll})(?=\w{2,})", RegexOptions.Compiled);
		LowercaseRegex = new Regex(@"\b(\p{Ll})", RegexOptions.Compiled);
		UppercaseWithinWordRegex = new Regex(@"\b([\p{Lu}\d])(?=\w{2,})", RegexOptions.Compiled);
		OtherLetterRegex = new Regex(@"\b(\p{Lo})", RegexOptions.Compiled);
		// Only a leading number of one or two digits counts, so "24 Point" gives "24", while a
		// longer run such as "100" falls through to the later patterns.
		NumericRegex = new Regex(@"^(\d{1,2})\b", RegexOptions.Compiled);
		UppercaseRegex = new Regex(@"\b([\p{Lu}\d])", RegexOptions.Compiled);
	}

	/// <summary>
	/// Returns an enumerable of Regex values that are used to match
	/// and generate key tip text values.
	/// </summary>
	/// <returns>
	/// An <see cref="IEnumerable{T}"/>.
	/// </returns>
	private static IEnumerable<Regex> GetRegexes() {
		// Numeric (e.g. 24A)
		yield return NumericRegex;

		// First uppercase letter or number within a word
		yield return UppercaseWithinWordRegex;

		// First lowercase letter within a word
		yield return LowercaseWithinWordRegex;

		// Any uppercase letter or number
		yield return UppercaseRegex;

		// Any lowercase letter
		yield return LowercaseRegex;

		// Any other letter
		yield return OtherLetterRegex;
	}

	/// <summary>
	/// Generates a key tip based on the specified command.
	/// </summary>
	/// <param name="command">The <see cref="ICommand"/>.</param>
	/// <returns>The generated key tip.</returns>
	public virtual string FromCommand(ICommand command) {
		// Commands carry no text to derive a tip from, so subclasses must override this to supply
		// one.
		return null;
	}

	/// <summary>
	/// Generates a key tip based on the specified key gesture.
	/// </summary>
	/// <param name="keyGesture">The <see cref="KeyGesture"/>.</param>
	/// <returns>The generated key tip.</returns>
	public virtual string FromKeyGesture(global::Avalonia.Input.KeyGesture keyGesture) {
		if (keyGesture is not null) {
			// Only single-letter key names such as "A" qualify; keys like "F5" or "Delete" give
			// null.
			string key = keyGesture.Key.ToString();
			if (key is not null && (key.Length == 1 && char.IsLetter(key[0])))
				return key[0].ToString();
		}
		return null;
	}

	/// <summary>
	/// Generates a key tip based on the specified text.
	/// </summary>
	/// <param name="label">The <see cref="string"/>.</param>
	/// <returns>The generated key tip.</returns>
	public virtual string FromLabel(string label) {
		if (!string.IsNullOrWhiteSpace(label)) {
			// Regexes are tried in priority order and the first match wins, so "24 Point" yields
			// "24" while "Open file" yields "O". Each pattern captures group 1, which is
			// upper-cased before return.
			foreach (Regex regex in GetRegexes()) {
				Match m = regex.Match(label);
				if (m.Success)
					return m.Groups[1].Value.ToUpper();
			}
		}
		// Null, whitespace-only or symbol-only text gives null.
		return null;
	}
}
