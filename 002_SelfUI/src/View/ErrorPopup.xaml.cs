/*
 * Shows an error message in a window that closes itself after a number of seconds given by the
 * caller, along with a QR image and phone text for contact. The QR message includes the device
 * name from MainViewModel. The close timer is started in Window_Loaded and stopped in
 * Window_Unloaded.
 */
using SelfUI.Handlers;
using SelfUI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for ErrorPopup.xaml
    /// </summary>
    public partial class ErrorPopup : Window
    {
        private DispatcherTimer Timer { get; set; }
        private int Second { get; set; }
        public ErrorPopup(string info, int second)
        {
            InitializeComponent();

            InfoText.Text = info;
            Second = second;
            WhatsAppQR.Source = ImageHandler.GenerateWhatsAppQR("905550000000", "Merhaba, " + MainViewModel.Instance.Device.DeviceName + " kabininden size ulaşıyorum, desteğe ihtiyacım var. Yardımcı olur musunuz?");
            PhoneNumber.Text = "+90 555 000 00 00";
        }

        [LogAspect]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Timer = new DispatcherTimer();
            // Uses the duration in seconds that was passed to the constructor.
            Timer.Interval = TimeSpan.FromSeconds(Second);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        [LogAspect]
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();
        }

        [LogAspect]
        private void Timer_Tick(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
