namespace QuaneniaSoftware.Properties.Shared;

/// <summary>
/// Specifies the names of the shared string resources.
/// </summary>
public enum SRName {

	/// <summary>The text of an Abort dialog button.</summary>
	DialogAbortButtonText,

	/// <summary>The text of a Cancel dialog button.</summary>
	DialogCancelButtonText,

	/// <summary>The text of a Close dialog button.</summary>
	DialogCloseButtonText,

	/// <summary>The text of a Help dialog button.</summary>
	DialogHelpButtonText,

	/// <summary>The text of an Ignore dialog button.</summary>
	DialogIgnoreButtonText,

	/// <summary>The text of a No dialog button.</summary>
	DialogNoButtonText,

	/// <summary>The text of an OK dialog button.</summary>
	DialogOKButtonText,

	/// <summary>The text of a Retry dialog button.</summary>
	DialogRetryButtonText,

	/// <summary>The text of a Yes dialog button.</summary>
	DialogYesButtonText,

	/// <summary>The name of the error status image, used as a fallback prompt title.</summary>
	UserPromptControl_ServerImageName_Error,

	/// <summary>The name of the information status image, used as a fallback prompt title.</summary>
	UserPromptControl_ServerImageName_Information,

	/// <summary>The name of the absent status image (empty, so no title comes from it).</summary>
	UserPromptControl_ServerImageName_None,

	/// <summary>The name of the question status image, used as a fallback prompt title.</summary>
	UserPromptControl_ServerImageName_Question,

	/// <summary>The name of the warning status image, used as a fallback prompt title.</summary>
	UserPromptControl_ServerImageName_Warning,

	/// <summary>The text of the Close item of a window menu.</summary>
	WindowMenuCloseText,

	/// <summary>The text of the Maximize item of a window menu.</summary>
	WindowMenuMaximizeText,

	/// <summary>The text of the Minimize item of a window menu.</summary>
	WindowMenuMinimizeText,

	/// <summary>The text of the Restore item of a window menu.</summary>
	WindowMenuRestoreText,

}
