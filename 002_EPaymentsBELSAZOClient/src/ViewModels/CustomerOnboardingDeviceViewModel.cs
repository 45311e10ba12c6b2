/*
 * Holds one device's editable fields for the onboarding screens, along with the locations it can
 * be assigned to, a selected Location and a display text for that location. Only Location raises
 * change notifications; the other properties are plain auto-properties.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class CustomerOnboardingDeviceViewModel : CustomerOnboardingViewModelBase
    {
        public int DeviceId { get; set; }
        public string Description { get; set; }
        public ObservableCollection<Location> Locations { get; set; }
        public string ExternalDeviceId { get; set; }
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public bool CanEdit { get; set; }

        private Location location;

        public CustomerOnboardingDeviceViewModel(ICommand editCommand, List<Location> locations)
        {
            // The passed list is copied into a new observable collection, so later changes to that
            // list do not show up here.
            this.Locations = new ObservableCollection<Location>(locations);
            
            EditCommand = editCommand;
            DeviceId = -1;
        }

        public Location Location
        {
            get { return location; }
            set
            {
                if (location != value)
                {
                    location = value;
                    RaisePropertyChanged("Location");
                    // LocationDescription is computed from Location, so it is announced with it; a
                    // null location shows the fixed fallback text.
                    RaisePropertyChanged("LocationDescription");
                }
            }
        }

        public string LocationDescription => this.Location == null ? "No location assigned." : this.Location.Description;
        public ICommand EditCommand { get; set; }
    }
}
