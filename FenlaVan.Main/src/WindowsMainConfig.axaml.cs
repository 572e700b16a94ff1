using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Media;
using System.Collections.Generic;
using System.IO;
using FenlaVan.Windows;
using FenlaVan.Windows.Manager;

namespace FenlaVan.Main
{
    public partial class WindowsMainConfig : Window
    {
        public WindowsMainConfig()
        {
            InitializeComponent();
        }

        public Uri Url { get; private set; }

        /// <summary>
        /// Any exception, including one from Init, directory creation or Save, shows the same
        /// invalid-URL message and leaves the dialog open.
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Uri url;

                if (Uri.TryCreate(this.textBoxUrl.Text, UriKind.Absolute, out url))
                {
                    Url = url;

                    Big2WinEnvironment.Init(Url.Host, Url.Port.ToString(), Url.AbsolutePath);
                    Big2WinEnvironment.MCI.Init();

                    if (!Directory.Exists(Path.GetDirectoryName(Big2WinEnvironment.ConfFilePath)))
                    {
                        string directory = Path.GetDirectoryName(Big2WinEnvironment.ConfFilePath);

                        if (directory != null)
                        {
                            Directory.CreateDirectory(directory);
                        }
                    }

                    Dictionary<string, string> KeyValues = new Dictionary<string, string>();
                    KeyValues.Add("UrlString", Url.ToString());

                    Big2WinConfigManager.Save(KeyValues);

                    // The process ends once the address is saved, so a successful confirm never
                    // returns to the dialog.
                    Environment.Exit(0);
                }
                else
                {
                    this.textBlockError.Text = "* Data Stuite Site Invalid Url";
                }
            }
            catch
            {
                this.textBlockError.Text = "* Data Stuite Site Invalid Url";
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch { }
        }

        /// <summary>
        /// Any keystroke clears the previous error, so it does not linger while the user edits the
        /// address.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                this.textBlockError.Text = "";
            }
            catch { }
        }
    }
}
