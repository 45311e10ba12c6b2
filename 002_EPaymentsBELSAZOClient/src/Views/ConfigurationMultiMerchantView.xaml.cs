/*
 * WPF UserControl with no logic of its own beyond loading its XAML-defined content.
 */
using System.Windows.Controls;

namespace EPaymentsBELSAZOClient.Views;

public partial class ConfigurationMultiMerchantView : UserControl
{
    public ConfigurationMultiMerchantView()
    {
        this.InitializeComponent();
    }
}
