/*
 * Code-behind for the merchant edit view; construction just runs InitializeComponent to build its
 * markup.
 */
namespace EPaymentsBELSAZOClient.Views
{
    public partial class ConfigurationEditMerchantView
    {
        public ConfigurationEditMerchantView()
        {
            InitializeComponent();
        }
    }
}
