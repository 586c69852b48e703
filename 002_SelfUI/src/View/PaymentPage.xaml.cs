/*
 * Shows the payment page and binds it to the shared MainViewModel singleton, with no other
 * code-behind logic.
 */
using System.Windows;
using System.Windows.Controls;
using QRCoder;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Properties;
using SelfUI.ViewModel;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for PaymentPage.xaml
    /// </summary>
    public partial class PaymentPage : Page
    {
        public PaymentPage()
        {
            InitializeComponent();
            DataContext = ViewModel.MainViewModel.Instance;
        }
    }
}
