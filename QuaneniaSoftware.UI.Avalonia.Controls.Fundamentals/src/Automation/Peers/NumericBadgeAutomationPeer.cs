using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents the automation peer class for the <see cref="NumericBadge" /> class.
/// </summary>
public class NumericBadgeAutomationPeer : BadgeAutomationPeer, IValueProvider {

	/// <summary>
	/// Initializes a new instance of the <see cref="NumericBadgeAutomationPeer" /> class.
	/// </summary>
	public NumericBadgeAutomationPeer(NumericBadge owner) : base(owner) {}

    /// <inheritdoc />
    /// 
    public bool IsReadOnly {
        get {
            // The count can only be read through automation; writes are always rejected.
            return true;
        }
    }

    /// <inheritdoc />
    /// 
    void IValueProvider.SetValue(string value) {
        // This always throws because the value provider is read-only.
        throw new InvalidOperationException();
    }

    /// <inheritdoc />
    /// 
    public string Value {
        get {
            // The Owner is always a NumericBadge, because the constructor only accepts that type.
            return ((NumericBadge)Owner).Count.ToString();
        }
    }

    /// <inheritdoc />
    /// 
    protected override string? GetLocalizedControlTypeCore() {
        return "numeric badge";
    }

} 
