/*
 * Starts a card payment through HuginHandler when the page loads and shuts the device down when
 * the page unloads. A static semaphore makes each start and stop run one at a time. Each start
 * gets a fresh CancellationTokenSource, and a stop cancels it before taking the lock. If no
 * connection appears within the wait, an error popup is shown and the view returns to MenuPage. A
 * separate timer reveals the back button after 15 seconds.
 */
using Manager.HuginHandlers;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Utilities;
using SelfUI.ViewModel;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SelfUI.View
{
    public partial class PosPage : Page
    {
        /// <summary>
        /// Static, so every PosPage instance shares it. A new page's start cannot run until the
        /// previous page's stop, including its three-second delay, has released it.
        /// </summary>
        private static readonly SemaphoreSlim PosLock = new SemaphoreSlim(1, 1);
        private DispatcherTimer Timer { get; set; }
        private CancellationTokenSource _posCts = new CancellationTokenSource();

        public PosPage()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        [LogAspect]
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                backButton.Visibility = Visibility.Hidden;
                // The back button stays hidden for the first 15 seconds of the payment attempt.
                Timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(15) };
                Timer.Tick += Timer_Tick;
                Timer.Start();
                await StartPosAsync();
            }
            catch (Exception ex)
            {
                LogHandler.Log("PosPage_Loaded error: " + ex.Message, false);
            }
        }

        [LogAspect]
        private async void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Timer.Stop();
                await StopPosAsync();
            }
            catch (Exception ex)
            {
                LogHandler.Log("PosPage_Unloaded error: " + ex.Message, false);
            }
        }

        private async Task StartPosAsync()
        {
            // The token is made before the wait for the lock, so a stop that comes while this
            // start still waits cancels it, and the start then ends at once.
            _posCts = new CancellationTokenSource();
            var token = _posCts.Token;
            await PosLock.WaitAsync();
            try
            {
                token.ThrowIfCancellationRequested();
                Player.Play(SOUND_TYPE.POS);

                // Pos cihazı üzerinden işlem yapmayı dene 15 sn deneyecek.
                var connectTask = HuginHandler.ConnectAsync(token);
                // The loop makes at most 16 connection checks, with i running from 0 to 15, and
                // waits one second after each. If no connection comes, about 16 seconds pass
                // before the error path.
                for (int i = 0; i <= 15; i++)
                {
                    if (token.IsCancellationRequested)
                        return;

                    if (HuginHandler.IsConnected)
                    {
                        // The amount charged is the paper price minus the discount; for example, a
                        // price of 50 with a discount of 5 gives 45.
                        HuginHandler.Payment(MainViewModel.Instance.Paper.Price - MainViewModel.Instance.Discount);
                        return;
                    }

                    // On cancellation this delay throws OperationCanceledException. The empty
                    // catch below swallows it, so a stop during the wait ends the start without
                    // showing an error.
                    await Task.Delay(1000, token);
                }
                // The source is cancelled here so the connect call that got this token stops
                // before the error popup is shown.
                _posCts.Cancel();

                // Eğer hala pos cihazı ayağa kalkmamışsa hata verip menü sayfasına dönecek.
                Application.Current.Dispatcher.Invoke(() => ShowPosError());
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                LogHandler.Log("StartPos error: " + ex.Message, false);
            }
            finally
            {
                // The lock is released in finally, so a pending StopPosAsync can go ahead even
                // after a cancellation or an error.
                PosLock.Release();
            }
        }

        [LogAspect]
        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                Timer.Stop();
                backButton.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                LogHandler.Log("Timer_Tick error: " + ex.Message, false);
            }
        }

        private async Task StopPosAsync()
        {
            // Cancelling before the wait lets a start that holds the lock leave its loop at the
            // next check or delay, so this wait does not last the full connect period.
            _posCts.Cancel();
            await PosLock.WaitAsync();
            try
            {
                HuginHandler.IsConnected = false;
                HuginHandler.Cancel();
                // The lock is still held through this pause, so any start queued behind it waits
                // until Disconnect has run.
                await Task.Delay(3000);
                HuginHandler.Disconnect();
            }
            catch (Exception ex)
            {
                LogHandler.Log("StopPos error: " + ex.Message, false);
            }
            finally
            {
                PosLock.Release();
            }
        }

        private void ShowPosError()
        {
            MainViewModel.Instance.BlurRadius = 10;
            MainViewModel.Instance.IsRemainTimeEnable = false;
            // ShowDialog blocks until the popup closes. Only after that are the blur and the timer
            // flag restored and the view moved to MenuPage.
            var popup = new ErrorPopup("Pos cihazına bağlanılamadı.", 5);
            popup.ShowDialog();
            LogHandler.Log("Pos cihazına bağlanılamadı.", true);
            MainViewModel.Instance.BlurRadius = 0;
            MainViewModel.Instance.IsRemainTimeEnable = true;
            MainViewModel.Instance.CurrentPage = new MenuPage();
        }
    }
}
