/*
 * Shows a popup bound to the shared view model that closes when its button is clicked or, failing
 * that, on its own after 30 seconds. The timer is created on load and stopped on unload.
 */
using SelfUI.ViewModel;
using System;
using System.Windows;
using System.Windows.Threading;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for PrinterPopup.xaml
    /// </summary>
    public partial class PrinterPopup : Window
    {
        private DispatcherTimer Timer { get; set; }

        public PrinterPopup()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        [Handlers.LogAspect]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        [Handlers.LogAspect]
        private void Timer_Tick(object sender, EventArgs e)
        {
            Close();
        }

        [Handlers.LogAspect]
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stopping the timer here keeps the tick from calling Close again after the window has
            // already closed through its button.
            Timer.Stop();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
