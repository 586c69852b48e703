/*
 * Shows a payment-aborted notice that closes itself: Window_Loaded starts a 5-second
 * DispatcherTimer whose first tick closes the window, and Window_Unloaded stops that timer.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace SelfUI.View
{
    public partial class AbortPaymentPopup : Window
    {
        private DispatcherTimer Timer { get; set; }

        public AbortPaymentPopup()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(5);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stopping the timer on unload keeps it from ticking again on a closed window.
            Timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            Close();
        }
    }
}
