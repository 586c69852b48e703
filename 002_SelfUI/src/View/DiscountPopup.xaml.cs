/*
 * Shows an on-screen keypad for entering a discount barcode and applies it to the purchase held in
 * the shared MainViewModel singleton. The digit buttons add characters to the text box and Delete
 * removes the last one. Enter, from the button or the Return key, looks the code up through
 * DatabaseHandler for the current menu type. A valid, active code sets Discount and Remain. If
 * nothing is left to pay, the code is marked used, the camera page opens, a session starts and
 * usage is recorded. An invalid code shows an error popup, and a 15-second timer closes the window
 * if it is left unattended.
 */
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Utilities;
using SelfUI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for DiscountPopup.xaml
    /// </summary>
    public partial class DiscountPopup : Window
    {
        /// <summary>
        /// Created in Window_Loaded, so Window_Unloaded depends on Loaded having run first.
        /// </summary>
        private DispatcherTimer Timer { get; set; }

        public DiscountPopup()
        {
            InitializeComponent();

            DataContext = MainViewModel.Instance;
        }

        #region EVENTS
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BarcodeTxt.Focus();
            Timer = new DispatcherTimer();
            // The popup closes 15 seconds after loading no matter what is typed, because key
            // presses do not restart the timer.
            Timer.Interval = TimeSpan.FromSeconds(15d);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();
        }
        #endregion

        #region BUTTON EVENT
        private void Timer_Tick(object sender, EventArgs e)
        {
            this.Close();
        }

        private void BarcodeKeyPress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;

                if (btn != null)
                {
                    if (btn.Content != null)
                    {
                        // Each keypad button's Content is the character it adds, so pressing "7"
                        // after "12" gives "127". The caret is then moved to the end so further
                        // input follows it.
                        BarcodeTxt.Text += btn.Content.ToString();
                        BarcodeTxt.CaretIndex = BarcodeTxt.Text.Length;
                        BarcodeTxt.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                SelfUI.Handlers.LogHandler.Log(ex.ToString());
            }
            finally
            {
                BarcodeTxt.Focus();
            }
        }

        private void BarcodeKeyPressEnter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);

                // The lookup uses the menu type as an int plus the typed text. A null result or an
                // IsActive value other than 1 falls into the error branch.
                MainViewModel.Instance.Barcode = DatabaseHandler.CheckBarcode((int)MainViewModel.Instance.Menu.Type, BarcodeTxt.Text);
                if (MainViewModel.Instance.Barcode != null && MainViewModel.Instance.Barcode.IsActive == 1)
                {
                    #region DISCOUNT
                    decimal discountRatio = (decimal)MainViewModel.Instance.Barcode.Discount;
                    // The discount is a percentage of the paper price, truncated to int. For
                    // example, price 50 with discount 15 gives 7.5, so Discount is 7, and with
                    // Paid 0, Remain is 50 - 0 - 7 = 43.
                    decimal discount = ((decimal)MainViewModel.Instance.Paper.Price * discountRatio) / 100;
                    MainViewModel.Instance.Discount = (int)discount;
                    MainViewModel.Instance.Remain = MainViewModel.Instance.Paper.Price - MainViewModel.Instance.Paid - MainViewModel.Instance.Discount;
                    #endregion

                    // Only a discount that covers the rest of the price finishes the purchase
                    // here. A partial discount leaves Remain positive, and the popup just closes
                    // with the reduced amount.
                    if (MainViewModel.Instance.Remain <= 0)
                    {
                        #region USE BARCODE
                        // The barcode is marked used before navigation, so it is consumed even if
                        // a later step throws.
                        DatabaseHandler.UseBarcode(MainViewModel.Instance.Barcode.Id);
                        #endregion

                        #region CAMERAPAGE
                        // Passport-photo menus go to the biometric camera page and skip preview
                        // generation.
                        if (MainViewModel.Instance.Menu.Type == MENU_TYPES.PASSPHOTO) MainViewModel.Instance.CurrentPage = new BiometricCameraPage();
                        else
                        {
                            MainViewModel.Instance.CurrentPage = new CameraPage();
                            MainViewModel.Instance.GeneratePreview();
                        }
                        MainViewModel.Instance.OpenSession();
                        #endregion

                        #region ADD REPORT
                        DatabaseHandler.AddMenuUsage(MainViewModel.Instance.Device.Id, MainViewModel.Instance.Menu.Name);

                        if (MainViewModel.Instance.Menu.Type == MENU_TYPES.PASSPHOTO) DatabaseHandler.AddCountryUsage(MainViewModel.Instance.Device.Id, MainViewModel.Instance.Destination.CountryCode);
                        #endregion
                    }
                }
                else
                {
                    // Blurs the main view and clears IsRemainTimeEnable before the modal error
                    // dialog blocks until it is dismissed.
                    MainViewModel.Instance.BlurRadius = 10;
                    MainViewModel.Instance.IsRemainTimeEnable = false;
                    string message = LanguageViewModel.Instance.Translate("InvalidBarcodeMessage");
                    BarcodeErrorPopup barcodeErrorPopup = new BarcodeErrorPopup(message);
                    barcodeErrorPopup.ShowDialog();
                }
                // Reached in both branches, so any lookup that does not throw closes the popup. An
                // exception skips this line and leaves the popup open.
                Close();
            }
            catch (Exception ex)
            {
                LogHandler.Log(ex.ToString());
            }
            finally
            {
                BarcodeTxt.Focus();
            }
        }

        private void BarcodeKeyPressDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(BarcodeTxt.Text))
                {
                    // Drops the last character. The empty check above keeps Substring from getting
                    // a length of -1.
                    BarcodeTxt.Text = BarcodeTxt.Text.Substring(0, (BarcodeTxt.Text.Length - 1));
                    BarcodeTxt.CaretIndex = BarcodeTxt.Text.Length;
                }
            }
            catch (Exception ex)
            {
                SelfUI.Handlers.LogHandler.Log(ex.ToString());
            }
            finally
            {
                BarcodeTxt.Focus();
            }
        }

        private void ClosePopup_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region TEXTBOX PRESS
        private void BarcodeTxt_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    // Return on empty text does nothing. Otherwise the Enter handler is reused
                    // with null arguments, which it never reads.
                    if (!string.IsNullOrEmpty(BarcodeTxt.Text)) BarcodeKeyPressEnter_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log(ex.ToString());
            }
            finally
            {
                BarcodeTxt.Focus();
            }
        }
        #endregion
    }
}
