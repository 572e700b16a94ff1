namespace QuaneniaSoftware.Properties.Bars;

/// <summary>
/// Names the string resources of the assembly; each member is the name of a resource in <see cref="Resources"/>.
/// </summary>
public enum SRName {
	/// <summary>
	/// The text "File".
	/// </summary>
	UIApplicationButtonText,
	/// <summary>
	/// The text "More".
	/// </summary>
	UIBarGalleryMoreButtonText,
	/// <summary>
	/// The text "Scroll down".
	/// </summary>
	UIBarGalleryScrollDownButtonText,
	/// <summary>
	/// The text "Scroll up".
	/// </summary>
	UIBarGalleryScrollUpButtonText,
	/// <summary>
	/// The text "{0}:".
	/// </summary>
	UIExternalHeaderFormatText,
	/// <summary>
	/// The text "{0}, darker {1}".
	/// </summary>
	UINamedColorShadeDarkerFormatText,
	/// <summary>
	/// The text "{0}, lighter {1}".
	/// </summary>
	UINamedColorShadeLighterFormatText,
	/// <summary>
	/// The text "Date opened".
	/// </summary>
	UIRecentDocumentControlDateTimeColumnText,
	/// <summary>
	/// The text "Name".
	/// </summary>
	UIRecentDocumentControlNameColumnText,
	/// <summary>
	/// The text "Future".
	/// </summary>
	UIRecentDocumentGroupFutureText,
	/// <summary>
	/// The text "Older".
	/// </summary>
	UIRecentDocumentGroupOlderText,
	/// <summary>
	/// The text "Other".
	/// </summary>
	UIRecentDocumentGroupOtherText,
	/// <summary>
	/// The text "Pinned".
	/// </summary>
	UIRecentDocumentGroupPinnedText,
	/// <summary>
	/// The text "Today".
	/// </summary>
	UIRecentDocumentGroupTodayText,
	/// <summary>
	/// The text "Yesterday".
	/// </summary>
	UIRecentDocumentGroupYesterdayText,
	/// <summary>
	/// The text "Open".
	/// </summary>
	UIRecentDocumentItemMenuItemOpenText,
	/// <summary>
	/// The text "Pin to list".
	/// </summary>
	UIRecentDocumentItemMenuItemPinText,
	/// <summary>
	/// The text "Unpin from list".
	/// </summary>
	UIRecentDocumentItemMenuItemUnpinText,
	/// <summary>
	/// The text "More options".
	/// </summary>
	UIRibbonGroupOverflowButtonText,
	/// <summary>
	/// The text "Customize Quick Access Toolbar".
	/// </summary>
	UIRibbonMenuHeaderCustomizeQatText,
	/// <summary>
	/// The text "Ribbon layout".
	/// </summary>
	UIRibbonMenuHeaderRibbonLayoutText,
	/// <summary>
	/// The text "Show ribbon".
	/// </summary>
	UIRibbonMenuHeaderShowRibbonText,
	/// <summary>
	/// The text "Add Gallery to Quick Access Toolbar".
	/// </summary>
	UIRibbonMenuItemAddGalleryToQatText,
	/// <summary>
	/// The text "Add Group to Quick Access Toolbar".
	/// </summary>
	UIRibbonMenuItemAddGroupToQatText,
	/// <summary>
	/// The text "Add to Quick Access Toolbar".
	/// </summary>
	UIRibbonMenuItemAddToQatText,
	/// <summary>
	/// The text "All".
	/// </summary>
	UIRibbonMenuItemAllFilterText,
	/// <summary>
	/// The text "Always show ribbon".
	/// </summary>
	UIRibbonMenuItemAlwaysShowRibbonText,
	/// <summary>
	/// The text "Classic ribbon".
	/// </summary>
	UIRibbonMenuItemClassicRibbonText,
	/// <summary>
	/// The text "Collapse the ribbon".
	/// </summary>
	UIRibbonMenuItemCollapseRibbonText,
	/// <summary>
	/// The text "Hide command labels".
	/// </summary>
	UIRibbonMenuItemHideQatItemLabelsText,
	/// <summary>
	/// The text "Hide Quick Access Toolbar".
	/// </summary>
	UIRibbonMenuItemHideQatText,
	/// <summary>
	/// The text "Show tabs only".
	/// </summary>
	UIRibbonMenuItemMinimizeText,
	/// <summary>
	/// The text "Remove from Quick Access Toolbar".
	/// </summary>
	UIRibbonMenuItemRemoveFromQatText,
	/// <summary>
	/// The text "Show above the ribbon".
	/// </summary>
	UIRibbonMenuItemShowAboveRibbonText,
	/// <summary>
	/// The text "Show below the ribbon".
	/// </summary>
	UIRibbonMenuItemShowBelowRibbonText,
	/// <summary>
	/// The text "Show command labels".
	/// </summary>
	UIRibbonMenuItemShowQatItemLabelsText,
	/// <summary>
	/// The text "Show Quick Access Toolbar".
	/// </summary>
	UIRibbonMenuItemShowQatText,
	/// <summary>
	/// The text "Simplified ribbon".
	/// </summary>
	UIRibbonMenuItemSimplifiedRibbonText,
	/// <summary>
	/// The text "Change the layout of the ribbon, and show or hide the Quick Access Toolbar.".
	/// </summary>
	UIRibbonOptionsButtonDescription,
	/// <summary>
	/// The text "Ribbon display options".
	/// </summary>
	UIRibbonOptionsButtonText,
	/// <summary>
	/// The text "Customize Quick Access Toolbar".
	/// </summary>
	UIRibbonQatCustomizeButtonText,
	/// <summary>
	/// The text "More controls".
	/// </summary>
	UIRibbonQatOverflowButtonText,
	/// <summary>
	/// The text "More controls".
	/// </summary>
	UIRibbonTabItemOverflowButtonText,
	/// <summary>
	/// The text "More controls".
	/// </summary>
	UIStandaloneToolBarOverflowButtonText
}
