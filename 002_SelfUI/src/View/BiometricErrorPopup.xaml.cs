/*
 * Shows a fixed error window that closes on a left-button release anywhere on its grid, or by
 * itself ten seconds after loading, whichever comes first. The timer is created on load and
 * stopped on unload.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace SelfUI.View
{
    public partial class BiometricErrorPopup : Window
    {
        private DispatcherTimer Timer { get; set; }
        public BiometricErrorPopup()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(10);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            Close();
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
