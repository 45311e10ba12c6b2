/*
 * Code-behind for a UserControl; its constructor only builds the element tree described in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using EPaymentsBELSAZOClient.ViewModels;
using log4net;

namespace EPaymentsBELSAZOClient.Views
{
    public partial class SingleTransactionView : UserControl
    {
        public SingleTransactionView()
        {
            InitializeComponent();
        }

    }
}
