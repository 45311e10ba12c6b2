/*
 * Holds the location section of the configuration screen together with the row type it displays.
 * ConfigurationLocationViewModel turns each Location into a LocationViewModel carrying its Id,
 * description, ShowDevices flag and a shared EditLocationCommand. That command opens a
 * ConfigurationEditLocationViewModel through the injected show-popup command. When the popup
 * finishes, the row is refreshed and both the row and the section are marked dirty before the
 * popup is hidden.
 */
using EPayments.WebAPI.Contracts;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace EPaymentsBELSAZOClient.ViewModels
{
    /// <summary>
    /// One location row. Id starts at -1 until the creator assigns the real LocationId, and the
    /// edit popup treats -1 as a new location.
    /// </summary>
    public class LocationViewModel : ConfigurationViewModelBase
    {
        public int Id { get; set; }
        public string Description { get; set;  }

        /// <summary>
        /// Copied from the Location when the row is built.
        /// </summary>
        public bool? ShowDevices { get; set; }
        public ICommand EditCommand { get; set; }
        public Location Location { get; set; }

        public LocationViewModel(ICommand editLocationCommand, Location location)
        {
            EditCommand = editLocationCommand;
            Id = -1;

            Location = location;
        }
    }


    public class ConfigurationLocationViewModel : ConfigurationViewModelBase
    {
        ObservableCollection<LocationViewModel> locationViewModels;
        private ICommand ShowPopupCommand { get; set; }
        private ICommand HidePopupCommand { get; set; }
        List<Location> locations;

        public ConfigurationLocationViewModel(ConfigurationViewModel owner, ICommand showPopup, ICommand hidePopup, List<Location> locations)
            : base(owner)

        {
            ShowPopupCommand = showPopup;
            HidePopupCommand = hidePopup;

            EditLocationCommand = new DelegateCommand(OnEditLocation);



            // Object initializers run after the constructor, so these values replace the -1 Id set
            // there.
            List<LocationViewModel> locationVMs = locations.Select(location => new LocationViewModel(this.EditLocationCommand, location) { Description = location.Description, Id = location.LocationId, ShowDevices = location.ShowDevices }).ToList();
            LocationViewModels = new ObservableCollection<LocationViewModel>();
            foreach(var locationVM in locationVMs)
            {
                this.LocationViewModels.Add(locationVM);
            }

            
            this.Locations = locations;
        }

        public ObservableCollection<LocationViewModel> LocationViewModels 
        { 
            get 
            {
                return locationViewModels;
            } 
            set
            {
                locationViewModels = value;
                this.RaisePropertyChanged("LocationViewModels");
            }
        }

        public List<Location> Locations
        {
            get
            {
                return locations;
            }
            set
            {
                this.locations = value;
                this.RaisePropertyChanged("Locations");
            }
        }

        public bool HasLocations
        {
            get
            {
                // Reads Count directly on the collection created in the constructor; no locations
                // gives false.
                return this.LocationViewModels.Count > 0;
            }
        }

        public string Name { get { return "Location"; } }

        /// <summary>
        /// Returns true, like the merchant section.
        /// </summary>
        public override bool RequiresSecurity
        {
            get
            {
                return true;
            }
        }
        public ICommand EditLocationCommand { get; set; }

        void OnEditLocation(object param)
        {
            var locationViewModel = param as LocationViewModel;

            var editLocation = new ConfigurationEditLocationViewModel(locationViewModel);


            editLocation.CancelledEvent += (sender, e) =>
            {
                HidePopupCommand.Execute(null);
            };

            editLocation.FinishedEvent += (sender, e) =>
            {
                // The popup already wrote the description into the row's Location, which is the
                // same object held in Locations, so only notifications and dirty flags remain to
                // be set here.
                locationViewModel.RaisePropertyChanged("");

                locationViewModel.SetDirty();

                this.SetDirty();
                HidePopupCommand.Execute(null);
            };
            ShowPopupCommand.Execute(editLocation);

        }
    }
}
