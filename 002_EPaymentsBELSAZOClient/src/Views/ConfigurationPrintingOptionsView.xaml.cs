/*
 * Code-behind whose constructor calls InitializeComponent so the control's XAML layout is built on
 * creation.
 */
using System.Windows.Controls;

namespace EPaymentsBELSAZOClient.Views;

public partial class ConfigurationPrintingOptionsView : UserControl
{
    public ConfigurationPrintingOptionsView()
    {
        this.InitializeComponent();
    }
}
