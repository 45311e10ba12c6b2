/*
 * Code-behind for a UserControl whose only work is loading its layout from XAML.
 */
using System.Windows;
using System.Windows.Controls;
using EPaymentsBELSAZOClient.ViewModels;

namespace EPaymentsBELSAZOClient.Views
{
    public partial class SupportAuthView : UserControl
    {
        public SupportAuthView()
        {
            InitializeComponent();
        }
    }
}
