using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EPayments.WebAPI.Contracts;
using System.Collections.ObjectModel;

namespace EPaymentsBELSAZOClient.ViewModels
{
    /// <summary>
    /// Edits a device's description, external id and location in place on the device view model;
    /// cancelling puts back the description and location it had.
    /// </summary>
    public class CustomerOnboardingEditDeviceViewModel : ViewModelBase
    {
        public CustomerOnboardingDeviceViewModel Device { get; set; }

        ObservableCollection<CustomerOnboardingEditDeviceLocationViewModel> locations = new ObservableCollection<CustomerOnboardingEditDeviceLocationViewModel>();
        private readonly string originalDescription;
        private readonly Location originalLocation;
        
        public CustomerOnboardingEditDeviceViewModel(CustomerOnboardingDeviceViewModel deviceViewModel, List<Location> locations)
        {
            this.Device = deviceViewModel;
            this.originalDescription = deviceViewModel.Description;
            this.originalLocation = deviceViewModel.Location;
            ContinueCommand = new DelegateCommand(OnContinue, OnCanContinue);
            CancelCommand = new DelegateCommand(OnCancel);

            foreach (Location location in locations)
            {
                CustomerOnboardingEditDeviceLocationViewModel locationVM = new CustomerOnboardingEditDeviceLocationViewModel(location);
                // Matches on LocationId, so the device's current location is preselected even when
                // it is a different instance; a device with no location starts with none selected.
                locationVM.IsSelected = deviceViewModel.Location?.LocationId == location.LocationId;
                // Subscribed after IsSelected is set, so the initial selection does not write back
                // to the device.
                locationVM.PropertyChanged += LocationVM_PropertyChanged;
                this.Locations.Add(locationVM);
            }
        }

        void LocationVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CustomerOnboardingEditDeviceLocationViewModel locationVM = sender as CustomerOnboardingEditDeviceLocationViewModel;
            if (locationVM != null)
            {
                if (e.PropertyName == "IsSelected" && locationVM.IsSelected)
                {
                    // Selecting a location updates the device at once; deselecting one leaves the
                    // device unchanged.
                    this.Device.Location = locationVM.Location;
                }
            }
        }

        public event EventHandler FinishedEvent;

        public event EventHandler CancelledEvent;

        #region ContinueCommand

        /// <summary>
        /// An ICommand object used for the OK button
        /// </summary>
        public DelegateCommand ContinueCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Called when the OK button is pressed.
        /// </summary>
        /// <param name="param">null.</param>
        private void OnContinue(object param)
        {
            // Applies the first selected location again in case several are selected; with none
            // selected the device keeps its current location.
            var selection = this.Locations.FirstOrDefault(l => l.IsSelected);
            if (selection != null)
            {
                this.Device.Location = selection.Location;
            }

            if (this.FinishedEvent != null)
            {
                this.FinishedEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Called to check if the OK button should be enabled.
        /// </summary>
        /// <param name="param">null.</param>
        /// <returns>true if Ok can be selected; otherwise false.</returns>
        private bool OnCanContinue(object param)
        {
            // Only the description is checked; the external id and location are not required.
            return IsValid;
        }

        #endregion

        #region CancelCommand
        /// <summary>
        /// An ICommand object used for the cancel button
        /// </summary>
        public System.Windows.Input.ICommand CancelCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Called when the cancel button is pressed.
        /// </summary>
        /// <param name="param">null.</param>
        private void OnCancel(object param)
        {
            this.Device.Description = this.originalDescription;
            this.Device.Location = this.originalLocation;
            if (this.CancelledEvent != null)
            {
                this.CancelledEvent(this, new EventArgs());
            }
        }
        #endregion

        /// <summary>
        /// Used to indicate if all the info is valid for this VM
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Empty or null descriptions, including when there is no device, disable Continue.
                return !String.IsNullOrEmpty(this.Description);
            }
        }

        /// <summary>
        /// The description of the device
        /// </summary>
        public string Description
        {
            get
            {
                if (this.Device != null)
                {
                    return this.Device.Description;
                }
                return null;
            }
            set 
            {
                if (this.Device != null)
                {
                    this.Device.Description = value;
                    RaisePropertyChanged("Description");
                    RaisePropertyChanged("IsValid");
                    // Continue's enabled state depends on Description, so the command must
                    // re-evaluate after each change.
                    this.ContinueCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The external id of the device
        /// </summary>
        public string ExternalDeviceId
        {
            get
            {
                if (this.Device != null)
                {
                    return this.Device.ExternalDeviceId;
                }
                return null;
            }
            set 
            {
                if (this.Device != null)
                {
                    this.Device.ExternalDeviceId = value;
                    RaisePropertyChanged("ExternalDeviceId");
                    // No IsExternalDeviceIdValid property is defined here, so this notification
                    // has no source in this class.
                    RaisePropertyChanged("IsExternalDeviceIdValid");
                    this.ContinueCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// A list of locations the device can be assigned to
        /// </summary>
        public ObservableCollection<CustomerOnboardingEditDeviceLocationViewModel> Locations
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
