/*
 * Keeps the tab control's current and previous selected indices for the onboarding window, and
 * decides whether a tab's routed event should lead to the authorization step.
 */
using EPaymentsBELSAZOClient.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace EPaymentsBELSAZOClient.Views
{
    /// <summary>
    /// Interaction logic for CustomerOnboardingView.xaml
    /// </summary>
    public partial class CustomerOnboardingView : Window
    {
        /// <summary>
        /// previousIndex holds the selection from before the latest change.
        /// </summary>
        private int currentIndex, previousIndex;

        public CustomerOnboardingView()
        {
            InitializeComponent();

            tab.SelectionChanged += this.OnSelectionChanged;
            // Both start at the initial selection, so previousIndex is valid before any change.
            this.currentIndex = this.tab.SelectedIndex;
            this.previousIndex = this.currentIndex;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shift before reading the new index, so moving from tab 0 to tab 2 leaves previous 0
            // and current 2.
            this.previousIndex = this.currentIndex;
            this.currentIndex = this.tab.SelectedIndex;
        }

        private void OnAuthRequired(object sender, RoutedEventArgs e)
        {
            // When the window's view model turns authorization checking off, the event is ignored.
            if ((this.DataContext as CustomerOnboardingViewModel).ShouldCheckAuthorization == false)
                return;

            TabItem tabItem = sender as TabItem;
            var tabViewModel = tabItem.DataContext as CustomerOnboardingViewModelBase;
            // Only a tab whose view model explicitly reports RequiresSecurity as false skips
            // authorization; a tab with any other DataContext falls through.
            if (tabViewModel != null && tabViewModel.RequiresSecurity == false)
                return;

            if (tabItem != null)
                SupportAuth();
        }

        private bool SupportAuth()
        {
            return true;
        }
    }
}
