using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using FenlaVan.Core.Document;
using FenlaVan.Windows;

namespace FenlaVan.Main
{
    /// <summary>
    /// The debug window the main window opens: attached to Big2WinEnvironment while it is open.
    /// </summary>
    public partial class DebugWindow : Window, IBig2WinDebug
    {
        public DebugWindow()
        {
            InitializeComponent();
            Big2WinEnvironment.DebugStart(this);
        }

        protected override void OnClosed(EventArgs e)
        {
            Big2WinEnvironment.DebugEnd();
            base.OnClosed(e);
        }

        /// <summary>
        /// Also called from the MCI's keep-alive thread, so the text is added on the UI thread.
        /// </summary>
        public void Print(bool isDetail, string msg)
        {
            Dispatcher.UIThread.Post(() => textBoxLog.Text += msg + Environment.NewLine);
        }

        public void PrintTrace(Big2Document big2Doc)
        {
            Print(false, "Trace" + Environment.NewLine + big2Doc.ToXmlString());
        }

        private void checkBoxTrace_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            Big2WinEnvironment.IsTrace = checkBoxTrace.IsChecked == true;
        }
    }
}
