using System.Windows.Controls;

namespace EPaymentsBELSAZOClient.Views;

/// <summary>
/// Interaction logic for ConfigurationMerchantView.xaml
/// </summary>
public partial class ConfigurationMerchantView : UserControl
{
    public ConfigurationMerchantView()
    {
        // The header label has no fixed content, so it stays empty until something sets it.
        this.InitializeComponent();
    }
}
