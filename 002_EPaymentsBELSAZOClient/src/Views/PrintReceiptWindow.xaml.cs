/*
 * Code-behind for a window whose only work is loading the layout from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using EPaymentsBELSAZOClient.ViewModels;

namespace EPaymentsBELSAZOClient.Views
{
    public partial class PrintReceiptWindow : Window
    {
        public PrintReceiptWindow()
        {
            InitializeComponent();
        }

    }
 }
