using EPayments.Contracts.Payments;
using System.Windows.Controls;

namespace EPaymentsBELSAZOClient.Views
{
    /// <summary>
    /// Interaction logic for ConfigurationDeviceView.xaml
    /// </summary>
    public partial class ConfigurationDeviceView : UserControl
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ConfigurationDeviceView()
        {
            // Builds one row: device name, location, external id, then an edit button.
            InitializeComponent();
        }
    }
}
