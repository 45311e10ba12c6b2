/*
 * Code-behind for the device refresh view, with no logic beyond InitializeComponent loading its
 * markup.
 */
namespace EPaymentsBELSAZOClient.Views
{
    public partial class CustomerOnboardingRefreshDevicesView
    {
        public CustomerOnboardingRefreshDevicesView()
        {
            InitializeComponent();
        }
    }
}
