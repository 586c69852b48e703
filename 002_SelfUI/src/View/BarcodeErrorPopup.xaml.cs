/*
 * Shows the given error text in a window that closes by itself five seconds after it loads. The
 * timer is created in the Loaded handler and stopped in the Unloaded handler.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace SelfUI.View
{
    public partial class BarcodeErrorPopup : Window
    {
        private DispatcherTimer Timer { get; set; }
        public BarcodeErrorPopup(string content)
        {
            InitializeComponent();

            BarcodeErrorField.Text = content;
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
            Timer.Stop();
        }

        /// <summary>
        /// The single tick is the only automatic close path, so five seconds is how long the
        /// message stays on screen.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            Close();
        }
    }
}
