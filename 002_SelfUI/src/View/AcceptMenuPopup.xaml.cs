/*
 * Shows a menu-choice popup bound to the shared MainViewModel. A 15-second DispatcherTimer,
 * started on load, clears the cached choice and closes the popup, which has the same effect as the
 * second button. The first button advances only when the paper price is positive, and the third
 * button passes control to the discount dialog.
 */
using SelfUI.Enums;
using SelfUI.Utilities;
using SelfUI.ViewModel;
using System;
using System.Windows;
using System.Windows.Threading;

namespace SelfUI.View
{
    public partial class AcceptMenuPopup : Window
    {
        private DispatcherTimer Timer { get; set; }

        public AcceptMenuPopup()
        {
            InitializeComponent();
            this.DataContext = MainViewModel.Instance;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(15);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            MainViewModel.Instance.ClearCache();
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                // When the price is zero or below, the popup closes without advancing and without
                // clearing the cache.
                if (MainViewModel.Instance.Paper.Price > 0)
                    MainViewModel.Instance.NextMenuPage();
                Close();
            }
            catch (Exception ex)
            {
                // Errors from sound playback or navigation are logged, and the popup stays open
                // because Close is skipped.
                global::Manager.LogHandlers.LogHandler.Log("An error occurred in AddPrintCount: " + ex.Message, false);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Clears the cached selection before closing, the same as the timeout does.
            MainViewModel.Instance.ClearCache();
            Player.Play(SOUND_TYPE.CLICK);
            Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Player.Play(SOUND_TYPE.CLICK);
            // The main view stays blurred while the discount dialog is open. This popup closes
            // only after that dialog returns, and its timer is stopped so no tick closes it first.
            Timer.Stop();
            MainViewModel.Instance.BlurRadius = 10;
            DiscountPopup discountPopup = new DiscountPopup();
            discountPopup.ShowDialog();
            Close();
            MainViewModel.Instance.BlurRadius = 0;
        }
    }
}
