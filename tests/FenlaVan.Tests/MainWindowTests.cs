using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FenlaVan.Core.Document;
using FenlaVan.Main;
using FenlaVan.Tests.Channel;
using FenlaVan.Windows;
using FenlaVan.Windows.Manager;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Xunit;

namespace FenlaVan.Tests
{
    /// <summary>
    /// The main window against the stand-in agent, used as its user uses it.
    /// </summary>
    public class MainWindowTests : IClassFixture<AgentFixture>
    {
        private readonly AgentFixture _Agent;

        public MainWindowTests(AgentFixture agent)
        {
            _Agent = agent;
            AppContext.SetData("FenlaVan.Core.RunMode", "Runtime");
            // An empty working folder: no address saved, no user cache.
            string home = Path.GetDirectoryName(Big2WinEnvironment.ConfFilePath);
            if (Directory.Exists(home)) Directory.Delete(home, true);
            ClearHistory();
        }

        [AvaloniaFact]
        public void FirstRunLogsInThroughTheChannelRunsTransactionsAndLogsOffOnClose()
        {
            // A first run: no address saved, so the window's address Inits the environment, here the
            // in-process channel.
            AppContext.SetData("FenlaVan.Core.RunMode", "Direct");
            Big2WinEnvironment.MCI = null;
            WindowsMain window = new WindowsMain();
            window.Show();
            Assert.Same(window, Big2WinEnvironment.WinMain);
            window.FindControl<TextBox>("textBoxUrl").Text = "http://127.0.0.1:" + _Agent.Port + "/agent";
            window.FindControl<CheckBox>("checkBoxSaveId").IsChecked = true;
            LogIn(window, "kim", "kim-pass");

            Assert.IsType<Big2MCIDirect>(Big2WinEnvironment.MCI);
            DockSite dockSite = window.FindControl<DockSite>("dockSite");
            Assert.Equal(new[] { "Sales", "Stock" }, dockSite.DocumentWindows.Select(document => document.Title));
            ToolWindow favourites = Assert.Single(dockSite.ToolWindows);
            Assert.Equal(("Favourites", Dock.Right), (favourites.Title, favourites.GetCurrentSide()));
            Assert.Same(dockSite.DocumentWindows[0], dockSite.PrimaryDocument);
            TreeView sales = (TreeView)dockSite.PrimaryDocument.Content;
            Assert.Same(Big2WinJobTxManager.JobTxContextMenu, sales.ContextMenu);
            Assert.Equal("kim", Big2WinConfigManager.Load()["UserId"]);
            Assert.False(Big2WinConfigManager.Load().ContainsKey("Passwd"));

            // Order entry (S100), the first of Orders, sent with the ribbon's Run.
            sales.SelectedItem = ((TreeViewItem)sales.Items[0]).Items[0];
            Click(window, window.FindControl<BarButton>("buttonRun"));

            InfoBar status = window.FindControl<InfoBar>("infoBarStatus");
            Assert.Equal(("OK", "Order entry : OK", InfoBarSeverity.Success), (status.Title, status.Message, status.Severity));
            Assert.Equal(new[] { "SALES.S100" }, History(window, "listBoxToday"));
            Assert.Equal(new[] { "SALES.S100" }, History(window, "listBoxWeek"));

            // The menu's Run sends from the document in front; the quick access toolbar's Run sends the
            // favourite chosen last, across the three lists, once the Favourites window is the active one.
            dockSite.DocumentWindows[1].Activate(true);
            TreeView stock = (TreeView)dockSite.PrimaryDocument.Content;
            stock.SelectedItem = ((TreeViewItem)stock.Items[0]).Items[0];
            Run();
            Assert.Equal("Item entry : OK", status.Message);
            favourites.Activate(true);
            window.FindControl<ListBox>("listBoxToday").SelectedIndex = Array.IndexOf(History(window, "listBoxToday"), "STOCK.K100");
            window.FindControl<ListBox>("listBoxWeek").SelectedIndex = Array.IndexOf(History(window, "listBoxWeek"), "SALES.S100");
            Ribbon ribbon = window.FindControl<Ribbon>("ribbon");
            // Nothing fills an application button, so the ribbon shows none.
            Assert.DoesNotContain(ribbon.GetVisualDescendants().OfType<RibbonApplicationButton>(), button => button.IsEffectivelyVisible);
            Click(window, (BarButton)Assert.Single(((RibbonQuickAccessToolBar)ribbon.QuickAccessToolBarContent).Items));
            Assert.Equal("Order entry : OK", status.Message);

            // Processing shows a spinning progress bar until it is processed.
            Big2WinEnvironment.Processing("Sending");
            Assert.Equal(("Processing", "Sending", InfoBarSeverity.Information), (status.Title, status.Message, status.Severity));
            Assert.True(window.FindControl<CircularProgressBar>("progressBarStatus").IsVisible);
            Big2WinEnvironment.Processed();
            Assert.False(window.FindControl<CircularProgressBar>("progressBarStatus").IsVisible);

            window.Close();

            Assert.Null(Big2WinEnvironment.WinMain);
            Assert.Contains("TxId=\"S100\"", Encoding.Unicode.GetString(Big2WinUserRepositoryManager.Load("FenlaVan.JobTxHistory.xml")));
            // Logged off: the channel no longer takes the session's transactions.
            Big2Document doc = new Big2Document();
            Big2Tx tx = new Big2Tx(doc, "0");
            tx.Control = new Big2TxControl(doc);
            tx.Control.JobId = "SALES";
            tx.Control.TxId = "S100";
            Assert.Equal("Sys-NotLogin", Big2WinEnvironment.MCI.RequestDocument(Big2WinUtility.MakeSimpleDocument(tx, EnumBig2ProcType.None)).Header.ResultCd);
            File.Delete(Big2WinEnvironment.ConfFilePath);
            ClearHistory();
        }

