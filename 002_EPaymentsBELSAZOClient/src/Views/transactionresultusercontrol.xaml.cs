using System.Windows;
using System.Windows.Controls;
using EPaymentsBELSAZOClient.ViewModels;
using EPaymentsBELSAZOClient.Services;

namespace EPaymentsBELSAZOClient.Views
{
    public partial class TransactionResultUserControl : UserControl
    {
        public TransactionResultUserControl()
        {
            // Loads the XAML markup; named elements cannot be touched before this call.
            InitializeComponent();
        }

    }
}
