/*
 * Drives the customer onboarding window. It loads instructions, locations, merchants, devices and
 * regions from the payments web service, then builds an instructions tab and a settings tab from
 * them. The constructor fetches the instructions synchronously and starts the other four queries
 * together without awaiting them; once all four finish, the tabs are created on the UI dispatcher,
 * but only if no query changed the progress message. Save writes dirty locations, then merchants,
 * then devices back to the service, and raises CustomerOnboardingFinishedEvent when all of them
 * succeed. Popups are queued and shown one at a time through the show and hide commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient.Models;
using log4net;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class CustomerOnboardingViewModel : ViewModelBase
    {
        private Dispatcher applicationDispatcher;
        /// <summary>
        /// Keeps IsDirty from changing until all queries have succeeded and tab building starts.
        /// </summary>
        private bool initializing = true;
        private bool progressVisible = true;
        private string progressMessage = "Initializing...";
        /// <summary>
        /// Region given to newly created merchants on save; replaced by the first region the
        /// service returns, and passed to the settings tab when it is built.
        /// </summary>
        public int DefaultRegionId = 4;
        private List<Location> locations = new List<Location>();
        private List<CustomerOnboardingMerchantResult> merchants = new List<CustomerOnboardingMerchantResult>();
        private List<DeviceResult> devices = new List<DeviceResult>();
        private string instructions;
        private ObservableCollection<CustomerOnboardingViewModelBase> _customerOnboardingViewModels = new ObservableCollection<CustomerOnboardingViewModelBase>();
        private int selectedTab;
        private bool dirty;
        private bool popupVisible;
        /// <summary>
        /// Popups waiting to be shown, oldest first; the first entry is the one displayed.
        /// </summary>
        private List<object> popupList;
        PaymentsWebClient WebClient = PaymentsWebClient.CreateInstance();

        public CustomerOnboardingViewModel()
        {
            
            // Set the UserDataFolder to user's temp directory with Process ID appended to foldername
            string webView2Dir = Path.Combine(Path.GetTempPath(),
                "LANTERIX.EPay3.WebView.PID-" + Process.GetCurrentProcess().Id);
            // WebView2 reads this variable when it creates its environment, so it has to be set
            // before any WebView2 control in this process starts; naming the folder by process id
            // gives each running copy its own user data folder.
            Environment.SetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER", webView2Dir);
            // Captured so GetAllSettings can run the tab building on the UI thread.
            this.applicationDispatcher = Application.Current.Dispatcher;
            popupList = new List<object>();
            CancelCommand = new DelegateCommand(OnCancel);
            SaveCommand = new DelegateCommand(OnSave, OnCanSave);
            ShowPopupCommand = new DelegateCommand(OnShowPopup);
            HidePopupCommand = new DelegateCommand(OnHidePopup);

            ProgressVisible = true;
            Title = "Payment Manager Customer Onboarding v" +
                    Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Runs on the calling thread. A WebException from it is rethrown and so leaves the
            // constructor, while any other error only sets the progress message.
            QueryInstructions();
            // Not awaited: the constructor returns while the four queries run, and the tabs appear
            // later through the dispatcher.
            GetAllSettings();
        }
        
        /// <summary>
        /// Adds to the bound tab collection, so it runs on the UI thread; GetAllSettings calls it
        /// through the dispatcher.
        /// </summary>
        private void AddCustomerOnboardingTabs()
        {
            CustomerOnboardingInstructionsViewModel customerOnboardingInstructionsViewModel = new CustomerOnboardingInstructionsViewModel
                (this, ShowPopupCommand, HidePopupCommand, Instructions);
            CustomerOnboardingViewModels.Add(customerOnboardingInstructionsViewModel);
            
            CustomerOnboardingSettingsViewModel customerOnboardingSettingsViewModel = new CustomerOnboardingSettingsViewModel(
                this, ShowPopupCommand, HidePopupCommand, Locations, Merchants, Devices, DefaultRegionId, WebClient);
            CustomerOnboardingViewModels.Add(customerOnboardingSettingsViewModel);
            
            // The save methods use these two collections, taken from the settings tab once; they
            // stay null until this method has run.
            LocationViewModels = customerOnboardingSettingsViewModel.LocationViewModels;
            MerchantViewModels = customerOnboardingSettingsViewModel.MerchantViewModels;
            
            // Opens on the instructions tab, which was added first.
            SelectedTab = 0;
        }
         
        private async Task GetAllSettings()
        {
            // Captured after QueryInstructions has already run, so an instructions error already
            // in the message does not by itself stop the tabs; only a change made by one of the
            // four queries does.
            string initialProgressMessage = this.ProgressMessage;
            Task locationQueryTask = QueryLocations();
            Task merchantQueryTask = QueryMerchants();
            Task deviceQueryTask = QueryDevices();
            Task regionQueryTask = QueryRegions();
            // Each query catches its own exceptions, so WhenAll always completes, and a list the
            // service has nothing for (404) stays empty.
            await Task.WhenAll(locationQueryTask, merchantQueryTask, deviceQueryTask, regionQueryTask);
            
            Action action = () =>
            {
                // A failed query has put its message in the progress panel, which then stays
                // open, and no tabs are built from its missing data.
                if (this.ProgressMessage != initialProgressMessage)
                {
                    return;
                }
                this.ProgressVisible = false;
                this.initializing = false;
                AddCustomerOnboardingTabs();
            };
            // Invoke blocks until the action has run on the UI thread, and runs it directly when
            // called from that thread.
            this.applicationDispatcher.Invoke(action);
        }

        private void QueryInstructions()
        {
            try
            {
                Instructions = WebClient.GetCustomerOnboardingInstructions();
            }
            catch (System.Net.WebException ex)
            {
                this.ProgressMessage = ex.Message;
                throw;
            }
            catch (Exception ex)
            {
                this.ProgressMessage = ex.Message;
                Console.WriteLine("Error occurred: " + ex.ToString());
                return;
            }
        }
        private async Task QueryRegions()
        {
            try
            {
                var regions = await WebClient.GetRegionsAsync();
                var firstRegion = regions.FirstOrDefault();
                // Falls back to region 4 when the service returns no regions. If the query fails
                // instead, DefaultRegionId keeps its initial 4.
                DefaultRegionId = firstRegion?.RegionId ?? 4;
            }
            catch (System.Net.WebException ex)
            {
                // A 404 is taken to mean "nothing configured yet" and is not shown to the user;
                // the default region stays.
                if (!ex.Message.Contains("404"))
                {
                    this.ProgressMessage = ex.Message;
                    Console.WriteLine("Error occurred: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                this.ProgressMessage = ex.Message;
                Console.WriteLine("Error occurred: " + ex.ToString());
            }
        }
        private async Task QueryLocations()
        {
            try
            {
                Locations = await WebClient.GetLocationsAsync();
            }
            catch (System.Net.WebException ex)
            {
                // The 404 test looks at the message text, so any WebException whose message
                // contains "404" is treated as an empty result and Locations keeps its empty list.
                if (!ex.Message.Contains("404"))
                {
                    this.ProgressMessage = ex.Message;
                    Console.WriteLine("Error occurred: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                this.ProgressMessage = ex.Message;
                Console.WriteLine("Error occurred: " + ex.ToString());
            }        }
        private async Task QueryDevices()
        {
            try
            {
                Devices = await WebClient.GetDevicesAsync();
            }
            catch (System.Net.WebException ex)
            {
                if (!ex.Message.Contains("404"))
                {
                    this.ProgressMessage = ex.Message;
                    Console.WriteLine("Error occurred: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                this.ProgressMessage = ex.Message;
                Console.WriteLine("Error occurred: " + ex.ToString());
            }
        }

        private async Task QueryMerchants()
        {
            try
            {
                Merchants = await WebClient.GetMerchantsForCustomerOnboardingAsync();
            }
            catch (System.Net.WebException ex)
            {
                if (!ex.Message.Contains("404"))
                {
                    this.ProgressMessage = ex.Message;
                    Console.WriteLine("Error occurred: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                this.ProgressMessage = ex.Message;
                Console.WriteLine("Error occurred: " + ex.ToString());
            }        }

        /// <summary>
        /// These lists raise no change notification. They are read when AddCustomerOnboardingTabs
        /// passes them to the settings tab, and Merchants is read again on save to recover a
        /// merchant's original LocationId.
        /// </summary>
        private List<Location> Locations
        {
            get { return locations; }
            set
            {
                locations = value;
            }
        }
        private List<CustomerOnboardingMerchantResult> Merchants
        {
            get { return merchants; }
            set
            {
                merchants = value;
            }
        }
        private List<DeviceResult> Devices
        {
            get { return devices; }
            set
            {
                devices = value;
            }
        }        
        private string Instructions
        {
            get { return instructions; }
            set
            {
                instructions = value;
                this.RaisePropertyChanged("Instructions");
            }
        }        
        // Read from the settings tab each time, since a device refresh replaces its collection.
        private ObservableCollection<CustomerOnboardingDeviceViewModel> DeviceViewModels => CustomerOnboardingViewModels.OfType<CustomerOnboardingSettingsViewModel>().First().DeviceViewModels;
        private ObservableCollection<CustomerOnboardingMerchantViewModel> MerchantViewModels { get; set; }
        private ObservableCollection<CustomerOnboardingLocationViewModel> LocationViewModels { get; set; }
        public bool ProgressVisible
        {
            get => progressVisible;

            set
            {

                progressVisible = value;
                this.RaisePropertyChanged("ProgressVisible");
            }
        }

        public string ProgressMessage
        {
            get => progressMessage;

            set
            {
                progressMessage = value;
                this.RaisePropertyChanged("ProgressMessage");
            }
        }
        public int SelectedTab
        {
            get => selectedTab;

            set
            {
                selectedTab = value;
                this.RaisePropertyChanged("SelectedTab");
            }
        }        
        /// <summary>
        /// Writes are ignored while initializing is true. It becomes false only when all queries
        /// succeed; if any query fails it stays true for the life of the object, so IsDirty never
        /// changes.
        /// </summary>
        public bool IsDirty
        {
            set
            {
                if (!initializing)
                {
                    this.dirty = value;
                    this.RaisePropertyChanged("IsDirty");
                }
            }
            get => dirty;
        }
        public bool ShouldCheckAuthorization { get; set; }

        public string Title { get; private set; }

        public ObservableCollection<CustomerOnboardingViewModelBase> CustomerOnboardingViewModels
        {
            get { return _customerOnboardingViewModels; }
        }
        public ICommand CancelCommand { get; set; }
        /// <summary>
        /// Cancel is signalled by throwing UserDefinedCancelException, not by an event as a
        /// finished save is.
        /// </summary>
        private void OnCancel(object param)
        {
            throw new UserDefinedCancelException("CustomerOnboardingView Cancelled");
        }

        public event EventHandler CustomerOnboardingFinishedEvent;
        public ICommand SaveCommand { get; set; }
        /// <summary>
        /// Order matters: new locations are posted first, so they get server ids that new merchants
        /// and devices then send as their LocationId instead of -1. A failure stops the remaining
        /// steps, shows the message in the progress panel and skips the finished event; anything
        /// already sent stays saved.
        /// </summary>
        private void OnSave(object param)
        {
            try
            {
                this.SaveLocations();
                this.SaveMerchants();
                this.SaveDevices();

                if (this.CustomerOnboardingFinishedEvent != null)
                {
                    this.CustomerOnboardingFinishedEvent(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                ProgressMessage = ex.Message;
                ProgressVisible = true;
                Console.WriteLine("Error occurred: " + ex.ToString());
            }
        }

        private void SaveLocations()
        {
            foreach (var loc in LocationViewModels)
            {
                if (loc.IsDirty)
                {
                    // -1 marks a location the server does not know yet. POST returns it with its
                    // new id, which is stored so the next save of this location goes through
                    // PutLocation.
                    if (loc.Location.LocationId == -1)
                    {
                        Location newLocation = WebClient.PostLocation(loc.Location);
                        loc.Location.LocationId = newLocation.LocationId;
                    }
                    else
                    {
                        WebClient.PutLocation(loc.Location);
                    }
                }
            }
        }

        private void SaveMerchants()
        {
            foreach (var merchant in this.MerchantViewModels)
            {
                if (merchant.IsDirty)
                {
                    // A new merchant is always given DefaultRegionId, while an existing one keeps
                    // its own RegionId.
                    if (merchant.MerchantId == -1)
                    {
                        CustomerOnboardingMerchantResult newMerchant = WebClient.PostMerchant(
                            new CustomerOnboardingMerchantResult()
                            {
                                MerchantId = merchant.MerchantId,
                                ExternalMerchantId = merchant.ExternalMerchantId,
                                LocationId = merchant.Location.LocationId,
                                RegionId = DefaultRegionId,
                                Description = merchant.Description
                            });
                        merchant.MerchantId = newMerchant.MerchantId;
                    }
                    else
                    {
                        // With no Location picked, LocationId falls back to the value in the
                        // originally fetched Merchants list; First throws if the id is not there,
                        // and OnSave catches and shows that error.
                        WebClient.PutMerchant(new CustomerOnboardingMerchantResult()
                        {
                            MerchantId = merchant.MerchantId,
                            ExternalMerchantId = merchant.ExternalMerchantId,
                            LocationId = merchant.Location?.LocationId ?? Merchants.First(m => m.MerchantId == merchant.MerchantId).LocationId,
                            RegionId = merchant.RegionId,
                            Description = merchant.Description
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Devices are only updated with PUT; this class never creates one. Each device keeps its
        /// stored LocationId unless a Location has been picked for it.
        /// </summary>
        private void SaveDevices()
        {
            foreach (var device in DeviceViewModels)
            {
                if (device.IsDirty)
                {
                    var deviceResult = new DeviceResult()
                    {
                        Description = device.Description,
                        DeviceId = device.DeviceId,
                        LocationId = device.Location?.LocationId ?? device.LocationId,
                        ExternalDeviceId = device.ExternalDeviceId
                    };
                    WebClient.PutDevice(deviceResult);
                }
            }
        }

        /// <summary>
        /// Always true, so the Save command is never disabled.
        /// </summary>
        private bool OnCanSave(object param)
        {
            return true;
        }

        public ICommand ShowPopupCommand { get; set; }
        /// <summary>
        /// Adds to the queue rather than replacing: if a popup is already showing, the new one
        /// waits behind it.
        /// </summary>
        private void OnShowPopup(object param)
        {
            this.CurrentPopup = param;
            this.PopupVisible = true;
        }
        public ICommand HidePopupCommand { get; set; }
        /// <summary>
        /// Example: show A, then B. The first hide removes A, and B is shown with PopupVisible
        /// still true; the second hide empties the queue and sets PopupVisible to false.
        /// </summary>
        private void OnHidePopup(object param)
        {
            this.HideCurrentPopup();
            this.PopupVisible = this.popupList.Count > 0;
        }


        public bool PopupVisible
        {
            get { return popupVisible; }
            set
            {
                // PropertyChanged is raised only for a real change.
                if (popupVisible != value)
                {
                    popupVisible = value;
                    this.RaisePropertyChanged("PopupVisible");
                }
            }
        }


        public object CurrentPopup
        {
            get
            {
                if (this.popupList.Count > 0)
                {
                    return this.popupList[0];
                }
                else
                {
                    return null;
                }
            }
            // Setting appends to the queue; reading returns the oldest entry, or null when the
            // queue is empty.
            set
            {
                this.popupList.Add(value);
                this.RaisePropertyChanged("CurrentPopup");
            }
        }

        /// <summary>
        /// Removes the oldest popup, so the queue must hold at least one entry.
        /// </summary>
        private void HideCurrentPopup()
        {
            this.popupList.RemoveAt(0);
            this.RaisePropertyChanged("CurrentPopup");
        }
    }
}
