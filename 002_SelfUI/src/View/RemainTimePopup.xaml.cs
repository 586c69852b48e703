/*
 * A timed prompt over the shared main view model. Clicking anywhere on its grid plays the click
 * sound, sets RemainTime to 60 and closes it. If nobody clicks, a 15-second timer started at load
 * closes it and leaves RemainTime unchanged.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using SelfUI.Enums;
using SelfUI.Utilities;
using SelfUI.ViewModel;
using SelfUI.Handlers;

namespace SelfUI.View
{
    public partial class RemainTimePopup : Window
    {
        private DispatcherTimer Timer { get; set; }

        public RemainTimePopup()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        [LogAspect]
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Player.Play(SOUND_TYPE.CLICK);
            // Only the click path resets the count to 60; a close by the timer does not.
            MainViewModel.Instance.RemainTime = 60;
            Close();
        }

        [LogAspect]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(15);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        [LogAspect]
        private void Timer_Tick(object sender, EventArgs e)
        {
            Close();
        }

        [LogAspect]
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stopping the timer here keeps it from raising Tick after the window has gone.
            Timer.Stop();
        }
    }
}
