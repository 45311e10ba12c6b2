/*
 * Code-behind for the onboarding navigation view; the constructor builds its markup-defined
 * controls.
 */
namespace EPaymentsBELSAZOClient.Views
{
    public partial class CustomerOnboardingEditNavigation
    {
        public CustomerOnboardingEditNavigation()
        {
            InitializeComponent();
        }
    }
}
