using System;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using FenlaVan.Windows;
using FenlaVan.Windows.Manager;
using QuaneniaSoftware.UI.Avalonia.Controls;
using System.Collections.Generic;
using System.IO;

namespace FenlaVan.Main
{
    public partial class App : Application
    {
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
            // The Bars kinds of menus and menu items for every menu the libraries make.
            MenuFactory.Current = new BarsMenuFactory();
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // The settings file is read and written encrypted with this key weight.
            Big2WinConfigManager.Init("FenlaVan");

            // The stored settings are only consulted when a configuration file exists and no --url
            // option is given.
            Dictionary<string, string> Config = Big2WinConfigManager.Load();

            string NewUrl = "http://203.0.113.10:8085/agent";
            string UrlString;

            bool HasConfig = default(bool);
            bool Reconfig = default(bool);
            bool HasUrl = default(bool);
            bool UrlExist = default(bool);

            // Index 0 is the program path, which matches none of the options.
            int count = Environment.GetCommandLineArgs().Length;

            for (int i = 0; i < count; i++)
            {
                if (Environment.GetCommandLineArgs()[i] == "--config")
                {
                    HasConfig = true;
                    continue;
                }

                if (Environment.GetCommandLineArgs()[i] == "--reconfig")
                {
                    Reconfig = true;
                    continue;
                }

                if (Environment.GetCommandLineArgs()[i] == "--url")
                {
                    HasUrl = true;

                    if (Environment.GetCommandLineArgs().Length > (i + 1))
                    {
                        string TestUrl = Environment.GetCommandLineArgs()[i + 1];

                        if (TestUrl.StartsWith("http://"))
                        {
                            NewUrl = TestUrl;
                            UrlExist = true;
                        }
                    }
                }
            }

            // This is true when there is no configuration file, or when --config and --reconfig
            // are both given. --reconfig alone never reopens setup for an existing configuration.
            if (!Big2WinConfigManager.Exists || (Big2WinConfigManager.Exists && HasConfig && Reconfig))
            {
                // Without --config, a first run goes straight to the main window.
                if (HasConfig)
                {
                    // --config with a valid --url saves the address and exits without showing any
                    // window. Otherwise the setup dialog asks for the address.
                    if (UrlExist)
                    {
                        Uri url;

                        if (Uri.TryCreate(NewUrl, UriKind.Absolute, out url))
                        {
                            // Port is passed as text and falls back to the scheme default when the
                            // URL has none. The built-in default gives "8085" and path "/agent".
                            Big2WinEnvironment.Init(url.Host, url.Port.ToString(), url.AbsolutePath);
                            Big2WinEnvironment.MCI.Init();

                            if (!Directory.Exists(Path.GetDirectoryName(Big2WinEnvironment.ConfFilePath)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(Big2WinEnvironment.ConfFilePath));
                            }

                            Dictionary<string, string> KeyValues = new Dictionary<string, string>();
                            KeyValues.Add("UrlString", url.ToString());

                            Big2WinConfigManager.Save(KeyValues);

                            Environment.Exit(0);
                        }
                    }
                    else
                    {
                        var configWindow = new WindowsMainConfig();
                        configWindow.Show();
                    }
                }
                else
                {
                    var mainWindow = new WindowsMain();
                    mainWindow.Show();
                }
            }
            else
            {
                // With an existing configuration, --url replaces the saved address and exits
                // instead of opening a window.
                if (HasUrl)
                {
                    if (UrlExist)
                    {
                        Uri url;

                        if (Uri.TryCreate(NewUrl, UriKind.Absolute, out url))
                        {
                            Big2WinEnvironment.Init(url.Host, url.Port.ToString(), url.AbsolutePath);
                            Big2WinEnvironment.MCI.Init();

                            if (!Directory.Exists(Path.GetDirectoryName(Big2WinEnvironment.ConfFilePath)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(Big2WinEnvironment.ConfFilePath));
                            }

                            Dictionary<string, string> KeyValues = new Dictionary<string, string>();
                            KeyValues.Add("UrlString", url.ToString());

                            Big2WinConfigManager.Save(KeyValues);

                            Environment.Exit(0);
                        }
                    }
                }
                else
                {
                    // A missing or unparsable saved address sends the user to the setup dialog
                    // instead of the main window.
                    if (Config.TryGetValue("UrlString", out UrlString))
                    {
                        Uri url;

                        if (Uri.TryCreate(UrlString, UriKind.Absolute, out url))
                        {
                            Big2WinEnvironment.Init(url.Host, url.Port.ToString(), url.AbsolutePath);
                            Big2WinEnvironment.MCI.Init();

                            var mainWindow = new WindowsMain();
                            mainWindow.Show();
                        }
                        else
                        {
                            var configWindow = new WindowsMainConfig();
                            configWindow.Show();
                        }
                    }
                    else
                    {
                        var configWindow = new WindowsMainConfig();
                        configWindow.Show();
                    }
                }
            }
        }
    }
}
