using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using FenlaVan.Core;
using FenlaVan.Core.Document;
using FenlaVan.Core.Job.Tx;
using FenlaVan.Windows;
using FenlaVan.Windows.Manager;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace FenlaVan.Main
{
    /// <summary>
    /// The main window: it is Big2WinEnvironment.WinMain, logs in, shows each enabled job's menu tree as a
    /// document and the favourite transactions in a tool window, sends the transaction chosen, and logs off
    /// when it closes. Its commands are on the ribbon; the status is in the info bar.
    /// </summary>
    public partial class WindowsMain : RibbonWindow, IBig2WinMain, IBig2WinLogin
    {
        /// <summary>
        /// The transaction history's file in the user repository.
        /// </summary>
        private const string HistoryFileName = "FenlaVan.JobTxHistory.xml";

        private bool _IsLogin = false;
        private DebugWindow _DebugWindow = null;

        public WindowsMain()
        {
            InitializeComponent();
            Big2WinEnvironment.WinMain = this;

            MenuItem menuItemRun = new MenuItem();
            menuItemRun.Header = "Run";
            menuItemRun.Click += menuItemRun_Click;
            Big2WinJobTxManager.JobTxContextMenu = new ContextMenu();
            Big2WinJobTxManager.JobTxContextMenu.Items.Add(menuItemRun);

            // The ribbon's Run, also in the quick access toolbar (a copy that keeps the command).
            buttonRun.Command = new DelegateCommand<object>(parameter => RunActiveJobTx());
            ribbon.AddToQuickAccessToolBar(buttonRun);

            // The saved address, id and password. On a first run (no environment yet) the address is typed.
            Dictionary<string, string> config = Big2WinConfigManager.Load();
            string value;
            if (config.TryGetValue("UrlString", out value)) textBoxUrl.Text = value;
            textBoxUrl.IsReadOnly = Big2WinEnvironment.MCI != null;
            checkBoxSaveId.IsChecked = config.TryGetValue("UserId", out value);
            textBoxUserId.Text = value;
            checkBoxSavePasswd.IsChecked = config.TryGetValue("Passwd", out value);
            textBoxPasswd.Text = value;
        }

        #region IBig2WinLogin
        /// <summary>
        /// Inits the environment from the address when it has none, sends the login document and, once the
        /// login is accepted, keeps the address (and the id and password as asked), loads the user's
        /// transaction history and sets the window up. A refused login says so and stays.
        /// </summary>
        public void SetUserInfo(string urlString, string userId, string passwd, bool isSaveId, bool isSavePasswd)
        {
            if (Big2WinEnvironment.MCI == null)
            {
                Uri url;
                if (!Uri.TryCreate(urlString, UriKind.Absolute, out url))
                {
                    ShowError("Data Suite Site Invalid Url");
                    return;
                }
                Big2WinEnvironment.Init(url.Host, url.Port.ToString(), url.AbsolutePath);
                urlString = url.ToString();
                textBoxUrl.IsReadOnly = true;
            }

            // The login document as Big2WinEnvironment.ReInitAndLogin builds it.
            Big2Document loginDoc = new Big2Document();
            loginDoc.Header = new Big2Header(loginDoc);
            loginDoc.Header.ProcType = EnumBig2ProcType.Login;
            loginDoc.Header.ReqType = EnumBig2ReqType.Request;
            loginDoc.Header.DocType = EnumBig2DocType.None;
            loginDoc.Body = new Big2Body(loginDoc);
            Big2Login login = new Big2Login(loginDoc);
            DataSet ds = new DataSet();
            DataTable dt = new DataTable("Default");
            ds.Tables.Add(dt);
            dt.Columns.Add(new DataColumn("LOGINID"));
            dt.Columns.Add(new DataColumn("PASSWD"));
            dt.Rows.Add(new object[] { userId, passwd });
            login.Data = ds;
            loginDoc.Body.DocTypeNode = login;

            // An accepted login is processed by the MCI (Big2WinEnvironment.Login).
            Big2Document rDoc = Big2WinEnvironment.MCI.Login(loginDoc);
            if (!Big2Utility.IsOK(rDoc))
            {
                ShowError("Login refused (" + rDoc.Header.ResultCd + ")");
                SetNotOK();
                return;
            }

            Dictionary<string, string> config = Big2WinConfigManager.Load();
            config["UrlString"] = urlString;
            if (isSaveId) config["UserId"] = userId; else config.Remove("UserId");
            if (isSavePasswd) config["Passwd"] = passwd; else config.Remove("Passwd");
            Directory.CreateDirectory(Path.GetDirectoryName(Big2WinEnvironment.ConfFilePath));
            Big2WinConfigManager.Save(config);

            byte[] history = Big2WinUserRepositoryManager.Load(HistoryFileName);
            if (history != null)
            {
                using (MemoryStream ms = new MemoryStream(history))
                {
                    Big2WinJobTxHistoryManager.Load(ms);
                }
            }
            _IsLogin = true;

            SetInit();
            SetStatusMessage("Login " + userId);
            SetOK();
        }
        #endregion

        #region IBig2WinMain
        public void SetStatusMessage(string message)
        {
            infoBarStatus.Message = message;
        }

        public void SetOK()
        {
            SetState("OK", InfoBarSeverity.Success);
        }

        public void SetNotOK()
        {
            SetState("Not OK", InfoBarSeverity.Error);
        }

        public void SetCancel()
        {
            SetState("Cancel", InfoBarSeverity.Warning);
        }

        public void Processing(string message)
        {
            Processing();
            SetStatusMessage(message);
        }

        public void Processing()
        {
            SetState("Processing", InfoBarSeverity.Information);
            progressBarStatus.IsVisible = true;
        }

        public void Processed()
        {
            SetState("Processed", InfoBarSeverity.Information);
        }

        /// <summary>
        /// "SetInit" sets the window up again from the current session; other commands answer null.
        /// </summary>
        public object MainCommand(string cmd, object[] objs)
        {
            if (cmd == "SetInit") SetInit();
            return null;
        }
        #endregion

        private void SetState(string state, InfoBarSeverity severity)
        {
            infoBarStatus.Title = state;
            infoBarStatus.Severity = severity;
            progressBarStatus.IsVisible = false;
        }

        /// <summary>
        /// A refused or failed login is told in a message box.
        /// </summary>
        private void ShowError(string message)
        {
            MessageBox.Show(this, message, Title, MessageBoxButtons.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// One document per enabled job with its menu tree, the first in front, and the favourite
        /// transactions in their tool window.
        /// </summary>
        private void SetInit()
        {
            textBlockUser.Text = Big2WinEnvironment.UserId + " @ " + Big2WinEnvironment.DispSiteUrl;
            foreach (DocumentWindow documentWindow in dockSite.DocumentWindows.ToArray())
            {
                dockSite.DocumentWindows.Remove(documentWindow);
            }
            foreach (KeyValuePair<string, string> job in Big2WinJobTxManager.GetEnableJobs())
            {
                TreeView treeView = new TreeView();
                treeView.DoubleTapped += treeView_DoubleTapped;
                Big2WinJobTxManager.RecursiveMakeMenuTree(treeView, job.Key);
                DocumentWindow documentWindow = new DocumentWindow();
                documentWindow.Title = job.Value;
                documentWindow.Content = treeView;
                dockSite.DocumentWindows.Add(documentWindow);
            }
            SetHistory();
            panelLogin.IsVisible = false;
            dockSite.IsVisible = true;
            toolWindowFavourites.Open();
            foreach (DocumentWindow documentWindow in dockSite.DocumentWindows)
            {
                documentWindow.Open();
            }
            if (dockSite.DocumentWindows.Count > 0) dockSite.DocumentWindows[0].Activate(true);
        }

        private void SetHistory()
        {
            listBoxToday.ItemsSource = Big2WinJobTxHistoryManager.GetHistorys(EnumBig2WinJobTxHistoryStyle.Today);
            listBoxYesterday.ItemsSource = Big2WinJobTxHistoryManager.GetHistorys(EnumBig2WinJobTxHistoryStyle.Yesterday);
            listBoxWeek.ItemsSource = Big2WinJobTxHistoryManager.GetHistorys(EnumBig2WinJobTxHistoryStyle.Week);
        }

        /// <summary>
        /// Counts the transaction in the history, sends it and shows the answer's result.
        /// </summary>
        private void RunJobTx(Big2JobTx jobTx)
        {
            try
            {
                Big2WinJobTxHistoryManager.AddJobTxHistory(jobTx.Job.JobId, jobTx.TxId);

                Big2Document doc = new Big2Document();
                Big2Tx tx = new Big2Tx(doc, "0");
                tx.Control = new Big2TxControl(doc);
                tx.Control.JobId = jobTx.Job.JobId;
                tx.Control.TxId = jobTx.TxId;
                tx.Control.TxName = jobTx.DispName;
                Big2Document rDoc = Big2WinEnvironment.MCI.RequestDocument(Big2WinUtility.MakeSimpleDocument(tx, EnumBig2ProcType.None));

                SetStatusMessage(jobTx.DispName + " : " + rDoc.Header.ResultCd);
                if (Big2Utility.IsOK(rDoc)) SetOK(); else SetNotOK();
            }
            catch (Exception ex)
            {
                SetStatusMessage(jobTx.DispName + " : " + ex.Message);
                SetNotOK();
            }
            SetHistory();
        }

        private void RunSelectedJobTx(TreeView treeView)
        {
            TreeViewItem item = treeView.SelectedItem as TreeViewItem;
            if (item != null && item.Tag is Big2JobTx) RunJobTx((Big2JobTx)item.Tag);
        }

        /// <summary>
        /// The tree of the document in front (the active one).
        /// </summary>
        private void RunPrimaryDocumentJobTx()
        {
            if (dockSite.PrimaryDocument != null) RunSelectedJobTx((TreeView)dockSite.PrimaryDocument.Content);
        }

        private void RunHistory(Big2WinJobTxHistory history)
        {
            if (history != null) RunJobTx(Big2WinJobTxManager.GetJobTx(history.JobId, history.TxId));
        }

        /// <summary>
        /// The ribbon's Run: the favourite chosen when the Favourites window is the active one, otherwise
        /// the item chosen in the active menu tree.
        /// </summary>
        private void RunActiveJobTx()
        {
            if (dockSite.ActiveWindow == toolWindowFavourites)
            {
                RunHistory((listBoxToday.SelectedItem ?? listBoxYesterday.SelectedItem ?? listBoxWeek.SelectedItem) as Big2WinJobTxHistory);
            }
            else
            {
                RunPrimaryDocumentJobTx();
            }
        }

        private void buttonLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetUserInfo(textBoxUrl.Text, textBoxUserId.Text, textBoxPasswd.Text, checkBoxSaveId.IsChecked == true, checkBoxSavePasswd.IsChecked == true);
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
                SetNotOK();
            }
        }

        private void treeView_DoubleTapped(object sender, TappedEventArgs e)
        {
            RunSelectedJobTx((TreeView)sender);
        }

        /// <summary>
        /// The menu trees' context menu (Big2WinJobTxManager.JobTxContextMenu) runs the item chosen in the
        /// job shown.
        /// </summary>
        private void menuItemRun_Click(object sender, RoutedEventArgs e)
        {
            RunPrimaryDocumentJobTx();
        }

        private void listBoxHistory_DoubleTapped(object sender, TappedEventArgs e)
        {
            RunHistory(((ListBox)sender).SelectedItem as Big2WinJobTxHistory);
        }

        /// <summary>
        /// One favourite is chosen at a time, across the three lists.
        /// </summary>
        private void listBoxHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0) return;
            foreach (ListBox listBox in new ListBox[] { listBoxToday, listBoxYesterday, listBoxWeek })
            {
                if (listBox != sender) listBox.SelectedItem = null;
            }
        }

        private void buttonDebug_Click(object sender, RoutedEventArgs e)
        {
            if (_DebugWindow == null)
            {
                _DebugWindow = new DebugWindow();
                _DebugWindow.Closed += (s, a) => _DebugWindow = null;
                _DebugWindow.Show(this);
            }
            else
            {
                _DebugWindow.Activate();
            }
        }

        /// <summary>
        /// Saves the transaction history in the user repository and logs off.
        /// </summary>
        private void Window_Closing(object sender, WindowClosingEventArgs e)
        {
            if (_IsLogin)
            {
                _IsLogin = false;
                try
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        Big2WinJobTxHistoryManager.Save(ms);
                        Big2WinUserRepositoryManager.Save(HistoryFileName, ms.ToArray());
                    }
                    Big2WinUtility.Logoff();
                }
                catch (Exception ex)
                {
                    SetStatusMessage(ex.Message);
                }
            }
            Big2WinEnvironment.WinMain = null;
        }
    }
}
