using System.Windows;

namespace EPaymentsBELSAZOClient
{
    /// <summary>
    /// Interaction logic for CaptureACHView.xaml
    /// </summary>
    public partial class CaptureACHView : Window
    {
        /// <summary>
        /// Only builds the window from its markup; patient, merchant and result fields start empty,
        /// and no code here fills them.
        /// </summary>
        public CaptureACHView()
        {
            InitializeComponent();
        }
    }
}
