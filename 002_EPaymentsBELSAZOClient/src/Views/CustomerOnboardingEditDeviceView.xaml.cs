/*
 * Code-behind for the onboarding device edit view; the constructor loads its markup.
 */
namespace EPaymentsBELSAZOClient.Views
{
    public partial class CustomerOnboardingEditDeviceView
    {
        public CustomerOnboardingEditDeviceView()
        {
            InitializeComponent();
        }
    }
}
