/*
 * Shared view-model base for the payment toolkit windows. It tracks a processing state, a
 * transaction status code and a device selection, and offers finish and cancel commands that end a
 * window through FinishedEvent. Device lists come from PaymentsWebClient on a worker thread. They
 * are merged on the UI thread into CachedDeviceList, then narrowed into DeviceList by
 * UpdateDeviceList, which picks the selected device. The last used device id and the toolkit
 * version check result are kept together in one JSON settings file under the ProgramData folder:
 * GetToolkitVersion writes it and GetLastUsedDeviceId reads it back when choosing a device.
 * Instances must be built on the UI thread, because the constructor captures that thread's
 * dispatcher for later marshaling.
 */
using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient.Native;
using EPaymentsBELSAZOClient.Utilities;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public abstract class EPaymentsViewModelBase : ViewModelBase
    {
        /// <summary>
        /// HandleResponseError matches this as a prefix, so any Response that begins with it counts
        /// as declined.
        /// </summary>
        protected const string TransactionResponseDeclined = "4";

        /// <summary>
        /// Environment variables in this path are expanded before use. GetLastUsedDeviceId and
        /// GetToolkitVersion share the same file.
        /// </summary>
        protected const string directory = "%PROGRAMDATA%\\LanvirioDental\\EPayments";
        protected const string filename = "EPaymentsBELSAZOClientToolkitSettings.json";

        protected const string InvalidAccountInfo =
                                "Invalid account information. Please reenter both the routing number and account number and try again.";

        protected const string BadRoutingNumberErrorMessageFromGpi = "Card type not supported for this account.";

        /// <summary>
        /// List of Payment Devices for a specific location
        /// </summary>
        protected ObservableCollection<DeviceResult> DeviceList;

        /// <summary>
        /// The processing state of the Toolkit.
        /// </summary>
        public enum ProcessingState
        {
            /// <summary>
            /// Initializing is the zero value, so a new view model's State starts here without the
            /// setter running and without raising any change events.
            /// </summary>
            Initializing,
            ChoosingOptions,
            Processing,
            Complete,
            Error,
            Canceling,
            Printing,
            PrintingComplete,
            WaitingForSweetSwipe,
            DuplicateVariable = -2
        }

        /// <summary>
        /// The Dispatcher for the UI thread
        /// </summary>
        private Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Created once per view model instance; every device query and the version check go
        /// through this client.
        /// </summary>
        protected PaymentsWebClient WebClient = PaymentsWebClient.CreateInstance();

        /// <summary>
        /// Base constructor which should be called by all concrete sub-classes.
        /// </summary>
        protected EPaymentsViewModelBase()
        {
            // Captured on the constructing thread. QueryDeviceInfo later invokes through it to
            // change the bound collections, so construction must happen on the UI thread.
            Dispatcher = Dispatcher.CurrentDispatcher;

            // Listening to its own change events lets a new SelectedDevice re-evaluate whether the
            // subclass's SubmitCommand can run.
            PropertyChanged += this.EPaymentsViewModelBase_PropertyChanged;

            this.DeviceList = new ObservableCollection<DeviceResult>();

            CachedDeviceList = new ObservableCollection<DeviceResult>();

            FinishCommand = new DelegateCommand(this.OnFinish, this.OnCanFinish);
            CancelCommand = new DelegateCommand(this.OnCancel, this.OnCanCancel);
            RequestCancelCommand = new DelegateCommand(this.OnRequestCancel);
        }

        private bool _showDeviceList = true;

        /// <summary>
        /// Property to show or hide device list
        /// </summary>
        public bool ShowDeviceList
        {
            set
            {
                _showDeviceList = value;
                RaisePropertyChanged("ShowDeviceList");

                // BeginInvoke queues the refresh on the current thread's dispatcher, so it runs
                // after the current work item instead of inside the setter.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SubmitCommand.RaiseCanExecuteChanged(); }));
            }
            get { return _showDeviceList; }
        }

        private void EPaymentsViewModelBase_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedDevice")
            {
                // SubmitCommand is assigned by subclasses and may still be unset when
                // SelectedDevice changes.
                if (SubmitCommand != null)
                {
                    SubmitCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The type of transaction to process.
        /// </summary>
        private TransactionType _transactionType;

        public TransactionType TransactionType
        {
            get
            {
                return _transactionType;
            }
            set
            {
                if (_transactionType != value)
                {
                    // The old type's default device is read before the field changes so the two
                    // can be compared, and the visible list is rebuilt only when they differ.
                    // GetDefaultDevice does not use its argument, so both reads agree unless
                    // PaymentsClient.DeviceId changed in between.
                    var originalDefault = this.GetDefaultDevice(this._transactionType);
                    _transactionType = value;

                    if (this.GetDefaultDevice(this._transactionType) != originalDefault)
                    {
                        this.UpdateDeviceList();
                    }

                    RaisePropertyChanged("TransactionType");
                }
            }
        }

        /// <summary>
        /// Starts at -1 until HandleResponseError, OnCancel or a subclass assigns a status.
        /// </summary>
        private int transactionStatus = -1;

        /// <summary>
        /// The last status
        /// </summary>
        public int TransactionStatus
        {
            get { return transactionStatus; }
            set { transactionStatus = value; }
        }

        /// <summary>
        /// Maps a failed result to a status. Cancellation text, matched case-insensitively anywhere
        /// in ResponseText, takes priority over a decline, and a Response starting with the
        /// declined code sets -20. For example, ResponseText "TrayApp Cancel" gives
        /// UserCanceledTransaction even when Response also starts with "4". Any other result leaves
        /// TransactionStatus unchanged.
        /// </summary>
        protected void HandleResponseError(ResultsData transactionResultModel)
        {
            if (!string.IsNullOrEmpty(transactionResultModel.ResponseText) &&
                (transactionResultModel.ResponseText.Contains("Cancelled by user", StringComparison.OrdinalIgnoreCase)
                 || transactionResultModel.ResponseText.Contains("TrayApp Cancel", StringComparison.OrdinalIgnoreCase)))
            {
                //user cancelled
                TransactionStatus = InternalError.UserCanceledTransaction;
            }
            else if (transactionResultModel.Response.StartsWith(TransactionResponseDeclined))
            {
                //declined
                TransactionStatus = -20;
            }
        }

        /// <summary>
        /// There is nothing to release, so this returns an already completed task and awaiting
        /// callers continue at once.
        /// </summary>
        public Task CleanupAsync()
        {
            return Task.FromResult(0);
        }

        #region Device Queries

        /// <summary>
        /// Devices List for a merchant
        /// </summary>
        public ObservableCollection<DeviceResult> cachedDeviceList;

        public ObservableCollection<DeviceResult> CachedDeviceList
        {
            get { return cachedDeviceList; }
            set
            {
                // A change is raised only when a different collection instance is assigned. Items
                // added to the existing collection rely on its own notifications.
                if (cachedDeviceList != value)
                {
                    cachedDeviceList = value;
                    RaisePropertyChanged("CachedDeviceList");
                }
            }
        }

        /// <summary>
        /// Device List  
        /// </summary>
        public ObservableCollection<DeviceResult> DeviceInfoList
        {
            get { return DeviceList; }
        }

        private DeviceResult selectedDevice;

        public DeviceResult SelectedDevice
        {
            get { return selectedDevice; }
            set
            {
                selectedDevice = value;
                RaisePropertyChanged("SelectedDevice");
            }
        }

        /// <summary>
        /// Runs getDevices on a thread-pool thread. Exceptions propagate through the await to
        /// whoever called one of the public query methods.
        /// </summary>
        private async Task QueryDeviceInfo(Func<IEnumerable<DeviceResult>> getDevices)
        {
            IEnumerable<DeviceResult> deviceList = null;

            await Task.Run(() =>
            {
                try
                {
                    deviceList = getDevices();
                }
                catch (System.Net.WebException e)
                {
                    // There was a 404 response from the service.
                    if (e.Status == System.Net.WebExceptionStatus.ProtocolError
                        && e.Response is System.Net.HttpWebResponse
                        && (e.Response as System.Net.HttpWebResponse).StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        throw new Exception("No devices found.", e);
                    }

                    throw;
                }

                // Invoke blocks the worker until the UI thread has applied the results. This is
                // required because the observable collections are bound to the view and must
                // change on the dispatcher's thread.
                Dispatcher.Invoke(new Action(() =>
                {
                    deviceList = deviceList.Where(d => d.DeviceId != 0);  // Filter out devices with a zero id.

                    //Add all values into cachedDeviceList
                    foreach (var item in deviceList)
                    {
                        var newItem = new DeviceResult();
                        newItem.Description = item.Description;
                        newItem.DeviceId = item.DeviceId;
                        newItem.DisplayDevice = item.DisplayDevice;
                        newItem.LocationId = item.LocationId;
                        newItem.ExternalDeviceId = item.ExternalDeviceId;

                        // Devices are appended to whatever the cache already holds. Nothing here
                        // clears it, so a second query adds its results after those of the first.
                        CachedDeviceList.Add(item);
                    }

                    // Rebuilds the visible list and the selection from the updated cache.
                    UpdateDeviceList();
                }));
            });
        }

        /// <summary>
        /// Each public query only chooses which web call supplies the devices. Filtering, caching
        /// and selection are shared in QueryDeviceInfo.
        /// </summary>
        public async Task QueryDeviceInfoByLocation(int locationId, int deviceId)
        {
            await QueryDeviceInfo(() =>
            {
                return WebClient.GetDevicesByLocation(locationId);
            });
        }

        public async Task QueryDeviceInfoByMerchant(string dpmsTenantId, int dpmsMerchantId, int deviceId)
        {
            await QueryDeviceInfo(() => { return WebClient.GetDevicesByTenantAndMerchant(dpmsTenantId, dpmsMerchantId); });
        }

        public async Task QueryDeviceInfoFilteredByMerchant(int locationId, string dpmsTenantId, int dpmsMerchantId, int deviceId)
        {
            await QueryDeviceInfo(() =>
            {
                return WebClient.GetDevicesFilteredByMerchant(locationId, dpmsTenantId, dpmsMerchantId);
            });
        }

        /// <summary>
        /// Rebuilds DeviceList from the cache and picks SelectedDevice in this priority: the last
        /// used device from the settings file, then the default device, then the previously
        /// selected id, then the first entry. When the default device is in the cache, only devices
        /// at its location are shown. Example: the cache holds 1 and 2 at location A and 3 at
        /// location B, and the default is 2. The list is then 1 and 2, with 2 selected. A stored
        /// last used id of 1 selects 1, while a stored 3 is ignored because it was filtered out.
        /// </summary>
        protected void UpdateDeviceList()
        {
            var defaultDeviceId = GetDefaultDevice(TransactionType);
            // The current choice is remembered before SelectedDevice is cleared, so it can be
            // restored when no higher-priority match exists.
            var selectedDeviceId = 0;
            if (SelectedDevice != null)
            {
                selectedDeviceId = SelectedDevice.DeviceId;
            }
            // Cleared first so that a device missing from the rebuilt list is never left selected.
            SelectedDevice = null;
            this.DeviceList.Clear();

            var defaultDevice = CachedDeviceList.FirstOrDefault(d => d.DeviceId == defaultDeviceId);

            IEnumerable<DeviceResult> filteredDevices = CachedDeviceList;

            if (defaultDevice != null)
            {
                // The query is deferred, so it is evaluated against the cache each time the loop
                // below or the last-used lookup enumerates it.
                filteredDevices = CachedDeviceList.Where(d => d.LocationId == defaultDevice.LocationId);
            }

            foreach (var c in filteredDevices)
            {
                this.DeviceList.Add(c);
                if (c.DeviceId == defaultDeviceId)
                {
                    SelectedDevice = c;
                }
            }

            var lastUsedDeviceId = GetLastUsedDeviceId();

            // GetToolkitVersion never stores the fixed ids as last used, and they are skipped here
            // too, so a stored fixed id cannot override the default.
            if (lastUsedDeviceId != FixedDeviceIds.DefaultDevice && lastUsedDeviceId != FixedDeviceIds.CardNotPresentDevice)
            {
                var device = filteredDevices.FirstOrDefault(d => d.DeviceId == lastUsedDeviceId);
                if (device != null)
                {
                    SelectedDevice = device;
                }
            }

            if (SelectedDevice == null)
            {
                SelectedDevice = DeviceList.FirstOrDefault(d => d.DeviceId == selectedDeviceId);
            }

            if (SelectedDevice == null)
            {
                // Fall back to the first device in the list.
                SelectedDevice = DeviceList.FirstOrDefault();
            }

            // Hides the picker when no devices remain. The setter also refreshes SubmitCommand's
            // CanExecute.
            ShowDeviceList = (DeviceList.Count > 0);
        }

        /// <summary>
        /// Returns PaymentsClient.DeviceId for every transaction type.
        /// </summary>
        private Int32 GetDefaultDevice(TransactionType transactionType)
        {
            return PaymentsClient.DeviceId;
        }

        #endregion


        protected DelegateCommand SubmitCommand { get; set; }

        /// <summary>
        /// Parses the code and returns true only for 101 through 199. For example, "150" and "199"
        /// give true, while "100" and "200" give false. A null or empty string counts as 0 and
        /// gives false. Text that does not parse, such as "abc", throws inside the try and gives
        /// false.
        /// </summary>
        protected bool IsNotificationResponseCode(string responseCodeString)
        {
            int responseCode = 0;
            try
            {
                if (!string.IsNullOrEmpty(responseCodeString))
                    responseCode = Convert.ToInt32(responseCodeString);
            }
            catch (Exception)
            {
                return false;
            }
            if (responseCode > 100 && responseCode <= 199)
                return true;
            return false;
        }

        #region Update

        private bool updateAvailable = false;

        public bool UpdateAvailable
        {
            get { return updateAvailable; }
            // Change notifications fire only on an actual change, and only subclasses can set the
            // value. UpdateMessage below follows the same pattern.
            protected set
            {
                if (updateAvailable != value)
                {
                    updateAvailable = value;
                    RaisePropertyChanged("UpdateAvailable");
                }
            }
        }

        public string updateMessage = String.Empty;

        public string UpdateMessage
        {
            get { return updateMessage; }
            protected set
            {
                if (updateMessage != value)
                {
                    updateMessage = value;
                    RaisePropertyChanged("UpdateMessage");
                }
            }
        }

        #endregion

        #region State

        private ProcessingState state;

        public ProcessingState State
        {
            get { return state; }
            // Setting State raises change events for every state-derived flag that subclasses
            // expose, such as IsProcessing and IsError, so bindings re-read them. Assigning the
            // current value raises nothing.
            protected set
            {
                if (state != value)
                {
                    state = value;

                    RaisePropertyChanged("IsProcessing");
                    RaisePropertyChanged("IsError");
                    RaisePropertyChanged("IsChoosing");
                    RaisePropertyChanged("IsComplete");
                    RaisePropertyChanged("IsCompleteUK");
                    RaisePropertyChanged("IsPrinting");
                    RaisePropertyChanged("IsPrintingComplete");
                    RaisePropertyChanged("DeviceSelectable");
                    RaisePropertyChanged("DisplayMessage");
                    RaisePropertyChanged("IsChoosingOptions");
                    RaisePropertyChanged("IsDisplayingProgressMessage");
                    RaisePropertyChanged("ShowPaymentOptions");
                    RaisePropertyChanged("IsPhonePaymentEnabled");
                }
            }
        }

        #endregion

        #region Cancel

        public ICommand CancelCommand { get; set; }

        private bool OnCanCancel(object param)
        {
            return true;
        }

        /// <summary>
        /// The user-cancel status is recorded before FinishedEvent is raised, so a handler that
        /// reads TransactionStatus already sees it.
        /// </summary>
        private void OnCancel(object param)
        {
            TransactionStatus = InternalError.UserCanceledTransaction;

            if (FinishedEvent != null)
            {
                FinishedEvent(this, new EventArgs());
            }
        }


        /// <summary>
        /// Raised by OnFinish, by OnCancel, and by OnRequestCancel once State is Complete.
        /// </summary>
        public event EventHandler FinishedEvent;

        #endregion

        #region Finish

        public ICommand FinishCommand { get; set; }

        private void OnFinish(object param)
        {
            if (FinishedEvent != null)
            {
                FinishedEvent(this, new EventArgs());
            }
        }

        private bool OnCanFinish(object param)
        {
            return true;
        }

        #endregion


        #region User Interface Elements

        private String progressMessage;

        public String DisplayProgressMessage
        {
            get { return progressMessage; }

            set
            {
                progressMessage = value;
                RaisePropertyChanged("DisplayProgressMessage");
            }
        }

        #endregion

        #region Functions

        // Virtual method for derived classes to implement
        protected virtual void CheckStatus()
        {
        }

        #endregion

        #region Cancel Operation

        public ICommand RequestCancelCommand { get; set; }

        /// <summary>
        /// Once processing is complete, a cancel request simply finishes. Otherwise it only moves
        /// State to Canceling and shows a message; the running work is not stopped here. The
        /// receipt view model checks for Canceling in its completion handler and drops a late
        /// result.
        /// </summary>
        private void OnRequestCancel(object param)
        {
            if (State == ProcessingState.Complete)
            {
                if (FinishedEvent != null)
                {
                    FinishedEvent(this, new EventArgs());
                }
                return;
            }

            State = ProcessingState.Canceling;
            DisplayProgressMessage = "Canceling... please wait.";
        }
        #endregion

        #region ToolkitMessages

        public class ToolkitMessages
        {
            public class Receipt
            {
                public static readonly string ReceiptSuccessful    = "Receipt Printed Successfully";
                public static readonly string ReceiptError    = "Receipt Error";
            }
        }

        #endregion

        /// <summary>
        /// Reads LastUsedDeviceId from the settings file. If the file is missing or cannot be read
        /// or parsed, the value from a newly constructed settings object is returned instead.
        /// </summary>
        protected int GetLastUsedDeviceId()
        {
            var settings = new EPaymentsBELSAZOClientToolkitSettings();
            try
            {
                string fullPath = Path.Combine(Environment.ExpandEnvironmentVariables(directory), filename);

                if (File.Exists(fullPath))
                {
                    //read config
                    settings = JsonConvert.DeserializeObject<EPaymentsBELSAZOClientToolkitSettings>(File.ReadAllText(fullPath));
                }
                return settings.LastUsedDeviceId;
            }
            catch
            {
                return settings.LastUsedDeviceId;
            }

        }

        #region ToolkitVersion
        /// <summary>
        /// Returns the toolkit version check result. The server is called at most once per 8-hour
        /// window; otherwise the stored result is reused. The method also records deviceId as the
        /// last used device. Any failure in the web call, file access or JSON handling is
        /// swallowed, and a fixed fallback result with UpdateAvailable false is returned.
        /// </summary>
        public ToolkitVersionResult GetToolkitVersion(string dpmsTenantId, int dpmsMerchantId, int deviceId)
        {
            try
            {
                //Load config file
                //Get toolkit version result. 
                string fullPath = Path.Combine(Environment.ExpandEnvironmentVariables(directory), filename);
                ToolkitVersionResult result;
                var settings = new EPaymentsBELSAZOClientToolkitSettings();

                // The version check is served from the file while it is less than 8 hours old. The
                // file keeps the time of the last server call, so one call is made per 8-hour window.
                var checkedUtc = File.GetLastWriteTimeUtc(fullPath);
                if (File.Exists(fullPath) && DateTime.UtcNow - checkedUtc < TimeSpan.FromHours(8))
                {
                    //read config
                    settings = JsonConvert.DeserializeObject<EPaymentsBELSAZOClientToolkitSettings>(File.ReadAllText(fullPath));
                }
                else
                {
                    // An older file is still read, so its LastUsedDeviceId survives when only the
                    // version result is refreshed.
                    if (File.Exists(fullPath))
                    {
                        settings = JsonConvert.DeserializeObject<EPaymentsBELSAZOClientToolkitSettings>(File.ReadAllText(fullPath));
                    }

                    var request = new ToolkitVersionRequest()
                    {
                        DeviceId = deviceId,
                        DpmsTenantId = dpmsTenantId,
                        DpmsMerchantId = dpmsMerchantId,
                        MachineName = System.Environment.MachineName,
                        VersionNumber = typeof(PaymentsWebClient).Assembly.GetName().Version.ToString()
                    };
                    //get a new response from client
                    result = WebClient.CheckToolkitVersion(request);
                    settings.ToolkitVersionResult = result;
                    // A fresh server call starts a new 8-hour window from now.
                    checkedUtc = DateTime.UtcNow;
                }
                //If device id is a fixed card id like CP or default dpms we want to always load that manually, that way we don't cache them in the json
                if (deviceId != FixedDeviceIds.DefaultDevice 
                    && deviceId != FixedDeviceIds.CardNotPresentDevice)
                {
                    settings.LastUsedDeviceId = deviceId;
                }

                //Update version result in file
                File.WriteAllText(fullPath, JsonConvert.SerializeObject(settings, formatting: Formatting.Indented));
                // Writing the file stamps it with the current time, so checkedUtc is restored to
                // keep the window anchored to the last server call. Example: a server call at
                // 09:00 writes the file. A call at 12:00 saves a new device id but resets the time
                // to 09:00, so the server is asked again only after 17:00.
                File.SetLastWriteTimeUtc(fullPath, checkedUtc);
                return settings.ToolkitVersionResult;
            }
            catch
            {
            }

            return new ToolkitVersionResult(false, "1.0.0.0")
            {
                UpdateAvailable = false
            };
        }
        #endregion
    }
}
