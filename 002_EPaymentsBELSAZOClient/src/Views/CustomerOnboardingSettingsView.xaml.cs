/*
 * Code-behind for a WPF UserControl holding onboarding settings; its constructor loads the
 * markup-defined layout, with no other logic.
 */
using System.Windows.Controls;

namespace EPaymentsBELSAZOClient.Views
{
    public partial class CustomerOnboardingSettingsView : UserControl
    {
        public CustomerOnboardingSettingsView()
        {
            InitializeComponent();
        }
    }
}
