using System.Windows;
using System.Windows.Controls;

namespace EPaymentsBELSAZOClient
{
    /// <summary>
    /// Interaction logic for ChargeCCView.xaml
    /// </summary>
    public partial class ChargeCCView : Window
    {
        public ChargeCCView()           
        {
            // Creates both TransactionResultUserControl instances declared in the XAML, running
            // their constructors here.
            InitializeComponent();
        }
    }
}
