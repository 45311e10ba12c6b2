/*
 * Code-behind for the location edit view; all its content comes from markup via
 * InitializeComponent.
 */
namespace EPaymentsBELSAZOClient.Views
{
    public partial class CustomerOnboardingEditLocationView
    {
        public CustomerOnboardingEditLocationView()
        {
            InitializeComponent();
        }
    }
}
