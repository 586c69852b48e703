/*
 * Starts cash payment when the page loads: it hides the back button, plays the cash sound and
 * connects the validator. If the connection fails, it shows a blurred ErrorPopup and then replaces
 * itself with MenuPage. A five-second one-shot timer reveals the back button. On unload the page
 * stops the timer and disconnects the validator, and exceptions from either call are only logged.
 */
using Manager.ValidatorHandlers;
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SelfUI.Handlers;
using SelfUI.ViewModel;
using SelfUI.Utilities;
using SelfUI.Enums;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for CashPage.xaml
    /// </summary>
    public partial class CashPage : Page
    {
        private DispatcherTimer Timer { get; set; }
        public CashPage()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            backButton.Visibility = Visibility.Hidden;
            Timer = new DispatcherTimer();
            // Timer_Tick stops the timer, so the back button appears once, after five seconds.
            Timer.Interval = TimeSpan.FromSeconds(5);
            Timer.Tick += Timer_Tick;
            Timer.Start();
            try
            {
                Player.Play(SOUND_TYPE.CASH);
                ValidatorResult result = ValidatorHandler.Connect();
                // A failed connection also clears the blur and turns remaining-time back on before
                // going to MenuPage.
                if (!result.Success)
                {
                    LogHandler.Log($"{result.Message}", true);
                    MainViewModel.Instance.BlurRadius = 10;
                    MainViewModel.Instance.IsRemainTimeEnable = false;
                    ErrorPopup errorPopup = new ErrorPopup(result.Message, 5);
                    errorPopup.ShowDialog();
                    MainViewModel.Instance.BlurRadius = 0;
                    MainViewModel.Instance.IsRemainTimeEnable = true;
                    MainViewModel.Instance.CurrentPage = new MenuPage();
                } 
            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown, and the back-button timer keeps running.
                LogHandler.Log("An error occurred in StartValidator: " + ex.Message, false);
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
                // Disconnect is attempted even when Connect failed on load.
                ValidatorHandler.Disconnect();
            }
            catch (Exception ex)
            {
                LogHandler.Log("An error occurred in StopValidator: " + ex.Message, false);
            }
        }
    }
}
