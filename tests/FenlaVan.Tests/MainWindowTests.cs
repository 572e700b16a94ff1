using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using FenlaVan.Core.Document;
using FenlaVan.Main;
using FenlaVan.Tests.Channel;
using FenlaVan.Windows;
using FenlaVan.Windows.Manager;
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
        public void FirstRunLogsInRunsATransactionAndLogsOffOnClose()
        {
            // A first run: no address saved, so the window's address Inits the environment.
            Big2WinEnvironment.MCI = null;
            WindowsMain window = new WindowsMain();
            window.Show();
            Assert.Same(window, Big2WinEnvironment.WinMain);
            window.FindControl<TextBox>("textBoxUrl").Text = "http://127.0.0.1:" + _Agent.Port + "/agent";
            window.FindControl<CheckBox>("checkBoxSaveId").IsChecked = true;
            LogIn(window, "kim", "kim-pass");

            TabControl jobs = window.FindControl<TabControl>("tabControlJobs");
            Assert.Equal(new[] { "Sales", "Stock" }, jobs.Items.Cast<TabItem>().Select(tab => (string)tab.Header));
            TreeView sales = (TreeView)((TabItem)jobs.Items[0]).Content;
            Assert.Same(Big2WinJobTxManager.JobTxContextMenu, sales.ContextMenu);
            Assert.Equal("kim", Big2WinConfigManager.Load()["UserId"]);
            Assert.False(Big2WinConfigManager.Load().ContainsKey("Passwd"));

            // Order entry (S100), the first of Orders, chosen with the menu's Run.
            sales.SelectedItem = ((TreeViewItem)sales.Items[0]).Items[0];
            Run();

            Assert.Equal("Order entry : OK", window.FindControl<TextBlock>("textBlockStatus").Text);
            Assert.Equal(new[] { "SALES.S100" }, History(window, "listBoxToday"));
            Assert.Equal(new[] { "SALES.S100" }, History(window, "listBoxWeek"));

            window.Close();

            Assert.Null(Big2WinEnvironment.WinMain);
            Assert.Contains("TxId=\"S100\"", Encoding.Unicode.GetString(Big2WinUserRepositoryManager.Load("FenlaVan.JobTxHistory.xml")));
            // Logged off: the agent no longer takes the session's transactions.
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
        public void RefusedLoginStaysAndTheDebugWindowPrintsIt()
        {
            Big2WinEnvironment.Init("127.0.0.1", _Agent.Port.ToString(), "/agent");
            WindowsMain window = new WindowsMain();
            window.Show();
            window.FindControl<Button>("buttonDebug").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            DebugWindow debug = window.OwnedWindows.OfType<DebugWindow>().Single();
            Assert.True(Big2WinEnvironment.IsDebug);
            debug.FindControl<CheckBox>("checkBoxTrace").IsChecked = true;
            Assert.True(Big2WinEnvironment.IsTrace);

            LogIn(window, "kim", "wrong");
            Dispatcher.UIThread.RunJobs();

            Assert.Equal("* Login refused (Sys-LoginFail)", window.FindControl<TextBlock>("textBlockError").Text);
            Assert.True(window.FindControl<StackPanel>("panelLogin").IsVisible);
            Assert.Empty(window.FindControl<TabControl>("tabControlJobs").Items);
            string log = debug.FindControl<TextBox>("textBoxLog").Text;
            Assert.Contains("LOGINID=\"kim\"", log);
            Assert.Contains("<ResultCd>Sys-LoginFail</ResultCd>", log);
            Assert.False(Big2WinConfigManager.Exists);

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
