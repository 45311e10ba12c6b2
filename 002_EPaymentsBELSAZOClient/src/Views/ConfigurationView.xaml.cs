/*
 * Tracks the tab control's current and previous selection and asks for support authorization
 * through a view-model popup when a tab that requires security is entered. A successful result is
 * kept, so later tabs skip the prompt. A failed one sends the selection back to the previous tab,
 * or closes the window when there is no other tab to return to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EPaymentsBELSAZOClient.ViewModels;

namespace EPaymentsBELSAZOClient.Views
{
    public partial class ConfigurationView
    {
        private int currentIndex;
        private int previousIndex;
        private bool authorized;

        public ConfigurationView()
        {
            InitializeComponent();
            tab.SelectionChanged += OnSelectionChanged;
            previousIndex = currentIndex = tab.SelectedIndex;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shifting the old index into previousIndex keeps the tab the user came from. For
            // example, moving from tab 0 to tab 2 leaves previous 0 and current 2.
            previousIndex = currentIndex;
            currentIndex = tab.SelectedIndex;
        }

        private void OnAuthRequired(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ConfigurationViewModel;
            if (!vm.ShouldCheckAuthorization)
                return;

            var item = sender as TabItem;
            if (item.DataContext is ConfigurationViewModelBase configItem && !configItem.RequiresSecurity)
                return;

            if (item == null) return;
            SupportAuth();
        }

        private bool SupportAuth()
        {
            if (!authorized)
            {
                var vm = DataContext as ConfigurationViewModel;
                var authVM = new SupportAuthViewModel();
                authVM.AccountNumber = PaymentsClient.UserName;
                authVM.AuthFinishedEvent += (sender, e) =>
                {
                    vm.HidePopupCommand.Execute(authVM);
                    authorized = authVM.IsAuthorized;
                    if (!authorized)
                    {
                        // Equal indexes mean there is nothing to fall back to, as when the
                        // selection has not changed since the constructor, so the window closes
                        // instead.
                        if (previousIndex == currentIndex)
                        {
                            Close();
                            return;
                        }
                        // BeginInvoke queues this selection change to run after the current
                        // handling finishes.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            tab.SelectedIndex = previousIndex;
                        }));
                    }    
                };
                vm.ShowPopupCommand.Execute(authVM);
            }
            return authorized;
        }
    }
}
