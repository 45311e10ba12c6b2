using System.Windows.Controls;

namespace EPaymentsBELSAZOClient.Views;

public partial class ConfigurationPrintingOptionsView : UserControl
{
    public ConfigurationPrintingOptionsView()
    {
        // The markup file name omits "View", but its x:Class still ties it to this class.
        this.InitializeComponent();
    }
}