        [AvaloniaFact]
        public void RefusedLoginShowsTheMessageBoxAndTheDebugWindowPrintsIt()
        {
            Big2WinEnvironment.Init("127.0.0.1", _Agent.Port.ToString(), "/agent");
            WindowsMain window = new WindowsMain();
            window.Show();
            Click(window, window.FindControl<BarButton>("buttonDebug"));
            DebugWindow debug = window.OwnedWindows.OfType<DebugWindow>().Single();
            Assert.True(Big2WinEnvironment.IsDebug);
            debug.FindControl<CheckBox>("checkBoxTrace").IsChecked = true;
            Assert.True(Big2WinEnvironment.IsTrace);

            LogIn(window, "kim", "wrong");
            Dispatcher.UIThread.RunJobs();

            UserPromptWindow prompt = window.OwnedWindows.OfType<UserPromptWindow>().Single();
            UserPromptControl message = prompt.GetVisualDescendants().OfType<UserPromptControl>().Single();
            Assert.Equal(("FenlaVan", "Login refused (Sys-LoginFail)", MessageBoxImage.Error), (prompt.Title, ((TextBlock)message.Content).Text, message.StandardStatusIcon));
            Assert.Equal("Not OK", window.FindControl<InfoBar>("infoBarStatus").Title);
            Assert.True(window.FindControl<StackPanel>("panelLogin").IsVisible);
            Assert.Empty(window.FindControl<DockSite>("dockSite").DocumentWindows);
            string log = debug.FindControl<TextBox>("textBoxLog").Text;
            Assert.Contains("LOGINID=\"kim\"", log);
            Assert.Contains("<ResultCd>Sys-LoginFail</ResultCd>", log);
            Assert.False(Big2WinConfigManager.Exists);

            prompt.Close();
            debug.Close();
            Assert.False(Big2WinEnvironment.IsDebug);
            window.Close();
        }

        private static void LogIn(WindowsMain window, string userId, string passwd)
        {
            window.FindControl<TextBox>("textBoxUserId").Text = userId;
            window.FindControl<TextBox>("textBoxPasswd").Text = passwd;
            window.FindControl<Button>("buttonLogin").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// A click of the mouse in the middle of the control.
        /// </summary>
        private static void Click(Window window, Control control)
        {
            window.UpdateLayout();
            Point point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window).Value;
            window.MouseDown(point, MouseButton.Left);
            window.MouseUp(point, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
        }

        private static void Run()
        {
            ((MenuItem)Big2WinJobTxManager.JobTxContextMenu.Items[0]).RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        private static string[] History(WindowsMain window, string listBoxName)
        {
            return window.FindControl<ListBox>(listBoxName).ItemsSource.Cast<Big2WinJobTxHistory>().Select(history => history.Key).ToArray();
        }

        /// <summary>
        /// The history manager keeps one table for the whole process; each test starts and leaves it empty.
        /// </summary>
        private static void ClearHistory()
        {
            ((IDictionary)typeof(Big2WinJobTxHistoryManager).GetField("dicJobTxHistory", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }
    }
}
