/*
 * Shows the QR payment page. On load it hides the back button for five seconds. A background task
 * then requests a QR for a new payment id, logs the payment in the database, writes the QR image
 * to a temp PNG and points the payment's ImagePath at it. It polls the database every ten seconds
 * until the payment is active, then shows the accept popup on the UI thread and moves to the next
 * page. Unloading cancels the polling and resets VPOS payment images to the default.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Utilities;
using SelfUI.ViewModel;
using Manager;
using Manager.PaparaVPosHandlers;
using SelfUI.Models;

namespace SelfUI.View
{
    public partial class VPosPage : Page
    {
        private DispatcherTimer Timer { get; set; }

        public VPosPage()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        /// <summary>
        /// Created on each load and cancelled on unload; its token stops both the QR setup and the
        /// polling loop.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSourcePaparaQR;

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            backButton.Visibility = Visibility.Hidden;
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(5);
            Timer.Tick += Timer_Tick;
            Timer.Start();

            try
            {
                Player.Play(SOUND_TYPE.QR);
                _cancellationTokenSourcePaparaQR = new CancellationTokenSource();
                CancellationToken cancellationToken = _cancellationTokenSourcePaparaQR.Token;

                // The token passed to Task.Run only prevents a task that has not yet started; once
                // running, the body checks IsCancellationRequested itself.
                Task.Run(async () =>
                {
                    // A new id on every load gives each visit its own QR and its own database log
                    // entry.
                    MainViewModel.Instance.PaparaVPosPaymentId = Guid.NewGuid().ToString();
                    // The cast truncates the discount, so a price of 50 with a discount of 12.5
                    // gives 50 - 12 = 38.
                    int price = MainViewModel.Instance.Paper.Price - (int)MainViewModel.Instance.Discount;
                    PaparaVPosResult paparaVPosResult = PaparaVPosHandler.GenerateQR(MainViewModel.Instance.PaparaVPosPaymentId);
                    // If the QR request fails or the page is cancelled first, the task ends with
                    // nothing logged and no image written.
                    if (paparaVPosResult.Success && !cancellationToken.IsCancellationRequested)
                    {
                        DatabaseHandler.AddVPosLog(MainViewModel.Instance.PaparaVPosPaymentId, MainViewModel.Instance.Device.Id, MainViewModel.Instance.Menu, price);
                        
                        // The QR text is split at commas, and index 1 is taken as the Base64 PNG
                        // payload that follows the header.
                        string base64Data = paparaVPosResult.QR.Split(',')[1];
                        byte[] imageBytes = Convert.FromBase64String(base64Data);
                        string fileName = $"{Guid.NewGuid()}.png";
                        string filePath = Path.Combine(Path.GetTempPath(), fileName);
                        File.WriteAllBytes(filePath, imageBytes);
                        // Page_Unloaded later sets VPOS payments back to the default image path.
                        MainViewModel.Instance.Payment.ImagePath = filePath;

                        while (!cancellationToken.IsCancellationRequested)
                        {
                            try
                            {
                                bool isActive = DatabaseHandler.CheckVPos(MainViewModel.Instance.PaparaVPosPaymentId);
                                if (isActive)
                                {
                                    // Invoke blocks this background task until the modal dialog
                                    // closes; only after that does the loop break.
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        // The blur and the disabled remaining-time flag hold while
                                        // the dialog is open, and both are restored before
                                        // NextVPosPage.
                                        MainViewModel.Instance.BlurRadius = 10;
                                        MainViewModel.Instance.IsRemainTimeEnable = false;
                                        AcceptPaymentPopup acceptPaymentPopup = new AcceptPaymentPopup();
                                        acceptPaymentPopup.ShowDialog();
                                        MainViewModel.Instance.BlurRadius = 0;
                                        MainViewModel.Instance.IsRemainTimeEnable = true;
                                        MainViewModel.Instance.NextVPosPage();
                                    });
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed check is logged, and the loop keeps polling after the
                                // usual delay.
                                LogHandler.Log("Error checking VPos status: " + ex.Message);
                            }
                            // The delay is not given the token, so a cancel takes effect only at
                            // the next loop check, up to ten seconds later.
                            await Task.Delay(10000);
                        }
                    }
                }, cancellationToken);
            }
            catch (Exception ex)
            {
                // This catches only errors from starting the sound, the token or the task;
                // exceptions inside the task body outside the inner try are not handled here.
                LogHandler.Log("An error occurred in StartQR: " + ex.Message);
            }
        }

        [LogAspect]
        private void Timer_Tick(object sender, EventArgs e)
        {
            // The timer stops on its first tick, so the back button appears once, five seconds
            // after load.
            Timer.Stop();
            backButton.Visibility = Visibility.Visible;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();
            try
            {
                // The ?. skips the cancel when loading failed before the source was created.
                _cancellationTokenSourcePaparaQR?.Cancel();

                // This resets VPOS payments in all of the device's menus, not only the current
                // menu.
                foreach (MenuModel menu in MainViewModel.Instance.Device.Menus)
                {
                    foreach (PaymentModel payment in menu.Payments)
                    {
                        if (payment.Type == PAYMENT_TYPES.VPOS)
                            payment.ImagePath = "/Resources/Images/Payment/vpos.png";
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log("An error occurred in StopVPos: " + ex.Message);
            }
        }

    }
}
