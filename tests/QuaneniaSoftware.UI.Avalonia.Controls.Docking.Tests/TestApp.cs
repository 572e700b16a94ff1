using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;
using QuaneniaSoftware.UI.Avalonia.Themes;

[assembly: AvaloniaTestApplication(typeof(TestApp))]

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests;

/// <summary>
/// The application of the tests: the Fluent theme, the shared ModernTheme, the Fundamentals themes (the windows derive from WindowControl) and the Docking themes, rendered by Skia.
/// </summary>
public class TestApp : Application {

	public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>()
		.UseSkia()
		.UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

	public override void RegisterServices() {
		// A desktop lifetime, as in a desktop program.
		ApplicationLifetime = new ClassicDesktopStyleApplicationLifetime();
		base.RegisterServices();
	}

	public override void Initialize() {
		Styles.Add(new FluentTheme());
		Styles.Add(new ModernTheme());
		Styles.Add(new StyleInclude(new Uri("avares://QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests/")) {
			Source = new Uri("avares://QuaneniaSoftware.UI.Avalonia.Controls.Fundamentals/src/Themes/Generic.axaml")
		});
		Styles.Add(new StyleInclude(new Uri("avares://QuaneniaSoftware.UI.Avalonia.Controls.Docking.Tests/")) {
			Source = new Uri("avares://QuaneniaSoftware.UI.Avalonia.Controls.Docking/src/Themes/Generic.axaml")
		});
	}
}
