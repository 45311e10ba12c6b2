/*
 * Code-behind for a window that puts keyboard focus in the first-name text box once its layout has
 * loaded.
 */
using System.Windows;
using System.Windows.Input;

namespace EPaymentsBELSAZOClient.Views
{
    public partial class ACHInformationView : Window
    {
        public ACHInformationView()
        {
            InitializeComponent();
            Loaded += ACHInformationView_Loaded;
        }

        private void ACHInformationView_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(tbFirstName);
        }
    }
}
