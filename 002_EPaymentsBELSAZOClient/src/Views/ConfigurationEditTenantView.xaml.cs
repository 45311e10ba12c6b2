/*
 * Code-behind for the tenant edit view; the constructor builds the markup-defined controls.
 */
namespace EPaymentsBELSAZOClient.Views
{
    public partial class ConfigurationEditTenantView
    {
        public ConfigurationEditTenantView()
        {
            InitializeComponent();
        }
    }
}
