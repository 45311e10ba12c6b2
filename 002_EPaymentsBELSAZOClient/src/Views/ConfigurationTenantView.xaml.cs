/*
 * Code-behind for a UserControl with no logic of its own beyond loading the layout declared in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using EPaymentsBELSAZOClient.ViewModels;
using log4net;
using System.Windows.Media.Animation;

namespace EPaymentsBELSAZOClient.Views
{
    public partial class ConfigurationTenantView : UserControl
    {
        public ConfigurationTenantView()
        {
            InitializeComponent();
        }
    }
}
