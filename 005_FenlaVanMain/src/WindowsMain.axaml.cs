using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using FenlaVan.Core;
using FenlaVan.Core.Document;
using FenlaVan.Core.Job.Tx;
using FenlaVan.Windows;
using FenlaVan.Windows.Manager;

namespace FenlaVan.Main
{
    /// <summary>
    /// The main window: it is Big2WinEnvironment.WinMain, logs in, shows each enabled job's menu tree and
    /// the favourite transactions, sends the transaction chosen, and logs off when it closes.
    /// </summary>
    public partial class WindowsMain : Window, IBig2WinMain, IBig2WinLogin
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
                    textBlockError.Text = "* Data Suite Site Invalid Url";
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
                textBlockError.Text = "* Login refused (" + rDoc.Header.ResultCd + ")";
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
            textBlockStatus.Text = message;
        }

        public void SetOK()
        {
            SetState("OK", Brushes.Green);
        }

        public void SetNotOK()
        {
            SetState("Not OK", Brushes.Red);
        }

        public void SetCancel()
        {
            SetState("Cancel", Brushes.Gray);
        }

        public void Processing(string message)
        {
            Processing();
            SetStatusMessage(message);
        }

        public void Processing()
        {
            SetState("Processing", Brushes.Blue);
        }

        public void Processed()
        {
            SetState("Processed", Brushes.Black);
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

        private void SetState(string state, IBrush brush)
        {
            textBlockState.Text = state;
            textBlockState.Foreground = brush;
        }

        /// <summary>
        /// One tab per enabled job with its menu tree, and the favourite transactions.
        /// </summary>
        private void SetInit()
        {
            textBlockUser.Text = Big2WinEnvironment.UserId + " @ " + Big2WinEnvironment.DispSiteUrl;
            tabControlJobs.Items.Clear();
            foreach (KeyValuePair<string, string> job in Big2WinJobTxManager.GetEnableJobs())
            {
                TreeView treeView = new TreeView();
                treeView.DoubleTapped += treeView_DoubleTapped;
                Big2WinJobTxManager.RecursiveMakeMenuTree(treeView, job.Key);
                TabItem tabItem = new TabItem();
                tabItem.Header = job.Value;
                tabItem.Content = treeView;
                tabControlJobs.Items.Add(tabItem);
            }
            SetHistory();
            panelLogin.IsVisible = false;
            panelMain.IsVisible = true;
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

        private void buttonLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                textBlockError.Text = "";
                SetUserInfo(textBoxUrl.Text, textBoxUserId.Text, textBoxPasswd.Text, checkBoxSaveId.IsChecked == true, checkBoxSavePasswd.IsChecked == true);
            }
            catch (Exception ex)
            {
                textBlockError.Text = "* " + ex.Message;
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
            TabItem tabItem = tabControlJobs.SelectedItem as TabItem;
            if (tabItem != null) RunSelectedJobTx((TreeView)tabItem.Content);
        }

        private void listBoxHistory_DoubleTapped(object sender, TappedEventArgs e)
        {
            Big2WinJobTxHistory history = ((ListBox)sender).SelectedItem as Big2WinJobTxHistory;
            if (history != null) RunJobTx(Big2WinJobTxManager.GetJobTx(history.JobId, history.TxId));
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
