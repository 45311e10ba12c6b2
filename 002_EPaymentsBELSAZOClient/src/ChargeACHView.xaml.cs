/*
 * Code-behind for a WPF window; its constructor only loads the XAML-defined layout.
 */
using System.Windows;

namespace EPaymentsBELSAZOClient
{
    public partial class ChargeACHView : Window
    {
        public ChargeACHView()
        {
            InitializeComponent();
        }
    }
}
