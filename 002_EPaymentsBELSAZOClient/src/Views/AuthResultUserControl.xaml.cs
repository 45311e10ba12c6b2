using System.Windows.Controls;

namespace EPaymentsBELSAZOClient.Views
{
    /// <summary>
    /// Interaction logic for AuthResultUserControl.xaml
    /// </summary>
    public partial class AuthResultUserControl : UserControl
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public AuthResultUserControl()
        {
            // txtSuccessCheckmark and txtFailedX share one cell, so both visible would overlap.
            InitializeComponent();
        }
    }
}
