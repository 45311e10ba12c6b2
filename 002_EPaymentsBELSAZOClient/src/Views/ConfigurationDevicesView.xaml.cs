/*
 * WPF UserControl whose constructor only loads its paired XAML markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace EPaymentsBELSAZOClient.Views;

public partial class ConfigurationDevicesView : UserControl
{
    public ConfigurationDevicesView()
    {
        this.InitializeComponent();
    }
}
