/*
 * Code-behind for the configuration navigation view, with no logic beyond loading its markup.
 */
namespace EPaymentsBELSAZOClient.Views
{
    public partial class ConfigurationEditNavigation
    {
        public ConfigurationEditNavigation()
        {
            InitializeComponent();
        }
    }
}
