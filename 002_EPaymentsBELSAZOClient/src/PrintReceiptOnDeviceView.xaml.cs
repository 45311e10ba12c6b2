using System.Windows;

namespace EPaymentsBELSAZOClient
{
    /// <summary>
    /// Interaction logic for PrintReceiptOnDeviceView.xaml
    /// </summary>
    public partial class PrintReceiptOnDeviceView : Window
    {
        public PrintReceiptOnDeviceView()
        {
            // Named elements such as pbProcessing and tbErrorMsg stay null until this returns.
            InitializeComponent();
        }
    }
}
