/*
 * Drives the settings window. It first loads the practice configuration with a blocking call, then
 * fetches tenants, locations, devices and merchants concurrently, builds one tab view model per
 * area and, on save, writes back every dirty item. The constructor runs QueryConfiguration before
 * starting GetAllSettings because the printing tab is built from PracticeConfig once the
 * concurrent queries finish. AddConfigurationTabs fills the per-area view model collections that
 * the Save methods iterate, so saving relies on the tabs having been built. Child tabs share a
 * queue of popups through ShowPopupCommand and HidePopupCommand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class ConfigurationViewModel : ViewModelBase
    {
        #region Private Data Members
        /// <summary>
        /// Set when the configuration query answers 404. It decides whether SavePracticeConfig
        /// posts a new record or puts an update, and it is cleared after the first successful post.
        /// </summary>
        private bool practiceConfigIsNew;
        /// <summary>
        /// Captured in the constructor so that GetAllSettings can build the tabs on the application
        /// dispatcher after its awaits.
        /// </summary>
        private readonly Dispatcher applicationDispatcher;
        /// <summary>
        /// These lists start empty, so a query that fails or answers 404 leaves an empty list
        /// rather than null for the tab view models.
        /// </summary>
        private List<Location> locations = new List<Location>();
        private List<Tenant> tenants = new List<Tenant>();
        private List<MerchantResult> merchants = new List<MerchantResult>();
        private List<MerchantResult> tsysMerchants = new List<MerchantResult>();
        private List<DeviceResult> devices = new List<DeviceResult>();
        private PaymentsWebClient WebClient = PaymentsWebClient.CreateInstance();
        private ConfigurationResult configurationResult;
        private int selectedTab;
        private bool dirty;   
        /// <summary>
        /// Blocks IsDirty changes until the loaded data has been turned into tabs. GetAllSettings
        /// clears it just before AddConfigurationTabs runs.
        /// </summary>
        private bool initializing = true;
        /// <summary>
        /// Backing field of ProgressVisible. It is true while loading and set true again when a
        /// save fails, so the error message is shown.
        /// </summary>
        private bool loading = true;
        private string progressMessage = "Initializing...";
        
        /// <summary>
        /// Holds one entry per tab. The order of the Add calls in AddConfigurationTabs is the tab
        /// order that SelectedTab indexes.
        /// </summary>
        private readonly ObservableCollection<ConfigurationViewModelBase> _configurationViewModels = new ObservableCollection<ConfigurationViewModelBase>();

        private WorkstationViewModel workstationViewModel;

        #endregion

        #region Private Properties

        #region For Standard Configurations

        private ConfigData ConfigModel { get; set; }
        /// <summary>
        /// Null when the caller passed no multi-merchant data; in that case the multi-merchant tab
        /// is never built.
        /// </summary>
        private List<MultiMerchantData> MultiMerchantsData { get; set; }

        private List<Location> Locations { get { return locations; } set { locations = value; } }
        private List<Tenant> Tenants { get { return tenants; } set { tenants = value; } }
        private List<MerchantResult> Merchants { get { return merchants; } set { merchants = value; } }
        private List<MerchantResult> TsysMerchants { get { return tsysMerchants; } set { tsysMerchants = value; } }

        /// <summary>
        /// Taken from the tab view models in AddConfigurationTabs; they stay null until then, and
        /// the Save methods iterate them.
        /// </summary>
        private ObservableCollection<DeviceViewModel> DeviceViewModels { get; set; }
        private ObservableCollection<MerchantViewModel> MerchantViewModels { get; set; }
        private ObservableCollection<LocationViewModel> LocationViewModels { get; set; }
        private ObservableCollection<TenantViewModel> TenantViewModels { get; set; }

        private ObservableCollection<MultiMerchantViewModel> MultiMerchantViewModels { get; set; }
        private ConfigurationPrintingViewModel ConfigurationPrintingViewModel { get; set; }

        private List<DeviceResult> Devices { get { return devices; } set { devices = value; } }
        /// <summary>
        /// Replacing the whole configuration object raises notifications for the receipt-related
        /// binding names.
        /// </summary>
        private ConfigurationResult PracticeConfig { get { return configurationResult; } set { configurationResult = value; RaisePropertyChanged("PrintReceipt"); RaisePropertyChanged("ReceiptCopies"); } }
        #endregion

        #endregion

        #region Public Properties


        #region IsLoading

        public bool ProgressVisible
        {
            get { return loading; }
            set { loading = value; RaisePropertyChanged("ProgressVisible"); }
        }

        #endregion

        #region Progress Message
        public string ProgressMessage
        {
            get { return progressMessage; }
            set { progressMessage = value; RaisePropertyChanged("ProgressMessage"); }
        }
        #endregion
       
        #region Currently Selected Tab

        public int SelectedTab
        {
            get { return selectedTab; }
            set { selectedTab = value; RaisePropertyChanged("SelectedTab"); }
        }

        #endregion

        #region Dirty State

        public bool IsDirty
        {
            get { return dirty; }
            // Writes are ignored while initializing, so a SetDirty call from a tab during setup
            // leaves dirty false and raises no notification.
            set { if (!initializing) { dirty = value;  RaisePropertyChanged("IsDirty"); }}
        }

        #endregion

        #region Security

        /// <summary>
        /// Cleared while tabs are added and the tab index is reset, then set again before the
        /// configured tab is selected.
        /// </summary>
        public bool ShouldCheckAuthorization { get; set; }

        #endregion

        #region Title Property

        /// <summary>
        /// Gets the Title binding property.
        /// </summary>
        public string Title { get; private set; }

        #endregion

        public WorkstationViewModel WorkstationViewModel
        {
            get { return workstationViewModel; }
        }
        public ObservableCollection<ConfigurationViewModelBase> ConfigurationViewModels
        {
            get
            {
                return _configurationViewModels;
            }
        }
        #endregion

        /// <summary>
        /// The constructor starts GetAllSettings without awaiting it. It therefore returns while
        /// the five queries are still running, with the progress indicator visible.
        /// </summary>
        public ConfigurationViewModel(ConfigData configData, List<MultiMerchantData> merchantData )
        {
            applicationDispatcher = Application.Current.Dispatcher;
            popupList = new List<object>();
            ConfigModel = configData;
            MultiMerchantsData = merchantData;

            // Must exist before QueryConfiguration runs: on a 404 that method fills DpmsTenantId
            // and MachineName on this empty instance instead of replacing it.
            PracticeConfig = new ConfigurationResult();
            workstationViewModel = new WorkstationViewModel()
            {
                DefaultCardDeviceId = configData.DefaultCardDeviceId,
                DefaultReceiptDeviceId = configData.DefaultReceiptDeviceId
            };

            CancelCommand = new DelegateCommand(OnCancel);
            SaveCommand = new DelegateCommand(OnSave, OnCanSave);
            ShowPopupCommand = new DelegateCommand(OnShowPopup);
            HidePopupCommand = new DelegateCommand(OnHidePopup);

            ProgressVisible = true;
            Title = "Payment Manager Settings v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(); 
            // Blocking call; a WebException other than 404 is rethrown out of the constructor.
            QueryConfiguration(ConfigModel.DpmsTenantId, ConfigModel.MachineName);
            GetAllSettings();           
        }

        /// <summary>
        /// Runs on the dispatcher once all queries have finished. It adds tabs in a fixed order
        /// (tenants, locations, devices, merchants, printing, optional multi-merchant) and keeps
        /// each tab's item collection so the Save methods can reach it.
        /// </summary>
        private void AddConfigurationTabs()
        {
            ShouldCheckAuthorization = false;
            var tenantViewModel = new ConfigurationTenantsViewModel(this, ShowPopupCommand,  HidePopupCommand, Tenants);
            ConfigurationViewModels.Add(tenantViewModel);
            TenantViewModels = tenantViewModel.TenantViewModels;

            var locationViewModel = new ConfigurationLocationViewModel(this, ShowPopupCommand, HidePopupCommand, Locations);
            ConfigurationViewModels.Add(locationViewModel);
            LocationViewModels = locationViewModel.LocationViewModels;

            var deviceViewModel = new ConfigurationDevicesViewModel(this, ShowPopupCommand, HidePopupCommand, Devices, Locations);
            ConfigurationViewModels.Add(deviceViewModel);
            DeviceViewModels = deviceViewModel.DeviceViewModels;

            // Description of the tenant whose id matches the client's tenant id. It is null when
            // Tenants has no match, for example when the tenant query failed and left the list
            // empty.
            string tenantName = Tenants.FirstOrDefault(t => t.DpmsTenantId == PaymentsClient.DpmsTenantId)?.Description;
            var merchantViewModel = new ConfigurationMerchantViewModel(this, ShowPopupCommand, HidePopupCommand, Merchants, Locations, tenantName);
            ConfigurationViewModels.Add(merchantViewModel);
            MerchantViewModels = merchantViewModel.MerchantViewModels;         
            // Receives PracticeConfig itself, so edits on the printing tab change the object that
            // SavePracticeConfig sends.
            ConfigurationPrintingViewModel = new ConfigurationPrintingViewModel(this, PracticeConfig, WorkstationViewModel, Devices);
            ConfigurationViewModels.Add(ConfigurationPrintingViewModel);
            // The multi-merchant tab is added only when merchant data was supplied and the
            // merchant query returned at least one entry; otherwise MultiMerchantViewModels stays
            // null.
            if (MultiMerchantsData != null && TsysMerchants.Count > 0)
            {
                var multiMerchantViewModel = new ConfigurationMultiMerchantsViewModel(this,
                    MultiMerchantsData, TsysMerchants);
                ConfigurationViewModels.Add(multiMerchantViewModel);
                MultiMerchantViewModels = multiMerchantViewModel.MultiMerchantViewModels;
            }

            // The index passes through -1 while ShouldCheckAuthorization is false, and the
            // configured tab is then selected with the check on. ConfigTab is 1-based: ConfigTab 1
            // gives index 0, the tenants tab.
            SelectedTab = -1;
            ShouldCheckAuthorization = true;
            SelectedTab = ConfigModel.ConfigTab - 1;
        }

        #region Load / Query Settings.

        /// <summary>
        /// The five queries run concurrently. Each one catches its own errors, so WhenAll always
        /// completes, and any list whose query failed is left empty.
        /// </summary>
        private async Task GetAllSettings()
        {
            // All five tasks are started before anything is awaited, which lets them run at the
            // same time.
            Task queryLocations = QueryLocations();
            Task queryTenants = QueryTenants();
            Task queryMerchants = QueryMerchants();
            Task queryDevices = QueryDevices();
            Task queryTsysMerchants = QueryTsysMerchants();
            await Task.WhenAll(new List<Task>()
            {
               queryLocations,queryTenants,queryMerchants,queryDevices, queryTsysMerchants
            });
            // Tab building touches UI-bound collections, so it is marshalled to the dispatcher.
            // initializing is cleared first so that later user edits can mark the window dirty.
            Action action = () =>
            {
                ProgressVisible = false;
                initializing = false;
                AddConfigurationTabs();
            };
            // Invoke blocks until the action has run on the dispatcher thread.
            applicationDispatcher.Invoke(action);
        }
        /// <summary>
        /// A WebException whose message contains "404" is treated as no data: the list keeps its
        /// empty default and no message is shown. Any other error is copied to ProgressMessage and
        /// written to the console but not rethrown, so WhenAll still completes.
        /// </summary>
        private async Task QueryTenants()
        {
            try
            {
                Tenants = await WebClient.GetTenantsAsync();
            }
            catch (System.Net.WebException ex)
            {
                if(!ex.Message.Contains("404"))
                {
                    ProgressMessage = ex.Message;
                    Console.WriteLine("Error occurred: " + ex.ToString());
                }                
            }
            catch (Exception ex)
            {
                ProgressMessage = ex.Message;
                Console.WriteLine("Error occurred: " + ex.ToString());
            }
        }
        /// <summary>
        /// Same error handling as QueryTenants.
        /// </summary>
        private async Task QueryLocations()
        {
            try
            {
                Locations = await WebClient.GetLocationsAsync();
            }
            catch (System.Net.WebException ex)
            {
                if (!ex.Message.Contains("404"))
                {
                    ProgressMessage = ex.Message;
                    Console.WriteLine("Error occurred: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                ProgressMessage = ex.Message;
                Console.WriteLine("Error occurred: " + ex.ToString());
            }
        }
        /// <summary>
        /// Same error handling as QueryTenants; a failure leaves Devices empty for both the devices
        /// tab and the printing tab.
        /// </summary>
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
                    ProgressMessage = ex.Message;
                    Console.WriteLine("Error occurred: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                ProgressMessage = ex.Message;
                Console.WriteLine("Error occurred: " + ex.ToString());
            }
        }
        private async Task QueryMerchants()
        {
            try
            {

                Merchants = await WebClient.GetMerchantsAsync(PaymentsClient.DpmsTenantId);
                // Entries with DpmsMerchantId -1 are dropped for the merchants tab.
                Merchants = Merchants.Where(m => m.DpmsMerchantId != -1 ).ToList();
            }
            catch (System.Net.WebException ex)
            {
                if (!ex.Message.Contains("404"))
                {
                    ProgressMessage = ex.Message;
                    Console.WriteLine("Error occurred: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                ProgressMessage = ex.Message;
                Console.WriteLine("Error occurred: " + ex.ToString());
            }
        }
        private async Task QueryTsysMerchants()
        {
            try
            {

                TsysMerchants = await WebClient.GetMerchantsAsync(PaymentsClient.DpmsTenantId);
                // Makes the same call as QueryMerchants but filters nothing, so the multi-merchant
                // tab also sees entries with id -1.
                TsysMerchants = TsysMerchants.ToList();
            }
            catch (System.Net.WebException ex)
            {
                if (!ex.Message.Contains("404"))
                {
                    ProgressMessage = ex.Message;
                    Console.WriteLine("Error occurred: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                ProgressMessage = ex.Message;
                Console.WriteLine("Error occurred: " + ex.ToString());
            }
        }
        /// <summary>
        /// Blocking call. A 404 means no configuration exists yet, so the empty object from the
        /// constructor is kept, tagged with tenant and machine, and flagged for posting. Other
        /// WebExceptions set the message and propagate; any other exception is only reported, and
        /// PracticeConfig keeps its empty default.
        /// </summary>
        private void QueryConfiguration(string dpmsTenantId, string machineName)
        {            
            try
            {
                PracticeConfig = WebClient.GetConfiguration(dpmsTenantId);
            }
            catch (System.Net.WebException ex)
            {
                if (ex.Message.Contains("404"))
                {
                    practiceConfigIsNew = true;
                    PracticeConfig.DpmsTenantId = dpmsTenantId;
                    PracticeConfig.MachineName = machineName;
                }
                else
                {
                    ProgressMessage = ex.Message;  
                    throw;
                }
            }
            catch (Exception ex)
            {
                ProgressMessage = ex.Message;
                Console.WriteLine("Error occurred: " + ex.ToString());
            }
        }
        #endregion

        #region Cancel Command
        public ICommand CancelCommand { get; set; }
        private void OnCancel(object param)
        {
            // Cancel is signalled by throwing a UserDefinedCancelException, not by raising an
            // event.
            throw new Models.UserDefinedCancelException("ConfigurationView Cancelled");
        }
        /// <summary>
        /// Raised only after every save step in OnSave has completed without an exception.
        /// </summary>
        public event EventHandler ConfigurationFinishedEvent;
        #endregion 

        #region Save Command
        public ICommand SaveCommand { get; set; }
        /// <summary>
        /// Copies the workstation defaults into ConfigModel, then saves each area in turn. An
        /// exception stops the sequence at that point: items already sent stay saved,
        /// ConfigurationFinishedEvent is skipped, and the message is shown on the progress overlay.
        /// </summary>
        private void OnSave(object param)
        {
            try
            {
                ConfigModel.DefaultCardDeviceId = WorkstationViewModel.DefaultCardDeviceId;
                ConfigModel.DefaultReceiptDeviceId = WorkstationViewModel.DefaultReceiptDeviceId;
                SavePracticeConfig();
                SaveTenants();
                SaveLocations();
                SaveMerchants(); 
                SaveDevices();
                
                // MultiMerchantViewModels is set only when merchant data was supplied and the
                // merchant query also returned entries.
                if (MultiMerchantViewModels != null)
                {
                    SaveMultiMerchant();
                }

                ConfigurationFinishedEvent?.Invoke(this, new EventArgs());
            }
            catch (Exception ex)
            {
                ProgressMessage = ex.Message;
                ProgressVisible = true;
                Console.WriteLine("Error occurred: " + ex.ToString());
            }
        }
        /// <summary>
        /// Sends nothing unless the printing tab is dirty. A new configuration is posted once, and
        /// every later save puts.
        /// </summary>
        private void SavePracticeConfig()
        {
            if (ConfigurationPrintingViewModel.IsDirty)
            {
                if (practiceConfigIsNew)
                {
                    WebClient.PostConfiguration(PracticeConfig);
                    practiceConfigIsNew = false;
                }
                else
                {
                    WebClient.PutConfiguration(PracticeConfig);
                }
            }
        }
        private void SaveTenants()
        {
            foreach (var tenantViewModel in TenantViewModels)
            {
                if (tenantViewModel.IsDirty)
                {
                    // A TenantId of -1 marks a tenant that is not yet stored. The id returned by
                    // the post is copied back, so saving again sends a put instead of a second
                    // post.
                    if (tenantViewModel.Tenant.TenantId == -1)
                    {
                        var tenant = WebClient.PostTenant(tenantViewModel.Tenant);
                        tenantViewModel.Tenant.TenantId = tenant.TenantId;
                    }
                    else
                    {
                        WebClient.PutTenant(tenantViewModel.Tenant);
                    }
                }
            }
        }
        private void SaveLocations()
        {
            foreach (var locationViewModel in LocationViewModels)
            {
                if (locationViewModel.IsDirty)
                {
                    // Same -1 rule as tenants: the id returned by the post is copied back so later
                    // saves update the stored location.
                    if (locationViewModel.Location.LocationId == -1)
                    {
                        var location = WebClient.PostLocation(locationViewModel.Location);
                        locationViewModel.Location.LocationId = location.LocationId;
                    }
                    else
                    {
                        WebClient.PutLocation(locationViewModel.Location);
                    }
                }
            }
        }
        private void SaveMerchants()
        {
            foreach (var merchantViewModel in MerchantViewModels)
            {
                if (merchantViewModel.IsDirty)
                {
                    // Only these four fields are sent, built fresh from the view model; the loaded
                    // MerchantResult objects are not reused.
                    var merchant = new MerchantResult()
                    {
                        DpmsTenantId = merchantViewModel.DpmsTenantId,
                        DpmsMerchantId = merchantViewModel.DpmsMerchantId,
                        DpmsMerchantName = merchantViewModel.Description,
                        ExternalMerchantId = merchantViewModel.MerchantId,
                    };

                    WebClient.PutMerchant(merchant);
                }
            }
        }
        private void SaveDevices()
        {
            foreach (var deviceViewModel in DeviceViewModels)
            {
                if (deviceViewModel.IsDirty)
                {
                    var device = new DeviceResult()
                    {
                        Description = deviceViewModel.Description,
                        DeviceId = deviceViewModel.Id,
                        LocationId = deviceViewModel.Location?.LocationId ?? 0,
                        ExternalDeviceId = deviceViewModel.ExternalDeviceId
                    };

                    WebClient.PutDevice(device);
                }
            }
        }
        private void SaveMultiMerchant()
        {
            foreach (var multiMerchantViewModel in MultiMerchantViewModels)
            {
                // Rows whose DpmsMerchantId is the string "-1" are skipped even when dirty. The
                // remaining ids are parsed to int, so a non-numeric id throws a FormatException,
                // which OnSave catches.
                if (multiMerchantViewModel.IsDirty && multiMerchantViewModel.DpmsMerchantId != "-1")
                {
                    var merchant = new MerchantResult()
                    {

                        DpmsMerchantId = Convert.ToInt32(multiMerchantViewModel.DpmsMerchantId),
                        DpmsMerchantName = multiMerchantViewModel.MerchantName,
                        DpmsTenantId = multiMerchantViewModel.DpmsTenantId,
                        ExternalMerchantId = multiMerchantViewModel.TsysMerchantId
                    };

                    WebClient.PutMerchant(merchant);
                }
            }
        }
        /// <summary>
        /// Save is always enabled; dirty checks happen per item inside the Save methods.
        /// </summary>
        private bool OnCanSave(object param)
        {
            return true;
        }
        #endregion

        #region Popups
        public ICommand ShowPopupCommand { get; set; }
        /// <summary>
        /// Each show appends to popupList, and the first popup shown stays current until it is
        /// hidden.
        /// </summary>
        private void OnShowPopup(object param)
        {
            CurrentPopup = param;
            PopupVisible = true;
        }

        public ICommand HidePopupCommand { get; set; }
        /// <summary>
        /// PopupVisible becomes false even if more popups remain queued.
        /// </summary>
        private void OnHidePopup(object param)
        {
            HideCurrentPopup();
            PopupVisible = false;              
        }

        private bool popupVisible;
        public bool PopupVisible
        {
            get { return popupVisible; }
            set
            {
                // Raises a notification only when the value actually changes.
                if (popupVisible != value)
                {
                    popupVisible = value;
                    RaisePropertyChanged("PopupVisible");
                }
            }
        }

        /// <summary>
        /// Popups in the order they were shown. CurrentPopup is the oldest one, or null when the
        /// list is empty. Example: showing A then B makes A current, and one hide then makes B
        /// current.
        /// </summary>
        private List<object> popupList;
        public object CurrentPopup
        {
            get { return popupList.Count > 0 ? popupList[0] : null; }
            set
            {
                popupList.Add(value);
                RaisePropertyChanged("CurrentPopup");
            }
        }
        private void HideCurrentPopup()
        {
            // Removes the front entry; on an empty list RemoveAt(0) throws
            // ArgumentOutOfRangeException.
            popupList.RemoveAt(0);
            RaisePropertyChanged("CurrentPopup");
        }

        #endregion
    }
}
