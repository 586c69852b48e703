/*
 * Takes the card payment for the selected paper on a Pavo POS device when the page loads, and
 * requests cancellation when it unloads. Loading shows the back button and starts a 15-second
 * timer that hides it. It then pairs the device and charges price minus discount. A successful
 * payment is stored through DatabaseHandler, followed by a confirmation popup and NextPosPage,
 * while a declined payment shows an abort popup and stays here. Pairing failures, missing
 * responses and exceptions go through ShowPosError, which shows an error popup and replaces the
 * page with a new MenuPage.
 */
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace SelfUI.View
{
    public partial class PavoPage : Page
    {
        /// <summary>
        /// Used only to hide the back button 15 seconds after load.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer Timer {  get; set; }

        public PavoPage()
        {
            InitializeComponent();
            DataContext = ViewModel.MainViewModel.Instance;
        }

        /// <summary>
        /// As an async void event handler, its exceptions cannot reach a caller, so they are caught
        /// and logged here.
        /// </summary>
        [LogAspect]
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                backButton.Visibility = Visibility.Visible;

                // The timer starts before the await so the back button disappears after 15 seconds
                // even while payment is still pending.
                Timer = new System.Windows.Threading.DispatcherTimer();
                Timer.Interval = TimeSpan.FromSeconds(15);
                Timer.Tick += Timer_Tick;
                Timer.Start();

                await StartPosAsync();
            }
            catch (Exception ex)
            {
                LogHandler.Log("Page_Loaded error: " + ex.Message, true);
            }
        }

        [LogAspect]
        private async void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The timer is stopped first, then the terminal is asked to cancel any running
                // payment.
                Timer.Stop();

                await StopPosAsync();
            }
            catch (Exception ex)
            {
                LogHandler.Log("Page_Unloaded error: " + ex.Message, true);
            }
        }

        private async Task StartPosAsync()
        {
            try
            {
                Utilities.Player.Play(SOUND_TYPE.POS);

                var paired = await Manager.PavoHandlers.PavoHandlers.PairDeviceAsync();
                // A null pairing result and a result with HasError both abort before any charge;
                // an empty message falls back to a default text.
                if (paired == null)
                {
                    LogHandler.Log("Pavo POS eşleştirme başarısız", true);
                    ShowPosError("Pavo POS eşleştirme başarısız");
                    return;
                }
                if (paired.HasError)
                {
                    string msg = !string.IsNullOrEmpty(paired.Message) ? paired.Message : "Pavo POS eşleştirme hatası oluştu.";
                    LogHandler.Log("Pavo POS hata: " + msg, true);
                    ShowPosError(msg);
                    return;
                }

                // If Price or Discount is fractional, Convert.ToInt32 rounds to the nearest even
                // integer (12.5 becomes 12) instead of truncating.
                int amount = Convert.ToInt32(ViewModel.MainViewModel.Instance.Paper.Price - ViewModel.MainViewModel.Instance.Discount);
                
                var paymentResp = await Manager.PavoHandlers.PavoHandlers.StartPaymentAsync(amount);
                
                if (paymentResp == null)
                {
                    LogHandler.Log("Pavo POS ödeme yanıtı alınamadı.", true);
                    ShowPosError("Pavo POS ödeme yanıtı alınamadı.");
                    return;
                }

                if (paymentResp.Data.isSuccessful)
                {
                    // createDate is parsed with the current culture, and the record stores it
                    // split into a short date and an HH:mm:ss time.
                    DateTime parsedDate = Convert.ToDateTime(paymentResp.Data.createDate);

                    Handlers.DatabaseHandler.AddCreditCard(ViewModel.MainViewModel.Instance.Device.Id, ViewModel.MainViewModel.Instance.Menu, amount, paymentResp.Data.cardNo, paymentResp.TransactionHandle.SerialNumber, paymentResp.Data.batchNo, paymentResp.Data.authorizationCode, parsedDate.Date.ToShortDateString(), parsedDate.ToString("HH:mm:ss"), paymentResp.Data.retrievalReferenceNo, paymentResp.Data.merchant, paymentResp.Data.acquirerId, paymentResp.Data.cardReaderSlotText);

                    // BeginInvoke queues the work on the UI dispatcher; ShowDialog blocks inside
                    // it, so the blur and countdown flag are restored and NextPosPage runs only
                    // after the popup closes.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ViewModel.MainViewModel.Instance.BlurRadius = 10;
                        ViewModel.MainViewModel.Instance.IsRemainTimeEnable = false;

                        AcceptPaymentPopup acceptPaymentPopup = new AcceptPaymentPopup(); 
                        acceptPaymentPopup.ShowDialog();

                        ViewModel.MainViewModel.Instance.BlurRadius = 0;
                        ViewModel.MainViewModel.Instance.IsRemainTimeEnable = true;

                        ViewModel.MainViewModel.Instance.NextPosPage();
                    }));

                   
                }
                else
                {
                    // A declined payment shows the abort popup and does not navigate, leaving the
                    // user on this page.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ViewModel.MainViewModel.Instance.BlurRadius = 10;
                        ViewModel.MainViewModel.Instance.IsRemainTimeEnable = false;

                        AbortPaymentPopup abortPaymentPopup = new AbortPaymentPopup();
                        abortPaymentPopup.ShowDialog();

                        ViewModel.MainViewModel.Instance.BlurRadius = 0;
                        ViewModel.MainViewModel.Instance.IsRemainTimeEnable = true;
                    }));
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Cancellation is swallowed quietly in the catch above; any other exception is
                // logged and shown to the user.
                LogHandler.Log("Pavo POS genel hata: " + ex.Message, true);
                ShowPosError("Pavo POS genel hata: " + ex.Message);
            }
        }

        private async Task StopPosAsync()
        {
            try
            {
                // The cancellation result is not inspected; failures are only logged.
                var cancelResult = await Manager.PavoHandlers.PavoHandlers.CancelPaymentAsync();
            }
            catch (Exception ex)
            {
                LogHandler.Log("StopPos error: " + ex.Message, true);
            }
        }

        [LogAspect]
        private void ShowPosError(string message)
        {
            // Dispatcher.Invoke runs synchronously on the UI thread, so this can be called from
            // any thread and returns only after the popup closes and the page is replaced.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ViewModel.MainViewModel.Instance.BlurRadius = 10;
                ViewModel.MainViewModel.Instance.IsRemainTimeEnable = false;

                ErrorPopup errorPopup = new ErrorPopup(message, 5);
                errorPopup.ShowDialog();

                LogHandler.Log(message, true);

                ViewModel.MainViewModel.Instance.BlurRadius = 0;
                ViewModel.MainViewModel.Instance.IsRemainTimeEnable = true;

                ViewModel.MainViewModel.Instance.CurrentPage = new View.MenuPage();
            });
        }

        [LogAspect]
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping on the first tick makes the timer one-shot.
            Timer.Stop();

            backButton.Visibility = Visibility.Hidden;
        }
    }
}
