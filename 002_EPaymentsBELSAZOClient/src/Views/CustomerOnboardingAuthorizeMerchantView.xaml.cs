/*
 * Code-behind for the merchant authorization view, which only initializes its markup-defined
 * layout.
 */
namespace EPaymentsBELSAZOClient.Views
{
    public partial class CustomerOnboardingAuthorizeMerchantView
    {
        public CustomerOnboardingAuthorizeMerchantView()
        {
            InitializeComponent();
        }
    }
}
