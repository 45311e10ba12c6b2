/*
 * Edits onboarding settings for locations, merchants and devices, each kept twice: a raw list of
 * service records and an observable collection of row view models built from it in the
 * constructor. Row commands open popup view models through the show-popup command passed in. In
 * each popup, Cancelled only closes it, while Finished copies the edits into the lists, refreshes
 * bindings, marks this view model and its owner dirty and closes it. Authorising a merchant and
 * refreshing its devices call the payments web client and show the resulting success or error page
 * address in a popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using EPaymentsBELSAZOClient.Native.Data;
using EPaymentsBELSAZOClient.ViewModels;
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class CustomerOnboardingSettingsViewModel : CustomerOnboardingViewModelBase
    {
        /// <summary>
        /// Supplies every service call made here: the error and success page addresses, the
        /// authorize address, the merchant fetch and the device refresh.
        /// </summary>
        private PaymentsWebClient WebClient;
        /// <summary>
        /// Region given to merchants created by the add command.
        /// </summary>
        public int DefaultRegionId;

        /// <summary>
        /// Builds the three row collections from the service lists. The locations list object
        /// passed in is kept as Locations and is also handed to each merchant and device row, so
        /// locations appended later by the add command go into that same list. Commands are created
        /// before the rows because each row receives the edit, authorize or refresh command it
        /// fires.
        /// </summary>
        public CustomerOnboardingSettingsViewModel(CustomerOnboardingViewModel owner, ICommand showPopup, ICommand hidePopup, List<Location> locations, List<CustomerOnboardingMerchantResult> merchants, List<DeviceResult> devices, int defaultRegionId, PaymentsWebClient webClient) : base(owner)
        {
            this.WebClient = webClient;
            this.DefaultRegionId = defaultRegionId;
            
            ShowPopupCommand = showPopup;
            this.HidePopupCommand = hidePopup;

            //setup the locations angels
            AddLocationCommand = new DelegateCommand(OnAddLocation);
            this.EditLocationCommand = new DelegateCommand(OnEditLocation);
            
            // Each location row gets the edit command and its record, with its display fields
            // copied from that record.
            var locationRows = locations
                .Select(location => new CustomerOnboardingLocationViewModel(this.EditLocationCommand, location)
                {
                    Description = location.Description, 
                    Id = location.LocationId, 
                    ShowDevices = location.ShowDevices.Value, 
                    Site = location.Site
                })
                .ToList();

            this.LocationViewModels = new ObservableCollection<CustomerOnboardingLocationViewModel>();
            // Rows are added in list order into the collection created just before, so
            // LocationViewModels and Locations start with the same order and count.
            foreach (var locationRow in locationRows){ this.LocationViewModels.Add(locationRow);}
            this.Locations = locations;
            
            
            //setup the merchants angels
            this.AddMerchantCommand = new DelegateCommand(OnAddMerchant);
            this.EditMerchantCommand = new DelegateCommand(OnEditMerchant);
            this.AuthorizeMerchantCommand = new DelegateCommand(OnAuthorizeMerchant);
            AuthorizeMerchantUri = new Uri("about:blank");
            this.RefreshDevicesCommand = new DelegateCommand(OnRefreshDevices);
            ResultUri = new Uri("about:blank");

            // A merchant's location is found by matching LocationId; when nothing matches, both
            // LocationName and Location stay null.
            var merchantRows = merchants.Select(merchant => new CustomerOnboardingMerchantViewModel(this.EditMerchantCommand,
            this.AuthorizeMerchantCommand, this.RefreshDevicesCommand, locations)
            {
                MerchantId = merchant.MerchantId,
                Description = merchant.Description,
                ExternalMerchantId = merchant.ExternalMerchantId,
                RegionId = merchant.RegionId,
                LocationName = locations.FirstOrDefault(l => l.LocationId == merchant.LocationId)?.Description,
                Location = locations.FirstOrDefault(l => l.LocationId == merchant.LocationId)
            }).ToList();
            // Unlike locations, the merchant and device collections are built directly from the
            // materialised row list.
            MerchantViewModels = new ObservableCollection<CustomerOnboardingMerchantViewModel> (merchantRows);

            this.Merchants = merchants;

            //setup the device angels
            this.EditDeviceCommand = new DelegateCommand(OnEditDevice);

            // Rows built here get CanEdit true; rows rebuilt by the device refresh get false.
            var deviceRows = devices.Select(device => new CustomerOnboardingDeviceViewModel(this.EditDeviceCommand, locations)
            {
                DeviceId = device.DeviceId,
                ExternalDeviceId = device.ExternalDeviceId,
                Description = device.Description,
                LocationId = device.LocationId,
                LocationName = locations.FirstOrDefault(l => l.LocationId == device.LocationId)?.Description,
                Location = locations.FirstOrDefault(l => l.LocationId == device.LocationId),
                CanEdit = true
            }).ToList();

            DeviceViewModels = new ObservableCollection<CustomerOnboardingDeviceViewModel> (deviceRows);

            this.Devices = devices;

        }
        public ObservableCollection<CustomerOnboardingLocationViewModel> LocationViewModels
        {
            get { return locationViewModels; }
            set { locationViewModels = value; RaisePropertyChanged("LocationViewModels"); }
        }

        private List<Location> locations;

        public List<Location> Locations
        {
            get { return locations;  }
            set { locations = value; RaisePropertyChanged("Locations"); }
        }

        /// <summary>
        /// Computed from the row count, so adding a row does not by itself notify bindings of this
        /// property; OnAddLocation raises it by name after each add.
        /// </summary>
        public bool HasLocations
        {
            get
            {
                return (LocationViewModels.Count > 0);
            }
        }

        public bool ShowAddButton
        {
            get
            {
				return true;
            }
        }

        public string Name
        {
			get
			{
				return "Settings";
            }
        }

		public override bool RequiresSecurity
		{
			get
			{
                return false;
			}
		}

		#region Locations

		public ICommand EditLocationCommand { get; set; }

        

        private void OnEditLocation(object param)
        {
            var vm = param as CustomerOnboardingLocationViewModel;
			// The popup edits the passed row view model directly and puts it back on Cancel; only
			// the Finished path marks it dirty.
			var editViewModel = new CustomerOnboardingEditLocationViewModel(vm);

			editViewModel.CancelledEvent += (sender, e) =>
			{
				// Close the popup
				this.HidePopupCommand.Execute(null);
			};

			editViewModel.FinishedEvent += (sender, e) =>
			{	
                // The empty property name is the INotifyPropertyChanged convention for all
                // properties, so every binding on the row rereads its values.
                vm.RaisePropertyChanged("");
                vm.SetDirty();

                // SetDirty on this view model also sets the owner's IsDirty, so the whole
                // onboarding flow sees the change.
                SetDirty();

				this.HidePopupCommand.Execute(null);
			};
			this.ShowPopupCommand.Execute(editViewModel);
        }

        public ICommand AddLocationCommand { get; set; }

        /// <summary>
        /// Builds an unsaved location and its row but adds neither to a collection until the popup
        /// finishes, so Cancel leaves nothing behind.
        /// </summary>
        private void OnAddLocation(object param)
        {
            var location = new Location()
            {
                LocationId = -1,
                ShowDevices = true,
                Site = "-1",
                Tenants = new List<Tenant>()
            };
            var locationViewModel = new CustomerOnboardingLocationViewModel(this.EditLocationCommand, location);

            var editViewModel = new CustomerOnboardingEditLocationViewModel(locationViewModel);
            
            editViewModel.CancelledEvent += (sender, e) =>
            {
                // Close the popup
                this.HidePopupCommand.Execute(null);
            };

            editViewModel.FinishedEvent += (sender, e) =>
            {
                // Add the location
                editViewModel.Location.SetDirty();
                // The row goes into LocationViewModels and its record into Locations, keeping the
                // two in step; Locations is the list later handed to the merchant and device edit
                // popups.
                this.LocationViewModels.Add(editViewModel.Location);
                this.Locations.Add(editViewModel.Location.Location);
                RaisePropertyChanged("HasLocations");

                // Mark view model as modified
                SetDirty();

                this.HidePopupCommand.Execute(null);
            };

            this.ShowPopupCommand.Execute(editViewModel);
        }

        #endregion
        #region Merchants
        private ObservableCollection<CustomerOnboardingMerchantViewModel> merchantViewModels;

        private List<CustomerOnboardingMerchantResult> merchants;

        public ObservableCollection<CustomerOnboardingMerchantViewModel> MerchantViewModels
        {
            get { return merchantViewModels; }
            set { merchantViewModels = value; RaisePropertyChanged("MerchantViewModels"); }
        }

        public List<CustomerOnboardingMerchantResult> Merchants
        {
            get { return merchants; }
            set { merchants = value; RaisePropertyChanged("Merchants"); }
        }

        public bool HasMerchants
        {
            get
            {
                return (MerchantViewModels.Count > 0);
            }
        }


        public ICommand EditMerchantCommand { get; set; }

        private void OnEditMerchant(object param)
        {
            var vm = param as CustomerOnboardingMerchantViewModel;
            
            

            // The popup gets the row and the current Locations list to choose a location from.
            var editViewModel = new CustomerOnboardingEditMerchantViewModel(vm, this.Locations);

            

            editViewModel.CancelledEvent += (sender, e) =>
            {
                // Close the popup
                this.HidePopupCommand.Execute(null);
            };

            editViewModel.FinishedEvent += (sender, e) =>
            {
                vm.RaisePropertyChanged("");
                vm.SetDirty();

                // The raw record is found by matching both MerchantId and ExternalMerchantId, and
                // First takes the earliest match.
                var merchant = this.Merchants.First(m => m.MerchantId == vm.MerchantId && m.ExternalMerchantId == vm.ExternalMerchantId);

                merchant.Description = vm.Description;
                // LocationId is set to 1 first and replaced with the chosen location's id only
                // when the row has one, so a row without a location stores 1.
                merchant.LocationId = 1;
                if (vm.Location != null)
                {
                    merchant.LocationId = vm.Location.LocationId;
                }

                // Mark view model as modified
                SetDirty();

                this.HidePopupCommand.Execute(null);
            };

            this.ShowPopupCommand.Execute(editViewModel);
        }

        

        

        public ICommand AddMerchantCommand { get; set; }

        private void OnAddMerchant(object param)
        {
            // New merchants start with id -1 and the default region.
            var merchant = new CustomerOnboardingMerchantResult()
            {
                MerchantId = -1,
                ExternalMerchantId = string.Empty,
                RegionId = DefaultRegionId,
                Description = string.Empty,
                LocationId = 1
            };

            // The row takes this.locations, the same list as Locations. Its location is looked up
            // with LocationId 1, so it starts at the location whose id is 1 if one exists, and
            // with no location otherwise.
            var merchantViewModel = new CustomerOnboardingMerchantViewModel(this.EditMerchantCommand,
            this.AuthorizeMerchantCommand, this.RefreshDevicesCommand, this.locations)
            {
                MerchantId = merchant.MerchantId,
                ExternalMerchantId = merchant.ExternalMerchantId,
                RegionId = merchant.RegionId,
                Description = merchant.Description,
                LocationName = locations.FirstOrDefault(l => l.LocationId == merchant.LocationId)?.Description,
                Location = locations.FirstOrDefault(l => l.LocationId == merchant.LocationId)
            };
           

            var editViewModel = new CustomerOnboardingEditMerchantViewModel(merchantViewModel, this.locations);
            
            editViewModel.CancelledEvent += (sender, e) =>
            {
                // Close the popup
                this.HidePopupCommand.Execute(null);
            };

            editViewModel.FinishedEvent += (sender, e) =>
            {
                // Add the merchant
                editViewModel.Merchant.RaisePropertyChanged("");
                editViewModel.Merchant.SetDirty();
                
                MerchantViewModels.Add(editViewModel.Merchant);

                // A new raw record is built from the edited row's values, so MerchantViewModels
                // and Merchants grow together; with no location chosen, the record's LocationId is
                // 1.
                Merchants.Add(new CustomerOnboardingMerchantResult
                {
                    MerchantId = editViewModel.Merchant.MerchantId,
                    ExternalMerchantId = editViewModel.Merchant.ExternalMerchantId,
                    RegionId = editViewModel.Merchant.RegionId,
                    Description = editViewModel.Merchant.Description,
                    LocationId = editViewModel.Merchant.Location?.LocationId ?? 1,
                });
                
                // Raised with an empty name so computed properties such as HasMerchants are reread
                // after the add.
                RaisePropertyChanged("");

                // Mark view model as modified
                SetDirty();

                this.HidePopupCommand.Execute(null);
            };

            this.ShowPopupCommand.Execute(editViewModel);
        }

        private ICommand ShowPopupCommand { get; set; }

        private ICommand HidePopupCommand { get; set; }

        private ObservableCollection<CustomerOnboardingLocationViewModel> locationViewModels;

        public ICommand AuthorizeMerchantCommand { get; set; }

        /// <summary>
        /// A merchant whose location is not loaded is authorized at the location it was stored
        /// with. Only WebException is caught, and when no page can be had it is shown in the
        /// progress panel; any other failure escapes the command.
        /// </summary>
        private void OnAuthorizeMerchant(object param)
        {
            var vm = param as CustomerOnboardingMerchantViewModel;
            var authUrl = string.Empty;
            var hasError = false;
            string errorUrl;
            try
            {
                // The error page address is fetched before the authorize request because a failed
                // request is shown as that page with its message attached.
                errorUrl = this.WebClient.GetErrorUrlForCustomerOnboarding();
            }
            catch (System.Net.WebException ex)
            {
                Owner.ProgressMessage = ex.Message;
                Owner.ProgressVisible = true;
                return;
            }
            try
            {
                authUrl = WebClient.GetAuthorizeMerchantUrlForCloverCustomerOnboarding(vm.Location?.LocationId ?? Merchants.First(m => m.MerchantId == vm.MerchantId).LocationId, vm.RegionId, vm.MerchantId);
            }
            catch(System.Net.WebException ex)
            {
                var webUtils = new WebUtils();
                var responseError = webUtils.WebErrorResponseMessage(ex);
                // Example: a response message "Merchant not found" gives the error page address
                // followed by ?error=Merchant%20not%20found.
                authUrl = errorUrl + "?error=" + Uri.EscapeDataString(responseError);
                hasError = true;
            }
            

            // UriBuilder turns the chosen address string into the Uri stored in
            // AuthorizeMerchantUri; the popup receives that Uri together with hasError.
            AuthorizeMerchantUri = new UriBuilder (authUrl).Uri ?? new Uri("about:blank");

            var authorizeMerchantViewModel = new CustomerOnboardingAuthorizeMerchantViewModel(vm, AuthorizeMerchantUri, hasError);

            authorizeMerchantViewModel.CancelledEvent += (sender, e) =>
            {
                // Close the popup
                this.HidePopupCommand.Execute(null);
            };

            authorizeMerchantViewModel.FinishedEvent += (sender, e) =>
            {
                // After the popup finishes, the merchant is fetched again so the external id set
                // by the authorisation flow is copied into both the raw list and the row. If
                // nothing comes back the external id becomes null. A failed fetch leaves the
                // merchant as it was and shows the error as a failed save does.
                List<CustomerOnboardingMerchantResult> response;
                try
                {
                    response = WebClient.GetMerchantsForCustomerOnboarding(vm.MerchantId);
                }
                catch (System.Net.WebException ex)
                {
                    Owner.ProgressMessage = ex.Message;
                    Owner.ProgressVisible = true;
                    HidePopupCommand.Execute(null);
                    return;
                }

                vm.RaisePropertyChanged("");
                vm.SetDirty();

                // Here the raw record is matched by MerchantId alone, unlike the edit path, which
                // also matches the external id. The row to update is looked up in
                // MerchantViewModels rather than taken from vm.
                var merchant = Merchants.First(m => m.MerchantId == vm.MerchantId);
                merchant.ExternalMerchantId = response.FirstOrDefault()?.ExternalMerchantId;

                var merchantViewModel = MerchantViewModels.First(m => m.MerchantId == vm.MerchantId);
                merchantViewModel.ExternalMerchantId = response.FirstOrDefault()?.ExternalMerchantId;

                RaisePropertyChanged("");

                // Mark view model as modified
                SetDirty();

                HidePopupCommand.Execute(null);
            };

            ShowPopupCommand.Execute(authorizeMerchantViewModel);
        }

        /// <summary>
        /// AuthorizeMerchantUri and ResultUri raise no change notification; they are set to
        /// about:blank in the constructor and replaced before each popup is created and given the
        /// value.
        /// </summary>
        public Uri AuthorizeMerchantUri {
            get;
            set;
        }

        public Uri ResultUri
        {
            get;
            set;
        }

        #endregion

        #region Devices

        public ICommand RefreshDevicesCommand { get; set; }

        private ObservableCollection<CustomerOnboardingDeviceViewModel> deviceViewModels;

        private List<DeviceResult> devices;

        public ObservableCollection<CustomerOnboardingDeviceViewModel> DeviceViewModels
        {
            get { return deviceViewModels; }
            set { deviceViewModels = value; RaisePropertyChanged("DeviceViewModels"); }
        }

        public List<DeviceResult> Devices
        {
            get { return devices;  }
            set { devices = value; RaisePropertyChanged("Devices"); }
        }

        /// <summary>
        /// Unlike HasLocations and HasMerchants, this also returns false while DeviceViewModels is
        /// null.
        /// </summary>
        public bool HasDevices
        {
            get
            {
                if (DeviceViewModels != null && DeviceViewModels.Count > 0 ) {
                    return true;
                }
                return false;
            }
        }

        public ICommand EditDeviceCommand { get; set; }

        private void OnEditDevice(object param)
        {
            var vm = param as CustomerOnboardingDeviceViewModel;


            var editViewModel = new CustomerOnboardingEditDeviceViewModel(vm, this.Locations);

            

            editViewModel.CancelledEvent += (sender, e) =>
            {
                // Close the popup
                this.HidePopupCommand.Execute(null);
            };

            editViewModel.FinishedEvent += (sender, e) =>
            {
                vm.RaisePropertyChanged("");
                vm.SetDirty();

                // The raw device is found by DeviceId alone; its LocationId follows the same rule
                // as merchants: 1 unless a location is chosen.
                var localDevice = this.Devices.First(d => d.DeviceId == vm.DeviceId);
                
                localDevice.Description = vm.Description;
                localDevice.LocationId = 1;
                if (vm.Location != null)
                {
                    localDevice.LocationId = vm.Location.LocationId;
                }
                
                // Mark view model as modified
                SetDirty();

                this.HidePopupCommand.Execute(null);
            };

            this.ShowPopupCommand.Execute(editViewModel);
        }

        

        /// <summary>
        /// Takes the merchant row whose devices are refreshed. Both page addresses are fetched
        /// before the refresh so that either outcome can be shown; a failure fetching them goes to
        /// the owner's progress panel and no popup opens.
        /// </summary>
        private void OnRefreshDevices(object param)
        {
            var vm = param as CustomerOnboardingMerchantViewModel;
            var resultUrl = string.Empty;
            bool hasError = false;
            string errorUrl, successUrl;
            try
            {
                errorUrl = this.WebClient.GetErrorUrlForCustomerOnboarding();
                successUrl = this.WebClient.GetSuccessUrlForCustomerOnboarding();
            }
            catch (System.Net.WebException ex)
            {
                Owner.ProgressMessage = ex.Message;
                Owner.ProgressVisible = true;
                return;
            }
            var successMessage = "The payment devices associated with your Clover merchant account have been successfully refreshed. You may now close this window and return to Payment Manager. Please save the list of devices before making any additional changes.";
            // Starts as an empty list and is replaced only when the refresh call returns; the
            // Finished handler builds the device rows from whatever it then holds.
            List<DeviceResult> refreshedDevices = new List<DeviceResult>(); 

            try
            {
                refreshedDevices = WebClient.RefreshDevicesForCustomerOnboarding(vm.MerchantId);
                // The success message goes into the query string as it is; the error text below is
                // escaped.
                resultUrl = successUrl + "?success=" + successMessage;
            }
            catch (System.Net.WebException ex)
            {
                var webUtils = new WebUtils();
                var responseError = webUtils.WebErrorResponseMessage(ex);
                resultUrl = errorUrl + "?error=" + Uri.EscapeDataString(responseError);
                hasError = true;
            }

            
            ResultUri = new UriBuilder(resultUrl).Uri ?? new Uri("about:blank");

            var refreshDevicesViewModel = new CustomerOnboardingRefreshDevicesViewModel(vm, ResultUri, hasError);

            refreshDevicesViewModel.CancelledEvent += (sender, e) =>
            {
                // Close the popup
                this.HidePopupCommand.Execute(null);
            };

            refreshDevicesViewModel.FinishedEvent += (sender, e) =>
            {
                vm.RaisePropertyChanged("");
                vm.SetDirty();

                // The refreshed devices replace the whole device list rather than being merged.
                // Their locations are matched by LocationId, giving null when none matches.
                var deviceRows = refreshedDevices.Select(device => new CustomerOnboardingDeviceViewModel(this.EditDeviceCommand, this.locations)
                {
                    DeviceId = device.DeviceId,
                    ExternalDeviceId = device.ExternalDeviceId,
                    Description = device.Description,
                    LocationId = device.LocationId,
                    LocationName = this.locations.FirstOrDefault(l => l.LocationId == device.LocationId)?.Description,
                    Location = this.locations.FirstOrDefault(l => l.LocationId == device.LocationId),
                    CanEdit = false
                }).ToList();
                
                // New collection and list objects are assigned through the setters, which raise
                // DeviceViewModels and Devices changes so bindings pick up the replacements.
                DeviceViewModels = new ObservableCollection<CustomerOnboardingDeviceViewModel>(deviceRows);
                Devices = refreshedDevices;

                // The empty name also makes bindings reread HasDevices, which is computed.
                RaisePropertyChanged("");

                // Mark view model as modified
                SetDirty();

                HidePopupCommand.Execute(null);
            };

            ShowPopupCommand.Execute(refreshDevicesViewModel);
        }


        #endregion
    }
}
