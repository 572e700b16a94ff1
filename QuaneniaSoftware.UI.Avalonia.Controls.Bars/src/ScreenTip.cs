namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using Media;
using Primitives;
using System;
using System.ComponentModel;

/// <summary>
/// Represents a screen tip for a user interface element.
/// </summary>
/// <threadsafety static="true" instance="false" />
[ToolboxItem(false)]
public class ScreenTip : ToolTip {
	/// <summary>
	/// These back the Has* direct properties and change only through the class handlers in the
	/// static constructor, which track whether each value is non-null.
	/// </summary>
	private bool hasContent;
	private bool hasHeader;
	private bool hasFooter;
	/// <summary>
	/// Set only by the internal constructor. IsImplicitlyCreatedWithHeaderText returns false for
	/// any tip where this is false.
	/// </summary>
	private readonly bool isImplicitlyCreated;
	
	#region Properties
	
	/// <summary>
	/// Identifies the <see cref="ComplexContentWidth"/> property.
	/// </summary>
	public static readonly StyledProperty<double> ComplexContentWidthProperty = AvaloniaProperty.Register<ScreenTip, double>(
		nameof(ComplexContentWidth), defaultValue: 220d);
	
	/// <summary>
	/// Identifies the <see cref="Footer"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> FooterProperty = AvaloniaProperty.Register<ScreenTip, object?>(
		nameof(Footer));
	
	/// <summary>
	/// Identifies the <see cref="FooterTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> FooterTemplateProperty = AvaloniaProperty.Register<ScreenTip, IDataTemplate?>(
		nameof(FooterTemplate));
	
	/// <summary>
	/// Gets a value indicating whether an item has been set to the <see cref="Content"/> property.
	/// </summary>
	public static readonly DirectProperty<ScreenTip, bool> HasContentProperty = AvaloniaProperty.RegisterDirect<ScreenTip, bool>(
		nameof(HasContent), x => x.HasContent);
	
	/// <summary>
	/// Gets a value indicating whether an item has been set to the <see cref="Footer"/> property.
	/// </summary>
	public static readonly DirectProperty<ScreenTip, bool> HasFooterProperty = AvaloniaProperty.RegisterDirect<ScreenTip, bool>(
		nameof(HasFooter), x => x.HasFooter);
	
	/// <summary>
	/// Gets a value indicating whether an item has been set to the <see cref="Header"/> property.
	/// </summary>
	public static readonly DirectProperty<ScreenTip, bool> HasHeaderProperty = AvaloniaProperty.RegisterDirect<ScreenTip, bool>(
		nameof(HasHeader), x => x.HasHeader);
	
	/// <summary>
	/// Identifies the <see cref="Header"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> HeaderProperty = AvaloniaProperty.Register<ScreenTip, object?>(
		nameof(Header));
	
	/// <summary>
	/// Identifies the <see cref="HeaderTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> HeaderTemplateProperty = AvaloniaProperty.Register<ScreenTip, IDataTemplate?>(
		nameof(HeaderTemplate));
	
	/// <summary>
	/// Gets the width of a complex content area.
	/// </summary>
	public double ComplexContentWidth {
		get => GetValue(ComplexContentWidthProperty);
		set => SetValue(ComplexContentWidthProperty, value);
	}
	
	/// <summary>
	/// Gets or sets the content that is displayed in the footer area of the screen tip control.
	/// </summary>
	public object? Footer {
		get => GetValue(FooterProperty);
		set => SetValue(FooterProperty, value);
	}
	
	/// <summary>
	/// Gets or sets the data template used to display the footer area of the screen tip.
	/// </summary>
	public IDataTemplate? FooterTemplate {
		get => GetValue(FooterTemplateProperty);
		set => SetValue(FooterTemplateProperty, value);
	}
	
	/// <summary>
	/// Gets a value indicating whether an item has been set to the <see cref="Content"/> property.
	/// </summary>
	public bool HasContent {
		get => hasContent;
		private set => SetAndRaise(HasContentProperty, ref hasContent, value);
	}
	
	/// <summary>
	/// Gets a value indicating whether an item has been set to the <see cref="Footer"/> property.
	/// </summary>
	public bool HasFooter {
		get => hasFooter;
		private set => SetAndRaise(HasFooterProperty, ref hasFooter, value);
	}
	
	/// <summary>
	/// Gets a value indicating whether an item has been set to the <see cref="Header"/> property.
	/// </summary>
	public bool HasHeader {
		get => hasHeader;
		private set => SetAndRaise(HasHeaderProperty, ref hasHeader, value);
	}
	
	/// <summary>
	/// Gets or sets the content that is displayed in the header area of the screen tip control.
	/// </summary>
	public object? Header {
		get => GetValue(HeaderProperty);
		set => SetValue(HeaderProperty, value);
	}
	
	/// <summary>
	/// Gets or sets the data template used to display the header area of the screen tip.
	/// </summary>
	public IDataTemplate? HeaderTemplate {
		get => GetValue(HeaderTemplateProperty);
		set => SetValue(HeaderTemplateProperty, value);
	}
	
	#endregion
	
	/// <summary>
	/// Initializes the <see cref="ScreenTip" /> type.
	/// </summary>
	static ScreenTip() {
		ContentProperty.Changed.AddClassHandler<ScreenTip>((screenTip, e) => {
			// Only nullness counts, so an empty string still sets HasContent to true.
			screenTip.HasContent = e.NewValue is not null;
		});
		FooterProperty.Changed.AddClassHandler<ScreenTip>((screenTip, e) => {
			// The flag is updated before OnFooterChanged runs, so overrides see the new HasFooter
			// value. The header handler follows the same order.
			screenTip.HasFooter = e.NewValue is not null;
			screenTip.OnFooterChanged(e.OldValue, e.NewValue);
		});
		FooterTemplateProperty.Changed.AddClassHandler<ScreenTip>((screenTip, e) => {
			screenTip.OnFooterTemplateChanged(e.OldValue as IDataTemplate, e.NewValue as IDataTemplate);
		});
		HeaderProperty.Changed.AddClassHandler<ScreenTip>((screenTip, e) => {
			screenTip.HasHeader = e.NewValue is not null;
			screenTip.OnHeaderChanged(e.OldValue, e.NewValue);
		});
		HeaderTemplateProperty.Changed.AddClassHandler<ScreenTip>((screenTip, e) => {
			screenTip.OnHeaderTemplateChanged(e.OldValue as IDataTemplate, e.NewValue as IDataTemplate);
		});
		
		// This is registered for every Control, not just ScreenTip, so the service learns whenever
		// any control's tooltip opens or closes. Any new value other than a boxed true, including
		// an unset value, clears the current screen tip.
		ToolTip.IsOpenProperty.Changed.AddClassHandler<Control>((uiElement, e) => {
			if (!true.Equals(e.NewValue)) {
				ScreenTipService.Current.UpdateCurrentScreenTip(null);
			}
			else {
				if (uiElement is Control control) {
					// A tip that is not a ScreenTip, such as a plain string, is reported as null,
					// while the owning control is still passed.
					var screenTip = ToolTip.GetTip(control) as ScreenTip;
					ScreenTipService.Current.UpdateCurrentScreenTip(screenTip, control);
				}
				else ScreenTipService.Current.UpdateCurrentScreenTip(null);
			}
		});
	}
	
	/// <summary>
	/// Creates a new <see cref="ScreenTip" />.
	/// </summary>
	public ScreenTip() {
	}
	
	/// <summary>
	/// Creates a new <see cref="ScreenTip" />.
	/// </summary>
	/// <param name="isImplicitlyCreated">A value indicating whether the screen tip was implicitly created based on the content text.</param>
	internal ScreenTip(bool isImplicitlyCreated)
		: this() {
		this.isImplicitlyCreated = isImplicitlyCreated;
	}
	
	/// <summary>
	/// Returns a value indicating whether the current screen tip was created for the specified header text.
	/// </summary>
	/// <param name="headerText">The expected header text.</param>
	internal bool IsImplicitlyCreatedWithHeaderText(string? headerText) {
		// Matches only header-only tips built by ScreenTipProvider. For example, a label "Paste"
		// with no visible shortcut yields Header "Paste" and no Content, which equals "Paste"
		// exactly (ordinal, case-sensitive). When a shortcut is shown, the provider moves the text
		// into Content, so HasContent makes this false. A null or empty headerText never matches.
		if (!isImplicitlyCreated) return false;
		
		return HasHeader
			&& !string.IsNullOrEmpty(headerText) && (HeaderTemplate is null)
			&& !HasContent && !HasFooter
			&& (Header?.ToString() ?? string.Empty) == headerText;
	}
	
	/// <summary>
	/// Invoked when the <see cref="Footer"/> property value changes.
	/// </summary>
	/// <param name="oldValue">The old value.</param>
	/// <param name="newValue">The new value.</param>
	protected virtual void OnFooterChanged(object? oldValue, object? newValue) {
		// Only an element without a logical parent is adopted, so one that is already in another
		// logical tree stays where it is.
		if (oldValue is ILogical logicalOldValue)
			LogicalChildren.Remove(logicalOldValue);
		if (newValue is ILogical logicalNewValue && logicalNewValue.GetLogicalParent() is null)
			LogicalChildren.Add(logicalNewValue);
	}
	
	/// <summary>
	/// Invoked when the <see cref="FooterTemplate"/> property value changes.
	/// </summary>
	/// <param name="oldValue">The old value.</param>
	/// <param name="newValue">The new value.</param>
	protected virtual void OnFooterTemplateChanged(IDataTemplate? oldValue, IDataTemplate? newValue) {
	}
	
	/// <summary>
	/// Invoked when the <see cref="Header"/> property value changes.
	/// </summary>
	/// <param name="oldValue">The old value.</param>
	/// <param name="newValue">The new value.</param>
	protected virtual void OnHeaderChanged(object? oldValue, object? newValue) {
		if (oldValue is ILogical logicalOldValue)
			LogicalChildren.Remove(logicalOldValue);
		// Non-logical values such as strings stay out of the logical tree.
		if (newValue is not ILogical logicalNewValue) return;
		if (logicalNewValue.GetLogicalParent() is null) {
			LogicalChildren.Add(logicalNewValue);
		}
	}
	
	/// <summary>
	/// Invoked when the <see cref="HeaderTemplate"/> property value changes.
	/// </summary>
	/// <param name="oldValue">The old value.</param>
	/// <param name="newValue">The new value.</param>
	protected virtual void OnHeaderTemplateChanged(IDataTemplate? oldValue, IDataTemplate? newValue) {
	}
	
	/// <inheritdoc/>
	public override string ToString() {
		// The type name and header are included when a header is set; otherwise the base text is
		// used.
		if (Header is not null)
			return $"[Header='{GetType().FullName}{Header}']";
		return base.ToString()!;
	}
}
