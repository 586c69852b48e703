/*
 * A PIN-gated maintenance keypad. Digit buttons append their content to the password box, and the
 * delete button trims its last character. One of three action buttons then compares the entry with
 * AdminPin. A wrong entry just closes the popup; a match either stops the devices and opens the
 * menu page, exits the process, or runs a forced update check. A 15-second timer started at load
 * closes the popup, and unloading stops that timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SelfUI.ViewModel;
using AutoUpdaterDotNET;
using SelfUI.Handlers;

namespace SelfUI.View
{
    public partial class SettingsPopup : Window
    {
        private DispatcherTimer Timer { get; set; }
        /// <summary>
        /// The maintenance PIN, set per kiosk in App.config (AdminPin).
        /// </summary>
        private static readonly string AdminPin = System.Configuration.ConfigurationManager.AppSettings["AdminPin"];

        public SettingsPopup()
        {
            InitializeComponent();
            // Binds to the popup itself rather than to the shared main view model used by the
            // other views.
            DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(15);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A mismatch closes the popup with no message, so the user must reopen it to try
            // again.
            if (password.Password != AdminPin)
            {
                Close();
            }
            else
            {
                MainViewModel.Instance.StopDevices();
                MainViewModel.Instance.CurrentPage = new MenuPage();
                Close();
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The guard keeps Remove from receiving -1 on an empty box, which would throw.
            if (password.Password.Length > 0)
                password.Password = password.Password.Remove(password.Password.Length - 1);
        }

        private void NumberButton_Click(object sender, RoutedEventArgs e)
        {
            // Only Button senders add text; for example, Content "7" on an entry of "12" gives
            // "127".
            if (sender is Button button)
                password.Password += button.Content;
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // A matching PIN ends the whole process at once with exit code 0, without closing the
            // popup first.
            if (password.Password != AdminPin)
            {
                Close();
            }
            else
                Environment.Exit(0);
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            try
            {
                if (password.Password != AdminPin)
                {
                    Close();
                    return;
                }

                // These are static updater settings, so they stay in effect for any later check in
                // the process, not just this one.
                AutoUpdater.Synchronous = true;
                AutoUpdater.Mandatory = true;
                AutoUpdater.UpdateMode = Mode.ForcedDownload;
                AutoUpdater.ReportErrors = false;
                AutoUpdater.RunUpdateAsAdmin = true;
                AutoUpdater.OpenDownloadPage = false;

                // The handler takes itself off the static event after one check, so later presses
                // and the update timer's checks do not run it again.
                CheckForUpdateEventHandler onCheck = null;
                // onCheck is declared as null first so the lambda can refer to itself when
                // unsubscribing.
                onCheck = args =>
                {
                    AutoUpdater.CheckForUpdateEvent -= onCheck;
                    if (args.Error == null && args.IsUpdateAvailable)
                    {
                        LogHandler.Log($"Manual Update: New Version: {args.InstalledVersion} - Current Version: {args.CurrentVersion}");

                        // After a successful download the server process is killed and the app
                        // exits; a failed download only leaves the version log line above.
                        if (AutoUpdater.DownloadUpdate(args))
                        {
                            LogHandler.Log("Manual update downloaded successfully.");
                            ServerHandler.KillProcess();
                            Environment.Exit(0);
                        }
                    }
                    else if (args.Error != null)
                    {
                        LogHandler.Log("Manual update check error: " + args.Error.Message);
                    }
                    else
                    {
                        LogHandler.Log("No update available on manual check.");
                    }
                };
                AutoUpdater.CheckForUpdateEvent += onCheck;

                // The feed address comes from the ManualUpdateFeedUrl setting and falls back to a
                // built-in address when that key is missing.
                AutoUpdater.Start(System.Configuration.ConfigurationManager.AppSettings["ManualUpdateFeedUrl"] ?? "https://www.kiosk-vendor.example/update/selfui/version.xml");
            }
            catch (Exception ex)
            {
                // Exceptions from the PIN check, the updater settings or Start are logged here and
                // not rethrown.
                LogHandler.Log("Exception during manual update check: " + ex.Message);
            }
        }
    }
}
