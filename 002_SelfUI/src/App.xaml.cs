/*
 * Boots the kiosk as a single instance: a named mutex turns away a second launch, and the first
 * launch then either shows a boot dialog and stops, or loads the device, records a boot,
 * optionally starts the local server, starts six repeating timers and hides the taskbar. All
 * timers are DispatcherTimers, so their ticks run on the UI thread and can read or change the
 * shared MainViewModel.Instance state and open modal popups directly. OnExit undoes startup in
 * order: timers and server first, then devices, the OFF boot record and the taskbar, and then it
 * forces the process to exit.
 */
using AutoUpdaterDotNET;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Models;
using SelfUI.Utilities;
using SelfUI.View;
using SelfUI.ViewModel;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace SelfUI
{
    public partial class App : Application
    {
        /// <summary>
        /// Each timer is created by its Start method in OnStartup and stopped in StopAllTimers. A
        /// timer stays null when startup returns before its Start method runs.
        /// </summary>
        private DispatcherTimer NavigationTimer;
        private DispatcherTimer LocalDBTimer;
        private DispatcherTimer LastSeenTimer;
        private DispatcherTimer UpdateTimer;
        private DispatcherTimer DeleteTimer;
        private DispatcherTimer ResetTimer;
        private DispatcherTimer AutoUpdateTimer;
        /// <summary>
        /// Kept in a static field for the life of the process, so the named mutex keeps its owner
        /// and later launches see it as taken.
        /// </summary>
        private static Mutex _mutex;
        /// <summary>
        /// False in a second launch, whose exit must leave the running kiosk's server, devices and
        /// taskbar alone.
        /// </summary>
        private static bool _isFirstInstance;

        private App()
        {
            // Registered in the constructor so that crashes during OnStartup are logged too. Only
            // the exception message is written.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        [LogAspect]
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Payloads that are not Exception objects are ignored. Logging here does not stop the
            // runtime from ending the process.
            if (e.ExceptionObject is Exception exception)
                LogHandler.Log(exception.Message, false);
        }

        [LogAspect]
        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Each inner exception of the aggregate is logged on its own. Marking the exception
            // observed then keeps the runtime from escalating the faulted task.
            foreach (Exception exception in e.Exception.InnerExceptions)
                LogHandler.Log(exception.Message, false);
            e.SetObserved();
        }

        [LogAspect]
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // Because initiallyOwned is true, the out value is true only for the launch that
                // created the mutex. For example, a second copy gets false, shows the message and
                // shuts down, and its OnExit skips cleanup.
                _mutex = new Mutex(true, "SelfUI", out _isFirstInstance);
                if (!_isFirstInstance)
                {
                    System.Windows.Forms.MessageBox.Show("SelfUI is already running.", "Single Instance", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    Current.Shutdown();
                    return;
                }

                BootHandler.AutoBoot();

                // Without the device JSON, the BootPopup is shown and the method returns. In that
                // launch no server, timers, boot record or taskbar hiding happen.
                if (DatabaseHandler.IsDeviceJsonExists())
                {
                    InitializePopup initializePopup = new InitializePopup();
                    initializePopup.ShowDialog();
                }
                else
                {
                    BootPopup bootPopup = new BootPopup();
                    bootPopup.ShowDialog();
                    return;
                }

                string version = DatabaseHandler.GetExecutingAssemblyVersion();
                MainViewModel.Instance.Device.Version = version;
                MainViewModel.Instance.IsRemainTimeEnable = false;
                MainViewModel.Instance.CurrentPage = new MenuPage();

                // Source becomes the country in the PASSPHOTO menu whose code matches
                // Device.Location regardless of case, e.g. "TR" matches "tr". Source is left
                // unchanged when no such menu exists, and it is set to null when no country
                // matches.
                MenuModel passPhotoMenu = MainViewModel.Instance.Device.Menus.FirstOrDefault(f => f.Type == MENU_TYPES.PASSPHOTO);
                if (passPhotoMenu != null)
                    MainViewModel.Instance.Source = passPhotoMenu.Countries.FirstOrDefault(f => f.CountryCode.ToLower() == MainViewModel.Instance.Device.Location.ToLower());

                // This ON record pairs with the OFF record written in OnExit.
                DatabaseHandler.AddBoot(MainViewModel.Instance.Device.Id, "ON");
                DatabaseHandler.UpdateVersion(MainViewModel.Instance.Device);
                Player.SetVolume(MainViewModel.Instance.Device.Volume);

                // The local server starts only when the device has a PASSPHOTO menu, which is the
                // same test used for Source above.
                MenuModel serverMenu = MainViewModel.Instance.Device.Menus.FirstOrDefault(f => f.Type == MENU_TYPES.PASSPHOTO);
                if (serverMenu != null)
                    StartServer();

                StartLastSeenTimer();
                StartLocalDBTimer();
                StartNavigationTimer();
                StartAutoUpdateTimer();
                StartDeleteTimer();
                StartResetTimer();
                // The taskbar is hidden last, and OnExit shows it again only for the first
                // instance.
                Taskbar.Hide();
                base.OnStartup(e);
            }
            catch (Exception ex)
            {
                // Any failure is logged and not rethrown, and the steps after it are skipped,
                // including base.OnStartup.
                LogHandler.Log("An error occurred in OnStartup: " + ex.Message, false);
            }
        }

        [LogAspect]
        protected override void OnExit(ExitEventArgs e)
        {
            // A second launch owns nothing, so it skips the timer, device, boot and taskbar
            // cleanup.
            if (!_isFirstInstance)
            {
                base.OnExit(e);
                return;
            }
            // Timers stop first so that no tick updates the device or opens a dialog while devices
            // are being stopped. StopAllTimers also kills the server process.
            StopAllTimers();
            MainViewModel.Instance.ClearCache();
            MainViewModel.Instance.StopDevices();
            // The OFF record is guarded so that a database failure still lets the taskbar be
            // restored.
            try
            {
                DatabaseHandler.AddBoot(MainViewModel.Instance.Device.Id, "OFF");
            }
            catch (Exception ex)
            {
                LogHandler.Log("An error occurred in OnExit: " + ex.Message, false);
            }
            Taskbar.Show();
            // Environment.Exit ends the process with code 0 even if other foreground threads are
            // still running.
            Environment.Exit(0);
            base.OnExit(e);
        }

        [LogAspect]
        private void StartServer()
        {
            // The server is launched only when it is not already running, so an existing server is
            // reused. PolicyControl and CheckOnnx run before RunProcess.
            if (!ServerHandler.IsProcessRunning())
            {
                ServerHandler.PolicyControl();
                ServerHandler.CheckOnnx();
                ServerHandler.RunProcess();
            }
        }

        private void StartLastSeenTimer()
        {
            // Every 5 minutes the current device is written back. A failure is logged, and the
            // next tick tries again.
            LastSeenTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(5) };
            LastSeenTimer.Tick += (sender, e) =>
            {
                try
                {
                    DatabaseHandler.UpdateDevice(MainViewModel.Instance.Device);
                }
                catch (Exception ex)
                {
                    LogHandler.Log("An error occurred in LastSeenTimer: " + ex.Message, false);
                }
            };
            LastSeenTimer.Start();
        }

        private void StartNavigationTimer()
        {
            // Counts RemainTime down once a second while IsRemainTimeEnable is true. For example,
            // with RemainTime 3 the ticks leave 2, 1 and 0, and the third tick opens the popup.
            NavigationTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            NavigationTimer.Tick += (sender, e) =>
            {
                try
                {
                    if (!MainViewModel.Instance.IsRemainTimeEnable)
                        return;

                    MainViewModel.Instance.RemainTime--;
                    if (MainViewModel.Instance.RemainTime > 0)
                        return;

                    // The timer is stopped before ShowDialog because the modal loop keeps
                    // dispatching timer ticks. Those ticks would otherwise keep decrementing
                    // RemainTime and open more popups.
                    NavigationTimer.Stop();
                    MainViewModel.Instance.BlurRadius = 10;
                    MainViewModel.Instance.IsRemainTimeEnable = false;
                    RemainTimePopup remainTimePopup = new RemainTimePopup();
                    remainTimePopup.ShowDialog();
                    MainViewModel.Instance.BlurRadius = 0;

                    // If RemainTime was raised while the popup was open, the countdown resumes.
                    // Otherwise an open camera session is closed and the menu page is shown.
                    if (MainViewModel.Instance.RemainTime > 0)
                    {
                        MainViewModel.Instance.IsRemainTimeEnable = true;
                    }
                    else
                    {
                        if (MainViewModel.Instance.CurrentPage is CameraPage)
                            MainViewModel.Instance.CloseSession();
                        MainViewModel.Instance.CurrentPage = new MenuPage();
                    }
                    // The timer is restarted in both branches. While IsRemainTimeEnable is false,
                    // each tick returns at once.
                    NavigationTimer.Start();
                }
                catch (Exception ex)
                {
                    LogHandler.Log("An error occurred in NavigationTimer: " + ex.Message, false);
                }
            };
            NavigationTimer.Start();
        }

        private void StartDeleteTimer()
        {
            // The timer ticks every minute, but files are deleted only on ticks whose local time
            // falls within the 10:00 or 12:00 minute.
            DeleteTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            DeleteTimer.Tick += (sender, e) =>
            {
                try
                {
                    DateTime now = DateTime.Now;
                    if ((now.Hour == 10 || now.Hour == 12) && now.Minute == 0)
                    {
                        string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        // Only the top-level files under LocalApplicationData\SelfUI\Captureds and
                        // \Print are removed. Subfolders are left in place.
                        string capturedPath = Path.Combine(localAppData, "SelfUI", "Captureds");
                        string printPath = Path.Combine(localAppData, "SelfUI", "Print");

                        if (Directory.Exists(capturedPath))
                        {
                            DirectoryInfo capturedDirectory = new DirectoryInfo(capturedPath);
                            foreach (FileInfo file in capturedDirectory.GetFiles())
                            {
                                // Each delete has its own try, so a locked file is logged and the
                                // loop goes on to the next file.
                                try
                                {
                                    file.Delete();
                                }
                                catch (Exception ex)
                                {
                                    LogHandler.Log("Error deleting file " + file.FullName + ": " + ex.Message, false);
                                }
                            }
                        }

                        if (Directory.Exists(printPath))
                        {
                            DirectoryInfo printDirectory = new DirectoryInfo(printPath);
                            foreach (FileInfo file in printDirectory.GetFiles())
                            {
                                try
                                {
                                    file.Delete();
                                }
                                catch (Exception ex)
                                {
                                    LogHandler.Log("Error deleting file " + file.FullName + ": " + ex.Message, false);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.Log("An error occurred in DeleteTimer: " + ex.Message, false);
                }
            };
            DeleteTimer.Start();
        }

        private void StartResetTimer()
        {
            ResetTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            ResetTimer.Tick += (sender, e) =>
            {
                try
                {
                    DateTime now = DateTime.Now;
                    // At 01:00 local time, a reboot is scheduled for 10 seconds later.
                    if (now.Hour == 1 && now.Minute == 0)
                    {
                        // The first process named SelfUI is taken. The reboot is started before
                        // the kill because, if that process is this one, the kill ends it before
                        // any later line runs.
                        Process process = Process.GetProcesses().FirstOrDefault(p => p.ProcessName.Equals("SelfUI"));
                        if (process != null)
                        {
                            Process.Start("shutdown", "/r /t 10");
                            process.Kill();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.Log("An error occurred in ResetTimer: " + ex.Message, false);
                }
            };
            ResetTimer.Start();
        }

        private void StartLocalDBTimer()
        {
            LocalDBTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(5) };
            LocalDBTimer.Tick += (sender, e) =>
            {
                // While offline, the check repeats every minute. Once online, the interval goes
                // back to 5 minutes and the local database is synced, with sync errors logged.
                if (!DatabaseHandler.CheckInternet())
                {
                    LocalDBTimer.Interval = TimeSpan.FromMinutes(1);
                }
                else
                {
                    LocalDBTimer.Interval = TimeSpan.FromMinutes(5);
                    try
                    {
                        DatabaseHandler.SyncDatabase();
                    }
                    catch (Exception ex)
                    {
                        LogHandler.Log("An error occurred in LocalDBTimer: " + ex.Message, false);
                    }
                }
            };
            LocalDBTimer.Start();
        }

        private void StartAutoUpdateTimer()
        {
            // Synchronous, Mandatory and ForcedDownload make the check run without any user
            // choice. Turning ReportErrors off keeps failed checks from raising dialogs.
            AutoUpdater.Synchronous = true;
            AutoUpdater.Mandatory = true;
            AutoUpdater.UpdateMode = Mode.ForcedDownload;
            AutoUpdater.ReportErrors = false;
            AutoUpdater.RunUpdateAsAdmin = true;
            // The update file is downloaded and started, not only shown in a browser.
            AutoUpdater.OpenDownloadPage = false;
            // The handler is subscribed once, before the timer starts, so each check result is
            // handled here. After a successful download, the server process is killed and the app
            // exits so that the update can run.
            AutoUpdater.CheckForUpdateEvent += args =>
            {
                if (args.Error == null && args.IsUpdateAvailable)
                {
                    LogHandler.Log(string.Format("Downloading New Version: {0} - Currenct Version: {1}", args.CurrentVersion, args.InstalledVersion), false);
                    if (AutoUpdater.DownloadUpdate(args))
                    {
                        LogHandler.Log(string.Format("Downloaded New Version: {0}", args.CurrentVersion), false);
                        ServerHandler.KillProcess();
                        Environment.Exit(0);
                    }
                }
            };

            AutoUpdateTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(10) };
            AutoUpdateTimer.Tick += (sender, e) =>
            {
                try
                {
                    // Every 10 minutes the feed address is read from the UpdateFeedUrl app
                    // setting, or a fixed fallback is used. Passing a null assembly leaves
                    // AutoUpdater to read the installed version itself.
                    AutoUpdater.Start(System.Configuration.ConfigurationManager.AppSettings["UpdateFeedUrl"] ?? "https://updates.example/kiosk/version.xml", (System.Reflection.Assembly)null);
                }
                catch (Exception ex)
                {
                    LogHandler.Log("An error occurred in AutoUpdateTimer: " + ex.Message, false);
                }
            };
            AutoUpdateTimer.Start();
        }

        private void StopAllTimers()
        {
            // The null-conditional stops allow exit after an early return in OnStartup, when some
            // timers were never created.
            LastSeenTimer?.Stop();
            LocalDBTimer?.Stop();
            NavigationTimer?.Stop();
            UpdateTimer?.Stop();
            DeleteTimer?.Stop();
            ResetTimer?.Stop();
            AutoUpdateTimer?.Stop();
            ServerHandler.KillProcess();
        }
    }
}
