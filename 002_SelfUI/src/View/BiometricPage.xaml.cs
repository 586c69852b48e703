/*
 * Hosts a page bound to the shared MainViewModel. Its only logic of its own suppresses touch
 * boundary feedback, which keeps the window from shifting when a pan reaches the end of a scroll.
 */
using System.Windows;
using System.Windows.Controls;

using SelfUI.Enums;
using SelfUI.Handlers;

using SelfUI.ViewModel;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for BiometricPage.xaml
    /// </summary>
    public partial class BiometricPage : Page
    {
        public BiometricPage()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        protected override void OnManipulationBoundaryFeedback(System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
    }
}
