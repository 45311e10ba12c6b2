/*
 * Code-behind for the onboarding merchant edit view, which only loads its markup-defined layout.
 */
namespace EPaymentsBELSAZOClient.Views
{
    public partial class CustomerOnboardingEditMerchantView
    {
        public CustomerOnboardingEditMerchantView()
        {
            InitializeComponent();
        }
    }
}
