using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents the automation peer class for the <see cref="Badge" /> class.
/// </summary>
public class BadgeAutomationPeer : ContentControlAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="BadgeAutomationPeer" /> class.
	/// </summary>
	public BadgeAutomationPeer(Badge owner) : base(owner) {
	}

	/// <inheritdoc />
	/// 
	protected override AutomationControlType GetAutomationControlTypeCore() {
		// A badge reports a custom type because no standard control type describes it.
		return AutomationControlType.Custom;
	}

	/// <inheritdoc />
	/// 
	protected override string? GetClassNameCore() {
		// The class name is the runtime type, so subclasses such as NumericBadge report their own
		// name.
		return Owner.GetType().Name;
	}

	/// <inheritdoc />
	/// 
	protected override string? GetLocalizedControlTypeCore() {
		return "badge";
	}

    /// <inheritdoc />
    /// 
    protected override bool IsContentElementCore() {
        // Since it is neither a content nor a control element, the badge is left out of both
        // automation views.
        return false;
    }

    /// <inheritdoc />
    /// 
    protected override bool IsControlElementCore() {
        return false;
	}
} 
