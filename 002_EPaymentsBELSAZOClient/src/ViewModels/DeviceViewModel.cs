/*
 * Represents one device row: its ids, description, the locations it can be assigned to and its
 * current Location. Changing Location also raises LocationDescription, so both stay in step.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using EPayments.WebAPI.Contracts;
using log4net;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class DeviceViewModel : ConfigurationViewModelBase
    {
        public int Id { get; set; }

        public string Description { get; set;  }

        public ObservableCollection<Location> Locations { get; set; }

        public string ExternalDeviceId { get; set; }

        public DeviceViewModel(ICommand editCommand, List<Location> locations)
        {
            // Copies the list into a new ObservableCollection, so later changes to the caller's
            // list do not appear here.
            Locations = new ObservableCollection<Location>(locations);
            this.EditCommand = editCommand;
            // Stays -1 until the creator sets the real DeviceId.
            Id = -1;
        }

        Location location;
        public Location Location
        {
            get
            {
                return this.location;
            }
            set
            {
                // Assigning the value already held raises no notifications.
                if (this.location != value)
                {
                    this.location = value;
                    RaisePropertyChanged("Location");
                    RaisePropertyChanged("LocationDescription");
                }
            }
        }

        public string LocationDescription
        {
            get
            {
                if (Location == null)
                {
                    // Shown when the device has no location, for example when its LocationId
                    // matched none of the supplied locations.
                    return "No location assigned.";
                }
                return Location.Description;
            }
        }

        public ICommand EditCommand { get; set; }
    }
}
