/*
 * Holds one merchant's fields for the onboarding screens, its assignable locations, and the
 * commands to edit it, authorize it and refresh its devices. ExternalMerchantId and Location raise
 * change notifications; the rest are plain auto-properties.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class CustomerOnboardingMerchantViewModel : CustomerOnboardingViewModelBase
    {
        public int MerchantId { get; set; }
        public string Description { get; set; }
        public string LocationName { get; set; }
        public int RegionId { get; set; }
        public ObservableCollection<Location> Locations { get; set; }

        private string externalMerchantId;
        private Location location;
        
        public CustomerOnboardingMerchantViewModel(ICommand editCommand, ICommand authorizeCommand,
            ICommand refreshDevicesCommand, List<Location> locations)
        {
            // The passed list is copied into a new observable collection, so later changes to that
            // list are not reflected.
            this.Locations = new ObservableCollection<Location>(locations);
            
            EditCommand = editCommand;
            AuthorizeCommand = authorizeCommand;
            RefreshDevicesCommand = refreshDevicesCommand;
            // Starting at -1 keeps IsSaved false until a real id is assigned.
            MerchantId = -1;
        }

        public string ExternalMerchantId
        {
            get { return externalMerchantId; }
            set
            {
                // Notifies on every set, even when the value is unchanged, unlike Location below.
                externalMerchantId = value;
                RaisePropertyChanged("ExternalMerchantId");
            }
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
                    // Announced too because LocationDescription is computed from Location.
                    RaisePropertyChanged("LocationDescription");
                }
            }
        }

        public string LocationDescription => this.Location == null ? "No location assigned." : this.Location.Description;
        /// <summary>
        /// Both 0 and -1 count as unsaved; any other id, for example 42, makes IsSaved true.
        /// </summary>
        public bool IsSaved => this.MerchantId != 0 && this.MerchantId != -1;

        public ICommand EditCommand { get; set; }
        public ICommand AuthorizeCommand { get; set; }
        public ICommand RefreshDevicesCommand { get; set; }
    }
}
