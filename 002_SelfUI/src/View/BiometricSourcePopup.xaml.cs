/*
 * Lets the user pick a source country from buttons bound to the shared MainViewModel. The chosen
 * CountryModel is stored in Source, RemainTime is reset to 60, and the window closes. If nothing
 * is picked, a 15-second timer started on load closes the window with Source unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SelfUI.Enums;
using SelfUI.Models;
using SelfUI.Utilities;
using SelfUI.ViewModel;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for BiometricSourcePopup.xaml
    /// </summary>
    public partial class BiometricSourcePopup : Window
    {
        private DispatcherTimer Timer { get; set; }
        public BiometricSourcePopup()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only a button whose Tag holds a CountryModel acts. Any other click is ignored, with
            // no sound, and the window stays open.
            if (sender is Button button && button.Tag is CountryModel model)
            {
                Player.Play(SOUND_TYPE.CLICK);

                MainViewModel.Instance.Source = model;
                MainViewModel.Instance.RemainTime = 60;
                Close();
            }
        }

        protected override void OnManipulationBoundaryFeedback(System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(15);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            Close();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();
        }
    }
}
