/*
 * Code-behind for a WPF window whose constructor builds the layout declared in its XAML.
 */
namespace EPaymentsBELSAZOClient.Views {
    
    
    /// <summary>
    /// UndoCharge
    /// </summary>
    public partial class UndoCharge : System.Windows.Window {
        
        public UndoCharge() {
            // Must run first, because the window's named controls are unset until it returns.
            InitializeComponent();
        }
    }
}
