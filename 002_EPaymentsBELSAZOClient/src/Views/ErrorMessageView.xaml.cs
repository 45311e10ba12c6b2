/*
 * WPF Window whose constructor only loads its XAML-declared content.
 */
using System.Windows;

namespace EPaymentsBELSAZOClient.Views;

public partial class ErrorMessageView : Window
{
    public ErrorMessageView()
    {
        this.InitializeComponent();
    }
}
