using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;

/// <summary>
/// A dock site in a headless window, as an application lays one out: a workspace with a tabbed MDI host in the middle.
/// </summary>
internal sealed class DockSiteHarness {

	public DockSiteHarness(Control? mdiHost = null, bool isHosted = true) {
		this.Site = new DockSite { UseHostedFloatingWindows = isHosted, Child = new Workspace { Content = mdiHost ?? new TabbedMdiHost() } };
		this.Window = new Window { Width = 900, Height = 600, Content = this.Site };
		// Animations only end as time goes by: without them the frames show where things end up.
		ThemeProperties.SetIsAnimationEnabled(this.Window, false);
		this.Window.Show();
		this.Pump();
	}

	public DockSite Site { get; }

	public Window Window { get; }

	public ToolWindow Tool(string title, Dock side) {
		var window = new ToolWindow { Title = title, DefaultDockSide = side, Content = new TextBlock { Text = title + " content" } };
		this.Site.ToolWindows.Add(window);
		return window;
	}

	public DocumentWindow Document(string title) {
		var window = new DocumentWindow { Title = title, Content = new TextBlock { Text = title + " text" } };
		this.Site.DocumentWindows.Add(window);
		return window;
	}

	public void Pump() {
		for (var i = 0; i < 4; i++) {
			Dispatcher.UIThread.RunJobs();
			this.Window.UpdateLayout();
		}
	}

	/// <summary>Lays out and renders the window; with DOCKING_FRAMES set to a folder, saves the frame there as NAME.png to look at.</summary>
	public void Shot(string name) {
		this.Pump();
		Save(this.Window, name);
	}

	/// <summary>Renders a window; with DOCKING_FRAMES set to a folder, saves the frame there as NAME.png.</summary>
	public static void Save(Window window, string name) {
		var frame = window.CaptureRenderedFrame();
		if (Environment.GetEnvironmentVariable("DOCKING_FRAMES") is { Length: > 0 } folder)
			frame?.Save(Path.Combine(folder, name + ".png"));
	}

	/// <summary>Presses the left button at a point, moves the pointer by an offset in steps, and releases it.</summary>
	public void Drag(Point from, Vector by, int steps = 3) {
		this.Window.MouseDown(from, MouseButton.Left);
		this.Pump();
		for (var i = 1; i <= steps; i++) {
			this.Window.MouseMove(from + (by * i / steps), RawInputModifiers.LeftMouseButton);
			this.Pump();
		}
		this.Window.MouseUp(from + by, MouseButton.Left);
		this.Pump();
	}

	public void Click(Visual visual) {
		var point = this.Center(visual);
		this.Window.MouseDown(point, MouseButton.Left);
		this.Window.MouseUp(point, MouseButton.Left);
		this.Pump();
	}

	public Point Center(Visual visual) => visual.TranslatePoint(new Point(visual.Bounds.Width / 2, visual.Bounds.Height / 2), this.Window)!.Value;

	public Rect BoundsOf(Visual visual) => new Rect(visual.TranslatePoint(default, this.Window)!.Value, visual.Bounds.Size);
}
