using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using System.Runtime.InteropServices;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Fundamentals.Tests;

/// <summary>
/// Shows controls in headless windows, clicks them and captures what they render.
/// </summary>
internal static class Ui {

	public static Window Show(Control content, double width = 400, double height = 300) {
		var window = new Window { Width = width, Height = height, Content = content };
		window.Show();
		Dispatcher.UIThread.RunJobs();
		return window;
	}

	public static T Part<T>(this Visual root, string name) where T : Control
		=> root.GetVisualDescendants().OfType<T>().First(x => x.Name == name);

	public static Point Center(this Visual control, TopLevel window)
		=> control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;

	public static void Click(this TopLevel window, Visual control) => window.Click(control.Center(window));

	public static void Click(this TopLevel window, Point point) {
		window.MouseDown(point, MouseButton.Left);
		window.MouseUp(point, MouseButton.Left);
		Settle();
	}

	/// <summary>
	/// Runs the queued jobs and lets the clock run for the animations that were started.
	/// </summary>
	public static void Settle() {
		Dispatcher.UIThread.RunJobs();
		AvaloniaHeadlessPlatform.ForceRenderTimerTick(30);
		Dispatcher.UIThread.RunJobs();
	}

	/// <summary>
	/// Renders a frame; with FUNDAMENTALS_FRAMES set to a folder, saves it there as a PNG to look at.
	/// </summary>
	public static void Render(this TopLevel window, string name) {
		Settle();
		using var frame = window.CaptureRenderedFrame();
		Assert.NotNull(frame);
		if (Environment.GetEnvironmentVariable("FUNDAMENTALS_FRAMES") is { Length: > 0 } folder)
			frame!.Save(Path.Combine(folder, name + ".png"));
	}

	/// <summary>
	/// Renders a frame and returns the colour of one of its pixels.
	/// </summary>
	public static Color PixelAt(this TopLevel window, Point point) {
		Settle();
		using var frame = window.CaptureRenderedFrame()!;
		using var buffer = frame.Lock();
		var pixel = new byte[4];
		Marshal.Copy(buffer.Address + (int)point.Y * buffer.RowBytes + (int)point.X * 4, pixel, 0, 4);
		return buffer.Format == PixelFormats.Rgba8888
			? Color.FromArgb(pixel[3], pixel[0], pixel[1], pixel[2])
			: Color.FromArgb(pixel[3], pixel[2], pixel[1], pixel[0]);
	}
}
