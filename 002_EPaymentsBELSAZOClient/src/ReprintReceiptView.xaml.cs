using System.Windows;

namespace EPaymentsBELSAZOClient
{
    /// <summary>
    /// Interaction logic for ReprintReceiptView.xaml
    /// </summary>
    public partial class ReprintReceiptView : Window
    {
        public ReprintReceiptView()
        {
            // Builds the XAML tree; cbDevice and other named fields are null before this.
            InitializeComponent();
        }
    }
}
