/*
 * Code-behind for the device edit view; its constructor only loads the markup-defined layout.
 */
namespace EPaymentsBELSAZOClient.Views
{
    public partial class ConfigurationEditDeviceView
    {
        public ConfigurationEditDeviceView()
        {
            InitializeComponent();
        }
    }
}
