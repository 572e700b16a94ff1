using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
    [TemplatePartAttribute(Name="PART_ContextualTabGroupItemsControl", Type=typeof(RibbonContextualTabGroupItemsControl))]
    [TemplatePartAttribute(Name="PART_FooterPresenter", Type=typeof(ContentPresenter))]
    [TemplatePartAttribute(Name="PART_PrimaryContentHost", Type=typeof(Decorator))]
    [TemplatePartAttribute(Name="PART_PrimaryContent", Type=typeof(Control))]
    [TemplatePartAttribute(Name="PART_TabHeaderItemsControl", Type=typeof(RibbonTabHeaderItemsControl))]
    [TemplatePartAttribute(Name="PART_TabRowToolBarPresenter", Type=typeof(ContentPresenter))]
    [TemplatePartAttribute(Name="PART_QatAbovePresenter", Type=typeof(ContentPresenter))]
    [TemplatePartAttribute(Name="PART_QatBelowPresenter", Type=typeof(ContentPresenter))]
    [TemplatePartAttribute(Name="PART_ApplicationButtonPresenter", Type=typeof(ContentPresenter))]
    [PseudoClassesAttribute(":minimized")]
    public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl
    {
        private ICloneService cloneService;
        private RibbonContextualTabGroupItemsControl contextualTabGroupItemsControl;
        /// <summary>
        /// Like the other bool fields here, this starts as false on each new instance.
        /// </summary>
        private bool isSelectionChanging;
        private bool isTabsUpdatePending;
        private RibbonTabHeaderItemsControl tabHeaderItemsControl;
        private bool isLayoutModeChanging;
        /// <summary>
        /// The generic argument fixes the parameter type this command field holds: here a
        /// RibbonLayoutMode. The other DelegateCommand fields are typed the same way.
        /// </summary>
        private DelegateCommand<RibbonLayoutMode> changeLayoutModeCommand;
        /// <summary>
        /// This field is static and readonly: all instances share one logger, and it is not
        /// reassigned once the type is initialized.
        /// </summary>
        private static readonly Logger logger;
        public static readonly StyledProperty<bool> AreTabsVisibleProperty;
        
        public static readonly StyledProperty<bool> CanChangeLayoutModeProperty;
        
        public static readonly StyledProperty<ICommand> ClearFooterCommandProperty;
        
        public static readonly StyledProperty<IList> ContextualTabGroupsProperty;
        
        public static readonly StyledProperty<object> FooterContentProperty;
        
        /// <summary>
        /// Identifies the <see cref="FooterControl"/> dependency property.
        /// </summary>
        internal static readonly StyledProperty<RibbonFooterControl> FooterControlProperty;
        /// <summary>
        /// This is an attached property, so its value can be set on elements other than the Ribbon
        /// as well as on the Ribbon itself.
        /// </summary>
        public static readonly AttachedProperty<RibbonGroupLabelMode> GroupLabelModeProperty;
        /// <summary>
        /// Identifies the <see cref="IsAnimationEnabled"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsAnimationEnabledProperty;
        
        /// <summary>
        /// Identifies the <see cref="IsCollapsed"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsCollapsedProperty;
        
        /// <summary>
        /// Identifies the <see cref="IsCollapsible"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsCollapsibleProperty;
        
        /// <summary>
        /// Identifies the <see cref="IsContentContainerVisible"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsContentContainerVisibleProperty;
        
        /// <summary>
        /// Identifies the <see cref="IsOptionsButtonVisible"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsOptionsButtonVisibleProperty;
        
        /// <summary>
        /// Identifies the <see cref="ItemContainerTemplateSelector"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<QuaneniaSoftware.UI.Avalonia.Controls.Templates.IItemContainerTemplateSelector> ItemContainerTemplateSelectorProperty;
        
        public static readonly StyledProperty<bool> IsFooterSeparatorVisibleProperty;
        
        public static readonly StyledProperty<bool> IsFooterVisibleProperty;
        
        /// <summary>
        /// Identifies the attached <see cref="LayoutMode"/> dependency property.
        /// </summary>
        public static readonly AttachedProperty<RibbonLayoutMode> LayoutModeProperty;
        
        public static readonly StyledProperty<string> OptionsButtonKeyTipTextProperty;
        
        public static readonly StyledProperty<string> OptionsButtonLabelProperty;
        
        public static readonly StyledProperty<object> OptionsButtonToolTipProperty;
        
        /// <summary>
        /// This field is readonly, so it can be assigned only during construction and never
        /// replaced afterwards.
        /// </summary>
        private readonly ICommand clearFooterCommand;
        
        private ContentPresenter footerPresenter;
        private Control primaryContent;
        private Decorator primaryContentHost;
        private bool isUpdatingCollapsed;
        private bool isUpdatingMinimized;
        private bool isClosingMinimizedPopup;
        
        
        /// <summary>
        /// The identifier is internal, so code outside this assembly cannot get or set this value
        /// through it. The footer control, backstage, quick access toolbar and tab-row toolbar
        /// identifiers follow the same rule.
        /// </summary>
        internal static readonly StyledProperty<RibbonApplicationButton> ApplicationButtonProperty;
        
        public static readonly StyledProperty<object> ApplicationButtonContentProperty;
        
        public static readonly StyledProperty<ControlTheme> ApplicationButtonThemeProperty;
        
        /// <summary>
        /// Identifies the <see cref="Backstage"/> dependency property.
        /// </summary>
        internal static readonly StyledProperty<RibbonBackstage> BackstageProperty;
        
        /// <summary>
        /// Identifies the <see cref="BackstageContent"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<object> BackstageContentProperty;
        
        /// <summary>
        /// Identifies the <see cref="BackstageTheme"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<ControlTheme> BackstageThemeProperty;
        
        /// <summary>
        /// Identifies the <see cref="IsApplicationButtonVisible"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsApplicationButtonVisibleProperty;
        
        private ContentPresenter applicationButtonPresenter;
        
        public static readonly RoutedEvent<RoutedEventArgs> IsCollapsedChangedEvent;
        
        public static readonly RoutedEvent<RoutedEventArgs> IsMinimizedChangedEvent;
        
        /// <summary>
        /// Handlers of this event receive BarMenuEventArgs.
        /// </summary>
        public static readonly RoutedEvent<BarMenuEventArgs> MenuOpeningEvent;
        
        /// <summary>
        /// This event is declared as a non-generic RoutedEvent, so unlike MenuOpeningEvent the
        /// declaration does not fix the type of its arguments. The same holds for the other three
        /// quick access toolbar events.
        /// </summary>
        public static readonly RoutedEvent QuickAccessToolBarItemAddingEvent;
        
        public static readonly RoutedEvent QuickAccessToolBarItemAddedEvent;
        
        public static readonly RoutedEvent QuickAccessToolBarLocationChangedEvent;
        
        public static readonly RoutedEvent QuickAccessToolBarModeChangedEvent;
        private DelegateCommand<bool> setIsMinimizedCommand;
        
        /// <summary>
        /// Identifies the <see cref="IsMinimizable"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsMinimizableProperty;
        
        /// <summary>
        /// Identifies the <see cref="IsMinimized"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsMinimizedProperty;
        
        /// <summary>
        /// Identifies the <see cref="IsMinimizedPopupOpen"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsMinimizedPopupOpenProperty;
        private DelegateCommand<AvaloniaObject> addToQuickAccessToolBarCommand;
        private DelegateCommand<AvaloniaObject> removeFromQuickAccessToolBarCommand;
        private DelegateCommand<RibbonQuickAccessToolBarLocation> setQuickAccessToolBarLocationCommand;
        private DelegateCommand<RibbonQuickAccessToolBarMode> setQuickAccessToolBarModeCommand;
        private DelegateCommand<object> customizeQuickAccessToolBarCommand;
        private bool isUpdatingQuickAccessToolBar;
        
        /// <summary>
        /// Identifies the <see cref="AllowExternalQuickAccessToolBarHost"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> AllowExternalQuickAccessToolBarHostProperty;
        
        /// <summary>
        /// Identifies the <see cref="AllowLabelsOnQuickAccessToolBar"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> AllowLabelsOnQuickAccessToolBarProperty;
        
        public static readonly StyledProperty<bool> IsQuickAccessToolBarSeparatorVisibleProperty;
        
        public static readonly StyledProperty<object> QuickAccessToolBarContentProperty;
        
        /// <summary>
        /// Identifies the <see cref="QuickAccessToolBar"/> dependency property.
        /// </summary>
        internal static readonly StyledProperty<RibbonQuickAccessToolBar> QuickAccessToolBarProperty;
        
        public static readonly StyledProperty<RibbonQuickAccessToolBarLocation> QuickAccessToolBarLocationProperty;
        
        public static readonly StyledProperty<RibbonQuickAccessToolBarMode> QuickAccessToolBarModeProperty;
        
        public static readonly StyledProperty<ControlTheme> QuickAccessToolBarThemeProperty;
        
        private ContentPresenter qatAbovePresenter;
        private ContentPresenter qatBelowPresenter;
        
        private bool isUpdatingTabRowToolBar;
        
        public static readonly StyledProperty<object> TabRowToolBarContentProperty;
        
        /// <summary>
        /// Identifies the <see cref="TabRowToolBar"/> dependency property.
        /// </summary>
        internal static readonly StyledProperty<RibbonTabRowToolBar> TabRowToolBarProperty;
        
        public static readonly StyledProperty<ControlTheme> TabRowToolBarThemeProperty;
        private ContentPresenter tabRowToolBarPresenter;
        private TopLevel topLevel;
        private RibbonQuickAccessToolBarHost externalQuickAccessToolBarHost;
        /// <summary>
        /// This field is static, so every Ribbon in the process shares one value instead of each
        /// window holding its own. Code that reads it may get a Ribbon that belongs to a different
        /// window.
        /// </summary>
        internal static Ribbon activeRibbon;
        
        /// <summary>
        /// Identifies the <see cref="IsBackstageOpen"/> dependency property.
        /// </summary>
        public static readonly StyledProperty<bool> IsBackstageOpenProperty;
        
        /// <summary>
        /// Hosts the backstage over the window while it is open; made again when the backstage changes.
        /// </summary>
        private RibbonBackstageOverlayHost backstageOverlayHost;
        private bool hasPreparedItemContainer;
        /// <summary>
        /// Set when the minimized popup is opened from the keyboard, until focus moves into it.
        /// </summary>
        private bool isFocusPending;
        private bool isFooterControlContainerGenerated;
        private bool isQuickAccessToolBarContainerGenerated;
        private bool isTabRowToolBarContainerGenerated;
        private readonly DelegateCommand<object> minimizedPopupCommand;
        private readonly DelegateCommand<object> nextItemCommand;
        private DelegateCommand<object> toggleAllowLabelsOnQuickAccessToolBarCommand;
        /// <summary>
        /// The tab items whose headers the tab header items control shows.
        /// </summary>
        private readonly ObservableCollection<RibbonTabItem> visibleTabItems = new ObservableCollection<RibbonTabItem>();
    }
}
