/*
 * WPF UserControl; its constructor only loads the content that its XAML partial defines.
 */
using System.Windows.Controls;

namespace EPaymentsBELSAZOClient.Views;

public partial class CustomerOnboardingInstructionsView : UserControl
{
    public CustomerOnboardingInstructionsView()
    {
        this.InitializeComponent();
    }
}
