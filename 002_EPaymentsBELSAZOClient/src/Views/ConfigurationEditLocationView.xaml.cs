/*
 * Code-behind for a WPF UserControl; construction just builds the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace EPaymentsBELSAZOClient.Views;

public partial class ConfigurationEditLocationView : UserControl
{
    public ConfigurationEditLocationView()
    {
        this.InitializeComponent();
    }
}
