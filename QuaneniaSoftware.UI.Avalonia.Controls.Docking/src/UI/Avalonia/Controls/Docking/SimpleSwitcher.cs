namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking
{
	/// <summary>Represents a simple switcher window for the docking system.</summary>
	public class SimpleSwitcher : Primitives.SwitcherBase
	{
		/// <summary>Initializes a new instance of the <see cref="SimpleSwitcher"/> class.</summary>
		public SimpleSwitcher()
			: base(false)
		{
		}

		/// <summary>Raises when the <see cref="SwitcherBase.SelectedWindow"/> property value changes.</summary>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		protected override void OnSelectedWindowChanged(DockingWindow oldValue, DockingWindow newValue)
		{
			base.OnSelectedWindowChanged(oldValue, newValue);
			// A null value means the selection was cleared, and activation is skipped when focus
			// is already within the window so focus is not moved.
			if ((newValue != null) && (!VisualExtensions.IsFocusWithin(newValue)))
				newValue.Activate(true);
		}
	}
}
