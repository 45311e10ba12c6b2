/*
 * Backs the popup that edits one device, exposing its description and a list of selectable
 * locations. Both are written straight into the DeviceViewModel it was given. Each location item
 * is watched, so selecting it assigns its Location to the device. Continue re-reads the selected
 * item and raises FinishedEvent, while Cancel raises CancelledEvent. The subscriber of these
 * events decides what to persist and closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class ConfigurationEditDeviceViewModel : ViewModelBase 
    {
        public DeviceViewModel DeviceViewModel { get; set; }

        ObservableCollection<ConfigurationEditDeviceLocationViewModel> locationViewModels = new ObservableCollection<ConfigurationEditDeviceLocationViewModel>();
        public ConfigurationEditDeviceViewModel(DeviceViewModel deviceViewModel, List<Location> locations)
        {
            this.DeviceViewModel = deviceViewModel;

            this.ContinueCommand = new DelegateCommand(OnContinue, OnCanContinue);
            this.CancelCommand = new DelegateCommand(OnCancel);

            foreach (var location in locations)
            {
                var locationVM = new ConfigurationEditDeviceLocationViewModel(location);
                // Pre-selects the item whose LocationId equals the device's current location; with
                // no current location, no item is selected.
                locationVM.IsSelected = deviceViewModel.Location != null && deviceViewModel.Location.LocationId == location.LocationId;
                // Subscribed after the initial IsSelected is set, so building the list does not
                // write back to the device.
                locationVM.PropertyChanged += LocationVM_PropertyChanged;
                Locations.Add(locationVM);
            }
        }

        /// <summary>
        /// Only a change to the selected state updates the device; an item becoming unselected
        /// leaves the device's Location as it was.
        /// </summary>
        private void LocationVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var locationVM = sender as ConfigurationEditDeviceLocationViewModel;
            if (locationVM != null)
            {
                if (e.PropertyName == "IsSelected")
                {
                    if (locationVM.IsSelected)
                    {
                        this.DeviceViewModel.Location = locationVM.Location;
                    }
                }
            }
        }


        public event EventHandler FinishedEvent;

        #region continue command

        public DelegateCommand ContinueCommand { get; set; }
        void OnContinue(object param)
        {
            // If no item is selected, the device keeps the Location it already had.
            var selectedVM = Locations.FirstOrDefault(l => l.IsSelected);
            if (selectedVM != null)
            {
                this.DeviceViewModel.Location = selectedVM.Location;
            }
            // Raised only when a handler is attached; with none, Continue just applies the
            // selection.
            if (FinishedEvent != null)
            {
                FinishedEvent(this, new EventArgs());
            }
        }

        bool OnCanContinue(object param)
        {
            return true;
        }

        #endregion

        public event EventHandler CancelledEvent;

        #region cancel command

        public ICommand CancelCommand { get; set; }
        void OnCancel(object param)
        {
            if (CancelledEvent != null)
            {
                CancelledEvent(this, new EventArgs());
            }
        }

        #endregion

        /// <summary>
        /// A null or empty description makes this false.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(Description);
            }
        }

        public string Description
        {
            get
            {
                if (DeviceViewModel != null)
                {
                    return DeviceViewModel.Description;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (DeviceViewModel != null)
                {
                    // The edit goes directly into the shared DeviceViewModel, so the device row
                    // holds the new text before Continue is pressed.
                    DeviceViewModel.Description = value;
                    RaisePropertyChanged("Description");
                    RaisePropertyChanged("IsValid");
                    // Asks bound controls to re-query whether Continue can run.
                    this.ContinueCommand.RaiseCanExecuteChanged();

                }
            }
        }

        public ObservableCollection<ConfigurationEditDeviceLocationViewModel> Locations
        {
            get
            {
                return this.locationViewModels;
            }
            set
            {
                this.locationViewModels = value;
                RaisePropertyChanged("Locations");
            }
        }
    }
}
