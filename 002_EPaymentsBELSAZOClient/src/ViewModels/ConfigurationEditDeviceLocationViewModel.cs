/*
 * Wraps one Location as a selectable item in the device editor's location list, raising IsSelected
 * notifications only when the value really changes.
 */
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class ConfigurationEditDeviceLocationViewModel : ConfigurationViewModelBase
    {
        public Location Location { get; set; }


        private bool isSelected; 

        /// <summary>
        /// Starts the item unselected.
        /// </summary>
        public ConfigurationEditDeviceLocationViewModel(Location location)
            : this(location, false)
        {
        }

        public ConfigurationEditDeviceLocationViewModel(Location location, bool isSelected)
        {
            this.Location = location;
            this.IsSelected = isSelected;
        }

        public string Description
        {
            get
            {
                // Reads straight from the wrapped Location, so Location must be set before this is
                // read.
                return Location.Description;
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // The equality guard keeps repeated assignments of the same value from notifying
                // listeners such as the device editor.
                if (isSelected != value)
                {
                    isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }
    }
}
