/*
 * Drives a dialog that edits a merchant's description and picks its location from a list of
 * selectable wrappers. The merchant view model is changed live: typing updates its Description,
 * and ticking a location sets its Location at once through LocationVM_PropertyChanged. The
 * starting description and location are captured in the constructor so Cancel can put them back
 * before raising CancelledEvent. Continue re-applies the first ticked location and raises
 * FinishedEvent, and it is enabled only while the description is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class CustomerOnboardingEditMerchantViewModel : ViewModelBase
    {
        public CustomerOnboardingMerchantViewModel Merchant { get; set; }
        
        private ObservableCollection<CustomerOnboardingEditMerchantLocationViewModel> locations =
            new ObservableCollection<CustomerOnboardingEditMerchantLocationViewModel>();
        /// <summary>
        /// Captured once at construction, before any edit, as the values Cancel restores.
        /// </summary>
        private readonly string originalDescription;
        private readonly Location originalLocation;
        
        public CustomerOnboardingEditMerchantViewModel(CustomerOnboardingMerchantViewModel merchant, List<Location> locations)
        {
            Merchant = merchant;
            originalDescription = merchant.Description;
            originalLocation = merchant.Location;

            ContinueCommand = new DelegateCommand(OnContinue, OnCanContinue);
            CancelCommand = new DelegateCommand(OnCancel);

            foreach (Location location in locations)
            {
                // A wrapper starts ticked when its LocationId matches the merchant's current
                // location; for example, current id 5 among 3, 5 and 7 ticks only the second, and
                // a merchant with no location starts with none ticked. IsSelected is set in the
                // initializer, before the handler is attached, so this initial tick does not write
                // back to the merchant.
                CustomerOnboardingEditMerchantLocationViewModel locationVM = new CustomerOnboardingEditMerchantLocationViewModel(location)
                {
                    IsSelected = (merchant.Location != null && merchant.Location.LocationId == location.LocationId)
                };
                
                // Each location is subscribed so that selecting it updates the merchant at once,
                // not just on Continue; Cancel puts the first description and location back.
                locationVM.PropertyChanged += LocationVM_PropertyChanged;
                
                Locations.Add(locationVM);
            }
        }
        
        void LocationVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CustomerOnboardingEditMerchantLocationViewModel locationVM = sender as CustomerOnboardingEditMerchantLocationViewModel;
            if (locationVM != null)
            {
                if (e.PropertyName == "IsSelected")
                {
                    // Only a change to ticked is acted on; unticking a location leaves
                    // Merchant.Location as it was.
                    if (locationVM.IsSelected)
                    {
                        Merchant.Location = locationVM.Location;
                    }
                }
            }
        }

        public event EventHandler FinishedEvent;
        public event EventHandler CancelledEvent;

        #region Description Property

        public string Description
        {
            get { return (Merchant != null) ? Merchant.Description : null; }
            set
            {
                if (Merchant != null)
                {
                    Merchant.Description = value;
                    RaisePropertyChanged("Description");
                    RaisePropertyChanged("IsValid");
                    ContinueCommand.RaiseCanExecuteChanged();
                }
            }
        }

        #endregion

        #region IsValid Property

        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(Description);
            }
        }

        #endregion

        #region ContinueCommand Property

        public DelegateCommand ContinueCommand { get; set; }

        private void OnContinue(object param)
        {
            CustomerOnboardingEditMerchantLocationViewModel selection =
                Locations.FirstOrDefault(l => l.IsSelected);
            // If nothing is ticked, the merchant keeps whatever location it already has.
            if (selection != null)
            {
                Merchant.Location = selection.Location;
            }
            
            if (FinishedEvent != null)
            {
                FinishedEvent(this, new System.EventArgs());
            }
        }

        private bool OnCanContinue(object param)
        {
            return IsValid;
        }

        #endregion

        #region CancelCommand Property

        public ICommand CancelCommand { get; set; }

        private void OnCancel(object param)
        {
            // These write to the merchant directly rather than through this view model's
            // Description setter, so no Description or IsValid notification is raised here.
            Merchant.Description = originalDescription;
            Merchant.Location = originalLocation;
            if (CancelledEvent != null)
            {
                CancelledEvent(this, new System.EventArgs());
            }
        }

        #endregion

        public ObservableCollection<CustomerOnboardingEditMerchantLocationViewModel> Locations
        {
            get { return locations; }
            set
            {
                locations = value;
                RaisePropertyChanged("Locations");
            }
        }
    }
}
