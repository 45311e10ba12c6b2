using System.Windows;

namespace EPaymentsBELSAZOClient
{
    /// <summary>
    /// Interaction logic for TransactionDetailsView.xaml
    /// </summary>
    public partial class TransactionDetailsView : Window
    {

        public TransactionDetailsView()
        {
            // Loads the XAML; dgTransactionDetails and the progress panel exist only afterwards.
            InitializeComponent();
        }

    }
}
