/*
 * Shows the text passed to the constructor and closes itself five seconds after loading. A
 * DispatcherTimer is started in Loaded and stopped in Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for CampainPopup.xaml
    /// </summary>
    public partial class CampainPopup : Window
    {
        private DispatcherTimer Timer { get; set; }

        public CampainPopup(string text)
        {
            InitializeComponent();
            this.infoText.Text = text;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // DispatcherTimer ticks on the UI thread, so Timer_Tick can call Close directly.
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(5);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stopping keeps the timer from ticking again after the window is unloaded.
            Timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The first tick closes the window, so it only ever fires once.
            this.Close();
        }
    }
}
