/*
 * Shows the main window bound to the shared MainViewModel and opens SettingsPopup as a modal
 * dialog once the grid has taken three left clicks. While the dialog is open the background is
 * blurred and the remaining-time flag is off; both are restored when it closes.
 */
using SelfUI.Handlers;
using SelfUI.ViewModel;
using System.Windows;
using System.Windows.Input;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Window
    {
        /// <summary>
        /// Left clicks counted since the last time settings opened; it is never reset by elapsed
        /// time, so three clicks spread over any span are enough.
        /// </summary>
        private int ClickCount { get; set; } = 0;

        public MainPage()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        [LogAspect]
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ClickCount++;

            if (ClickCount >= 3)
            {
                MainViewModel.Instance.BlurRadius = 10;
                MainViewModel.Instance.IsRemainTimeEnable = false;
                SettingsPopup settingsPage = new SettingsPopup();
                settingsPage.ShowDialog();
                MainViewModel.Instance.BlurRadius = 0;

                // Once the dialog closes, the remaining-time flag comes back on only if the
                // current page is not MenuPage.
                if (MainViewModel.Instance.CurrentPage is MenuPage)
                    MainViewModel.Instance.IsRemainTimeEnable = false;
                else
                    MainViewModel.Instance.IsRemainTimeEnable = true;

                ClickCount = 0;
            }
        }
    }
}
