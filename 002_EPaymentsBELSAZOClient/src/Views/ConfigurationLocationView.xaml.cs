using System.Windows.Controls;

namespace EPaymentsBELSAZOClient.Views;

/// <summary>
/// Interaction logic for ConfigurationLocationView.xaml
/// </summary>
public partial class ConfigurationLocationView : UserControl
{
    public ConfigurationLocationView()
    {
        // Builds the GridView columns from XAML; any field access must come after this.
        this.InitializeComponent();
    }
}
