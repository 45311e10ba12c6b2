using System.Windows;

namespace EPaymentsBELSAZOClient
{
    /// <summary>
    /// Interaction logic for CaptureCCView.xaml
    /// </summary>
    public partial class CaptureCCView : Window
    {
        /// <summary>
        /// Only builds the window from its markup; patient, device, merchant and result fields
        /// start empty.
        /// </summary>
        public CaptureCCView()
        {
            InitializeComponent();
        }
    }
}
