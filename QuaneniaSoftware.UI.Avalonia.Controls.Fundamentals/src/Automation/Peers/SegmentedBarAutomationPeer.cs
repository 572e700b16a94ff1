using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents the automation peer class for the <see cref="SegmentedBar" /> class.
/// </summary>
public class SegmentedBarAutomationPeer : SelectingItemsControlAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="SegmentedBarAutomationPeer" /> class.
	/// </summary>
	public SegmentedBarAutomationPeer(SegmentedBar owner) : base(owner) {
	}

	/// <inheritdoc />
	/// 
	protected override AutomationControlType GetAutomationControlTypeCore() {
		// The bar is reported as a list, with each segment as a selectable item.
		return AutomationControlType.List;
	}

	/// <inheritdoc />
	/// 
	protected override string? GetLocalizedControlTypeCore() {
		return "segmented bar";
	}
} 
