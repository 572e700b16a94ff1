using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;

namespace QuaneniaSoftware.Properties.Bars;

/// <summary>
/// A strongly-typed resource class for looking up localized strings.
/// </summary>
[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
public class Resources {

	private static ResourceManager? resourceManager;
	private static CultureInfo? resourceCulture;

	[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
	internal Resources() {
	}

	/// <summary>
	/// Gets the cached <see cref="System.Resources.ResourceManager"/> used by this class.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public static ResourceManager ResourceManager {
		get {
			if (resourceManager == null)
				resourceManager = new ResourceManager("QuaneniaSoftware.Properties.Bars.Resources", typeof(Resources).Assembly);
			return resourceManager;
		}
	}

	/// <summary>
	/// Gets or sets the culture used for resource lookups.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public static CultureInfo? Culture {
		get => resourceCulture;
		set => resourceCulture = value;
	}

	public static string UIApplicationButtonText => ResourceManager.GetString("UIApplicationButtonText", resourceCulture);

	public static string UIBarGalleryMoreButtonText => ResourceManager.GetString("UIBarGalleryMoreButtonText", resourceCulture);

	public static string UIBarGalleryScrollDownButtonText => ResourceManager.GetString("UIBarGalleryScrollDownButtonText", resourceCulture);

	public static string UIBarGalleryScrollUpButtonText => ResourceManager.GetString("UIBarGalleryScrollUpButtonText", resourceCulture);

	public static string UIExternalHeaderFormatText => ResourceManager.GetString("UIExternalHeaderFormatText", resourceCulture);

	public static string UINamedColorShadeDarkerFormatText => ResourceManager.GetString("UINamedColorShadeDarkerFormatText", resourceCulture);

	public static string UINamedColorShadeLighterFormatText => ResourceManager.GetString("UINamedColorShadeLighterFormatText", resourceCulture);

	public static string UIRecentDocumentControlDateTimeColumnText => ResourceManager.GetString("UIRecentDocumentControlDateTimeColumnText", resourceCulture);

	public static string UIRecentDocumentControlNameColumnText => ResourceManager.GetString("UIRecentDocumentControlNameColumnText", resourceCulture);

	public static string UIRecentDocumentGroupFutureText => ResourceManager.GetString("UIRecentDocumentGroupFutureText", resourceCulture);

	public static string UIRecentDocumentGroupOlderText => ResourceManager.GetString("UIRecentDocumentGroupOlderText", resourceCulture);

	public static string UIRecentDocumentGroupOtherText => ResourceManager.GetString("UIRecentDocumentGroupOtherText", resourceCulture);

	public static string UIRecentDocumentGroupPinnedText => ResourceManager.GetString("UIRecentDocumentGroupPinnedText", resourceCulture);

	public static string UIRecentDocumentGroupTodayText => ResourceManager.GetString("UIRecentDocumentGroupTodayText", resourceCulture);

	public static string UIRecentDocumentGroupYesterdayText => ResourceManager.GetString("UIRecentDocumentGroupYesterdayText", resourceCulture);

	public static string UIRecentDocumentItemMenuItemOpenText => ResourceManager.GetString("UIRecentDocumentItemMenuItemOpenText", resourceCulture);

	public static string UIRecentDocumentItemMenuItemPinText => ResourceManager.GetString("UIRecentDocumentItemMenuItemPinText", resourceCulture);

	public static string UIRecentDocumentItemMenuItemUnpinText => ResourceManager.GetString("UIRecentDocumentItemMenuItemUnpinText", resourceCulture);

	public static string UIRibbonGroupOverflowButtonText => ResourceManager.GetString("UIRibbonGroupOverflowButtonText", resourceCulture);

	public static string UIRibbonMenuHeaderCustomizeQatText => ResourceManager.GetString("UIRibbonMenuHeaderCustomizeQatText", resourceCulture);

	public static string UIRibbonMenuHeaderRibbonLayoutText => ResourceManager.GetString("UIRibbonMenuHeaderRibbonLayoutText", resourceCulture);

	public static string UIRibbonMenuHeaderShowRibbonText => ResourceManager.GetString("UIRibbonMenuHeaderShowRibbonText", resourceCulture);

	public static string UIRibbonMenuItemAddGalleryToQatText => ResourceManager.GetString("UIRibbonMenuItemAddGalleryToQatText", resourceCulture);

	public static string UIRibbonMenuItemAddGroupToQatText => ResourceManager.GetString("UIRibbonMenuItemAddGroupToQatText", resourceCulture);

	public static string UIRibbonMenuItemAddToQatText => ResourceManager.GetString("UIRibbonMenuItemAddToQatText", resourceCulture);

	public static string UIRibbonMenuItemAllFilterText => ResourceManager.GetString("UIRibbonMenuItemAllFilterText", resourceCulture);

	public static string UIRibbonMenuItemAlwaysShowRibbonText => ResourceManager.GetString("UIRibbonMenuItemAlwaysShowRibbonText", resourceCulture);

	public static string UIRibbonMenuItemClassicRibbonText => ResourceManager.GetString("UIRibbonMenuItemClassicRibbonText", resourceCulture);

	public static string UIRibbonMenuItemCollapseRibbonText => ResourceManager.GetString("UIRibbonMenuItemCollapseRibbonText", resourceCulture);

	public static string UIRibbonMenuItemHideQatItemLabelsText => ResourceManager.GetString("UIRibbonMenuItemHideQatItemLabelsText", resourceCulture);

	public static string UIRibbonMenuItemHideQatText => ResourceManager.GetString("UIRibbonMenuItemHideQatText", resourceCulture);

	public static string UIRibbonMenuItemMinimizeText => ResourceManager.GetString("UIRibbonMenuItemMinimizeText", resourceCulture);

	public static string UIRibbonMenuItemRemoveFromQatText => ResourceManager.GetString("UIRibbonMenuItemRemoveFromQatText", resourceCulture);

	public static string UIRibbonMenuItemShowAboveRibbonText => ResourceManager.GetString("UIRibbonMenuItemShowAboveRibbonText", resourceCulture);

	public static string UIRibbonMenuItemShowBelowRibbonText => ResourceManager.GetString("UIRibbonMenuItemShowBelowRibbonText", resourceCulture);

	public static string UIRibbonMenuItemShowQatItemLabelsText => ResourceManager.GetString("UIRibbonMenuItemShowQatItemLabelsText", resourceCulture);

	public static string UIRibbonMenuItemShowQatText => ResourceManager.GetString("UIRibbonMenuItemShowQatText", resourceCulture);

	public static string UIRibbonMenuItemSimplifiedRibbonText => ResourceManager.GetString("UIRibbonMenuItemSimplifiedRibbonText", resourceCulture);

	public static string UIRibbonOptionsButtonDescription => ResourceManager.GetString("UIRibbonOptionsButtonDescription", resourceCulture);

	public static string UIRibbonOptionsButtonText => ResourceManager.GetString("UIRibbonOptionsButtonText", resourceCulture);

	public static string UIRibbonQatCustomizeButtonText => ResourceManager.GetString("UIRibbonQatCustomizeButtonText", resourceCulture);

	public static string UIRibbonQatOverflowButtonText => ResourceManager.GetString("UIRibbonQatOverflowButtonText", resourceCulture);

	public static string UIRibbonTabItemOverflowButtonText => ResourceManager.GetString("UIRibbonTabItemOverflowButtonText", resourceCulture);

	public static string UIStandaloneToolBarOverflowButtonText => ResourceManager.GetString("UIStandaloneToolBarOverflowButtonText", resourceCulture);

}
