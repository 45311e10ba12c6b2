/*
 * Code-behind for a window that does nothing beyond loading its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using log4net;

namespace EPaymentsBELSAZOClient.Views
{
    public partial class SingleTransactionWindow : Window
    {
        public SingleTransactionWindow()
        {
            InitializeComponent();
        }
    }
}
