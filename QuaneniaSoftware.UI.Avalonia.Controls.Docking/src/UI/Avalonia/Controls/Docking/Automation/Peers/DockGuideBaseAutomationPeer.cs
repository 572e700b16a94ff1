namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>Exposes <see cref="DockGuideBase" /> types to Microsoft UI Automation.</summary>
public class DockGuideBaseAutomationPeer : ContentControlAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="DockGuideBaseAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">Instance of the owning <see cref="DockGuideBase" />.</param>
	public DockGuideBaseAutomationPeer(DockGuideBase owner)
		: base(owner) {
	}

	/// <summary>Returns the type name associated with the automation control type.</summary>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Custom;

	/// <summary>Returns a string that uniquely identifies the control associated with the automation peer.</summary>
	protected override string? GetAutomationIdCore() {
		// The id always starts with this prefix; when the owner is not a dock guide it is returned
		// alone.
		string s = "DockGuide";

		if (Owner is DockGuideBase dockGuide) {
			string positionText;

			switch (dockGuide.Side) {
				case Dock.Top:
					positionText = "Top";
					break;
				
				case Dock.Left:
					positionText = "Left";
					break;

				case Dock.Bottom:
					positionText = "Bottom";
					break;

				case Dock.Right:
					positionText = "Right";
					break;

				// Any side value other than the four edges is reported as the center guide.
				default:
					positionText = "Center";
					break;
			}
			// Builds ids such as "DockGuideInnerLeft" or "DockGuideOuterCenter"; inner or outer
			// comes before the position.
			s += ((dockGuide.IsInner) ? "Inner" : "Outer") + positionText;

			// Guides aimed at a tabbed MDI area get an "Mdi" suffix, so "DockGuideInnerCenterMdi"
			// stays distinct from the same guide over a tool area.
			if (dockGuide.Target is TabbedMdiHost or TabbedMdiContainer)
				s += "Mdi";
		}

		return s;
	}
	
	/// <summary>Returns the class name for the automation peer.</summary>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <summary>
	/// Returns the control type for the automation peer as localized user-readable text.
	/// </summary>
	protected override string? GetLocalizedControlTypeCore() {
		string s = "dock guide";

		if (Owner is DockGuideBase dockGuide) {
			string zone;
			switch (dockGuide.Side) {
				case Dock.Top:
					zone = "top";
					break;

				case Dock.Left:
					zone = "left";
					break;

				case Dock.Bottom:
					zone = "bottom";
					break;

				case Dock.Right:
					zone = "right";
					break;

				default:
					zone = "center";
					break;
			}

			// Mirrors the automation id with spaced words, for example "dock guide inner left in
			// mdi".
			s += (dockGuide.IsInner ? " inner " : " outer ") + zone;

			if (dockGuide.Target is TabbedMdiHost or TabbedMdiContainer)
				s += " in mdi";
		}

		return s;
	}
}
