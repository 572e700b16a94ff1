namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// Specifies the names of the string resources of the assembly.
/// </summary>
public enum SRName {

	/// <summary>The text of the button that copies the details of an exception prompt.</summary>
	UIExceptionPromptCopyButtonText,

	/// <summary>The label above the details of an exception prompt.</summary>
	UIExceptionPromptDetailsLabelText,

	/// <summary>The text of the details toggle of an exception prompt while the details are hidden.</summary>
	UIExceptionPromptToggleDetailsCollapsedText,

	/// <summary>The text of the details toggle of an exception prompt while the details are shown.</summary>
	UIExceptionPromptToggleDetailsExpandedText,

}
