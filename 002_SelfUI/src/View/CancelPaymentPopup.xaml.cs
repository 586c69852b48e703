/*
 * Shows a modal prompt asking whether to cancel the payment. The first border handler answers yes
 * right away. A 15-second DispatcherTimer does the same if nobody answers: it shows the canceling
 * text, hides both buttons, and closes with DialogResult true after five more seconds. The second
 * border handler answers no by setting DialogResult false. The timer is created in Window_Loaded,
 * so the handlers that stop it rely on Loaded having run first.
 */
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Utilities;
using SelfUI.ViewModel;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for CancelPaymentPopup.xaml
    /// </summary>
    public partial class CancelPaymentPopup : Window
    {
        private DispatcherTimer Timer { get; set; }
        private PAYMENT_TYPES Payment { get; set; }
        public CancelPaymentPopup(PAYMENT_TYPES payment)
        {
            InitializeComponent();

            DataContext = MainViewModel.Instance;

            Payment = payment;
        }

        [LogAspect]
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Player.Play(SOUND_TYPE.CLICK);
            // Stopping the timer keeps Timer_Tick from starting a second delayed close while this
            // one is pending.
            Timer.Stop();
            infoText.Text = LanguageViewModel.Instance.Translate("CancelingProcess");
            yesButton.Visibility = Visibility.Hidden;
            noButton.Visibility = Visibility.Hidden;
            Task.Run(() =>
            {
                // The wait runs on a pool thread so the canceling text stays on screen.
                // DialogResult and Close must run on the window's thread, so they are marshalled
                // back through the dispatcher.
                Task.Delay(5000).Wait();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DialogResult = true;
                    Close();
                }));
            });
        }

        [LogAspect]
        private void Border_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            Player.Play(SOUND_TYPE.CLICK);
            // On a window opened with ShowDialog, setting DialogResult also closes it, so no Close
            // call is needed here.
            DialogResult = false;
        }

        [LogAspect]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            infoText.Text = LanguageViewModel.Instance.Translate("CancelWarning");
            yesButton.Visibility = Visibility.Visible;
            noButton.Visibility = Visibility.Visible;

            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(15);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        [LogAspect]
        private void Timer_Tick(object sender, EventArgs e)
        {
            // The timer keeps running here, but the close scheduled five seconds later comes
            // before its next 15-second tick.
            infoText.Text = LanguageViewModel.Instance.Translate("CancelingProcess");
            yesButton.Visibility = Visibility.Hidden;
            noButton.Visibility = Visibility.Hidden;
            Task.Run(() =>
            {
                Task.Delay(5000).Wait();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DialogResult = true;
                    Close();
                }));
            });
        }

        [LogAspect]
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the timer so no tick reaches a closed window.
            Timer.Stop();
        }
    }
}
