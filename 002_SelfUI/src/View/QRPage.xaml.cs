/*
 * Starts a Papara QR payment on a background task when the page loads, then polls the database
 * every ten seconds until the payment shows as active or the page is left. The page and the task
 * share the shared view model, which holds the payment id and the QR image, and a per-load
 * CancellationTokenSource that unloading cancels. When the payment is confirmed, an accept popup
 * is shown on the UI thread before moving on. Unloading also resets the image of each QR payment
 * to the default icon.
 */
using Manager.PaparaQRHandlers;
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
    /// <summary>
    /// Interaction logic for QRPage.xaml
    /// </summary>
    public partial class QRPage : Page
    {
        /// <summary>
        /// Created anew on each load and cancelled on unload. The background task checks its token
        /// between steps.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSourcePaparaQR;
        private DispatcherTimer Timer { get; set; }

        public QRPage()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            backButton.Visibility = Visibility.Hidden;
            // The back button appears only after five seconds.
            Timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            Timer.Tick += Timer_Tick;
            Timer.Start();

            try
            {
                Player.Play(SOUND_TYPE.QR);
                _cancellationTokenSourcePaparaQR = new CancellationTokenSource();
                CancellationToken cancellationToken = _cancellationTokenSourcePaparaQR.Token;

                // The token passed to Task.Run only stops the task if it is already cancelled
                // before the task begins. After that, cancellation is noticed only where the
                // delegate checks the token itself.
                Task.Run(async () =>
                {
                    // A new id is made on each load and kept on the view model; the log entry and
                    // every later status check use it.
                    MainViewModel.Instance.PaparaPaymentId = Guid.NewGuid().ToString();
                    // The cast drops any fractional part of the discount toward zero. For example,
                    // if Discount held 7.9, a price of 50 would give 50 - 7 = 43.
                    int price = MainViewModel.Instance.Paper.Price - (int)MainViewModel.Instance.Discount;

                    PaparaQRResult paparaPaymentResult = await PaparaQRHandler.Payment(
                        price,
                        MainViewModel.Instance.PaparaPaymentId,
                        MainViewModel.Instance.Menu.Name,
                        (int)MainViewModel.Instance.Device.Group);

                    // On failure, or once the page is left, no QR image is set and nothing is
                    // logged or polled.
                    if (paparaPaymentResult.Success && !cancellationToken.IsCancellationRequested)
                    {
                        DatabaseHandler.AddQRLog(
                            MainViewModel.Instance.PaparaPaymentId,
                            MainViewModel.Instance.Device.Id,
                            MainViewModel.Instance.Menu,
                            price);

                        // This replaces the payment icon with the QR returned by Papara.
                        // Page_Unloaded puts the default image back.
                        MainViewModel.Instance.Payment.ImagePath = paparaPaymentResult.QR;

                        while (!cancellationToken.IsCancellationRequested)
                        {
                            try
                            {
                                // The database is polled for this payment id. A true result means
                                // the payment went through.
                                bool isActive = DatabaseHandler.CheckQR(MainViewModel.Instance.PaparaPaymentId);

                                if (isActive)
                                {
                                    // The popup and the page change must run on the UI thread.
                                    // Invoke blocks this task until the dialog is closed and
                                    // NextQRPage has run.
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        MainViewModel.Instance.BlurRadius = 10;
                                        MainViewModel.Instance.IsRemainTimeEnable = false;
                                        var popup = new AcceptPaymentPopup();
                                        popup.ShowDialog();
                                        MainViewModel.Instance.BlurRadius = 0;
                                        MainViewModel.Instance.IsRemainTimeEnable = true;
                                        MainViewModel.Instance.NextQRPage();
                                    });
                                    // Polling stops after the accept flow so the popup is not
                                    // shown twice.
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed check is logged and polling goes on, so a passing
                                // database error does not end the wait for payment.
                                LogHandler.Log($"Error checking QR status: {ex.Message}", false);
                            }

                            // This delay takes no token, so after unload the loop can run for up
                            // to ten more seconds before it sees the cancellation.
                            await Task.Delay(10000);
                        }
                    }
                }, cancellationToken);
            }
            catch (Exception ex)
            {
                // Only errors raised while setting up and starting the task land here; exceptions
                // thrown inside the task do not reach this catch.
                LogHandler.Log($"An error occurred in StartQR: {ex.Message}", false);
            }
        }

        [LogAspect]
        private void Timer_Tick(object sender, EventArgs e)
        {
            Timer.Stop();
            backButton.Visibility = Visibility.Visible;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();

            try
            {
                // The source is set only in Page_Loaded, and the null-conditional skips the cancel
                // when it was never created.
                _cancellationTokenSourcePaparaQR?.Cancel();

                // Every QR-type payment across all of the device's menus gets the default mobile
                // image back, so the next visit does not show an old QR.
                foreach (var menu in MainViewModel.Instance.Device.Menus)
                {
                    foreach (var payment in menu.Payments)
                    {
                        if (payment.Type == PAYMENT_TYPES.QR)
                            payment.ImagePath = "/Resources/Images/Payment/mobile.png";
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log($"An error occurred in StopQR: {ex.Message}", false);
            }
        }
    }
}
