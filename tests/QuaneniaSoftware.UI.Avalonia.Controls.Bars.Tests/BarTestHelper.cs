using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Tests;

/// <summary>
/// Shows controls in a headless window, clicks them like a user and checks that they render.
/// </summary>
internal static class BarTestHelper {

	public static Window Show(Control content, double width = 400, double height = 300) {
		var window = new Window { Width = width, Height = height, Content = content };
		window.Show();
		Dispatcher.UIThread.RunJobs();
		return window;
	}

	public static T Part<T>(this Visual owner, string name) where T : Control
		=> owner.GetVisualDescendants().OfType<T>().First(c => c.Name == name);

	public static void Click(this Window window, Visual target) {
		window.Press(target);
		window.MouseUp(Center(window, target), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
	}

	public static void Press(this Window window, Visual target) {
		var point = Center(window, target);
		window.MouseMove(point);
		window.MouseDown(point, MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
	}

	/// <summary>
	/// Renders the window (saved as a PNG in the folder BARS_TEST_PNG names, if set) and tells whether the target drew more than one colour.
	/// </summary>
	public static bool Renders(this Window window, Visual target, string? name = null) {
		// The compositor takes no new changes while a frame is in flight: a first tick finishes that frame, so the capture renders the latest.
		Dispatcher.UIThread.RunJobs();
		AvaloniaHeadlessPlatform.ForceRenderTimerTick();
		var frame = window.CaptureRenderedFrame()!;
		if ((name is not null) && (Environment.GetEnvironmentVariable("BARS_TEST_PNG") is { } folder))
			frame.Save(Path.Combine(folder, name + ".png"));
		var origin = target.TranslatePoint(default, window)!.Value;
		var rect = new PixelRect((int)origin.X, (int)origin.Y, (int)target.Bounds.Width, (int)target.Bounds.Height)
			.Intersect(new PixelRect(frame.PixelSize));
		using var buffer = frame.Lock();
		var colours = new HashSet<int>();
		for (var y = rect.Y; y < rect.Bottom; y++)
			for (var x = rect.X; x < rect.Right; x++)
				colours.Add(Marshal.ReadInt32(buffer.Address, y * buffer.RowBytes + x * 4));
		return colours.Count > 1;
	}

	private static Point Center(Window window, Visual target)
		=> target.TranslatePoint(new Point(target.Bounds.Width / 2, target.Bounds.Height / 2), window)!.Value;
}
