using System;
using Avalonia;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Provides an overlay host control for displaying a <see cref="RibbonBackstage"/> object.
	/// </summary>
	public class RibbonBackstageOverlayHost : QuaneniaSoftware.UI.Avalonia.Controls.Primitives.OverlayHost
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonBackstageOverlayHost"/> class.
		/// </summary>
		/// <param name="backstage">The <see cref="RibbonBackstage"/> associated with this host.</param>
		public RibbonBackstageOverlayHost(RibbonBackstage backstage)
		{
			// The backstage is stored as the host's Content, so the getter returns it only while
			// the content is still a RibbonBackstage.
			this.Backstage = backstage ?? throw new ArgumentNullException(nameof(backstage));
		}

		/// <summary>
		/// Gets or sets the backstage associated with the host.
		/// </summary>
		/// <value>The backstage associated with the host.</value>
		private RibbonBackstage Backstage
		{
			get { return base.Content as RibbonBackstage; }
			set { this.Content = value; }
		}

		private void Close()
		{
			// Closing is skipped when there is no backstage or it cannot close at the moment.
			if ((this.Backstage?.CanClose) == true)
			{
				this.Backstage.IsOpen = false;
			}
		}

		/// <summary>
		/// Invoked whenever an unhandled <see cref="E:Keyboard.KeyDown" /> routed event
		/// reaches this class in its route. Implement this method to add
		/// class handling for this event.
		/// </summary>
		/// <param name="e">The <see cref="KeyEventArgs" /> that contains the event data.</param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Escape closes the backstage, but the event still goes on to the base handler and is
			// not marked handled here.
			if (e.Key == Key.Escape)
				this.Close();

			base.OnKeyDown(e);
		}
	}
}
