/*
 * Drives a screen that stores a patient's payment card for later charges, with no amount charged.
 * Startup loads merchant and device information, then sets State to ChoosingOptions; when no
 * device list is shown, it selects manual entry. The capture command reads the card through a
 * chosen device or, for manual entry, first gets a token from a manual-entry form. It then checks
 * the toolkit version and posts the request on a BackgroundWorker. Replies go through
 * HandleChargeCompleted, which sets State to Complete, and failures through HandleChargeError,
 * which sets State to Error; both stop the cancellation timeout started before the post.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient.Native;
using EPaymentsBELSAZOClient.Native.Data;
using EPaymentsBELSAZOClient.Utilities;
using Newtonsoft.Json;

namespace EPaymentsBELSAZOClient.ViewModels
{
    using System.ComponentModel;

    /// <summary>
    /// View model for capturing a card for future charges
    /// </summary>
    public class CaptureCCViewModel : EPaymentsTransactionViewModelBase
    {

        #region Class members

        /// <summary>
        /// Set by QueryMerchantInfoAsync; InitAsync reads its LocationId for the device lookup.
        /// </summary>
        private MerchantResult MerchantInfo;

        private static log4net.ILog logger = log4net.LogManager.GetLogger("ChargeCCViewModel");

        private ResultsData transactionResult;

        private string capturing;

        private string errorMessage;

        private string merchantName;

        /// <summary>
        /// Starts as empty text rather than null, so bindings show nothing before a result.
        /// </summary>
        private string cardUsed = "";

        #endregion

        #region Construction

        /// <summary>
        /// Lock used for WPF collection synchronization of DeviceList, shared by every instance of
        /// this class.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// Constructor that binds all ui links to their handlers
        /// </summary>
        /// <param name="model">The capture to process</param>
        public CaptureCCViewModel(CaptureCC model)
        {
            // Capture starts as reading the card through a device; the radio buttons or InitAsync
            // may switch it to manual entry.
            this.TransactionType = TransactionType.CaptureCC;
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(DeviceList, _lock);

            this.Capturing = string.Empty;

            this.CaptureCCModel = model;
            // Cleared so the model carries no token from before this capture.
            this.CaptureCCModel.TokenId = string.Empty;
            this.TransactionResultModel = new ResultsData();

            CaptureCommand = new DelegateCommand(OnCapture, OnCanCapture);
            SubmitCommand = CaptureCommand;
            // The radio buttons switch between device and manual capture; OnRadioButtonCanSelect
            // always allows selection.
            RadioButtonCommand = new DelegateCommand(OnRadioButtonSelect, OnRadioButtonCanSelect);
            DisplayProgressMessage = "Initializing...";
            State = ProcessingState.Initializing;

            // Not awaited, so the constructor returns while the lookups run; InitAsync reports its
            // own failures.
            InitAsync(model);
        }

        /// <summary>
        /// The two lookups must stay in this order, because QueryDeviceInfoByLocation reads
        /// MerchantInfo.LocationId, which the first lookup sets. A failure in either skips the move
        /// to ChoosingOptions and ends in HandleChargeError.
        /// </summary>
        private async Task InitAsync(CaptureCC model)
        {
            try
            {
                await QueryMerchantInfoAsync(model.DpmsMerchantId, PaymentsClient.DpmsTenantId);
                await QueryDeviceInfoByLocation(MerchantInfo.LocationId, PaymentsClient.DeviceId);
                // The radio-button notices are raised again here, so the checked state shown
                // matches TransactionType once startup finishes.
                RaisePropertyChanged("UseSwipedCardChecked");
                RaisePropertyChanged("UseManualEntryChecked");
                DisplayProgressMessage = "Processing capture...";
                State = ProcessingState.ChoosingOptions;
                
                if (!ShowDeviceList)
                {
                    //No devices are connected, and the user didn't have the
                    //chance to pick "Enter Card Information Manually".
                    OnRadioButtonSelect(TransactionType.CaptureCCManually.ToString());
                }
            }
            catch (System.Net.WebException ex)
            {
                WebUtils utils = new WebUtils();
                string message = utils.WebErrorResponseMessage(ex);
                TransactionStatus = utils.GetNativeStatusFromWebErrorResponse(ex);
                HandleChargeError(message);
            }
            catch (System.Exception ex)
            {
                HandleChargeError(ex.Message);
                Console.WriteLine("Error occurred: " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs the blocking merchant lookup on a thread-pool thread, so MerchantName raises its
        /// change notice from that thread.
        /// </summary>
        private async Task QueryMerchantInfoAsync(int dpmsMerchantId, string dpmsTenantId)
        {
            await Task.Run(() =>
            {
                MerchantInfo = WebClient.GetMerchant(dpmsMerchantId, dpmsTenantId);
                MerchantName = MerchantInfo.DpmsMerchantName;
            });
        }

        #endregion

        #region Public members
        
        /// <summary>
        /// Holds the details of the transaction to be submitted
        /// </summary>
        public CaptureCC CaptureCCModel { get; set; }

        /// <summary>
        /// Holds the results of the transaction
        /// </summary>
        public ResultsData TransactionResultModel
        {
            get
            {
                return this.transactionResult;
            }
            set
            {
                // Reference comparison, so the same object raises nothing. TokenId is not notified
                // here; HandleChargeCompleted raises it only on success.
                if (this.transactionResult != value)
                {
                    this.transactionResult = value;
                    RaisePropertyChanged("ResultMessage");
                    RaisePropertyChanged("IsSuccess");
                    RaisePropertyChanged("IsFailure");
                }
            }
        }

        #endregion

        #region Public properties for xaml access

        public string Title
        {
            get { return "Payment Manager"; }
        }

        /// <summary>
        /// Patient name for display
        /// </summary>
        public string PatientName
        {
            get { return this.CaptureCCModel.PatientName; }
        }

        /// <summary>
        /// Responsible party name for display
        /// </summary>
        public string ResponsibleParty
        {
            get { return this.CaptureCCModel.GuarantorName; }
        }

        public string Capturing
        {
            get { return this.capturing; }
            set
            {
                this.capturing = value;
                RaisePropertyChanged("Capturing");
            }
        }

        public string ErrorMessage
        {
            get { return this.errorMessage; }
            set
            {
                if (this.errorMessage != value)
                {
                    this.errorMessage = value;
                    RaisePropertyChanged("ErrorMessage");
                }
            }
        }

        /// <summary>
        /// Whether it was approved
        /// </summary>
        public bool IsSuccess
        {
            // An empty response is never a success. Otherwise a case-insensitive substring match
            // on "Approved" or "Created" decides, so "Declined" or "Error" gives false.
            get
            {
                if (string.IsNullOrEmpty(this.TransactionResultModel.Response))
                {
                    return false;
                }

                return (TransactionResultModel.Response.Contains("Approved", StringComparison.OrdinalIgnoreCase) ||
                        TransactionResultModel.Response.Contains("Created", StringComparison.OrdinalIgnoreCase));
            }
        }

        public bool IsFailure
        {
            get { return !IsSuccess; }
        }

        /// <summary>
        /// A message describing the result of the charge
        /// </summary>
        public string ResultMessage
        {
            // Empty text before any response. Success uses the same words as IsSuccess. "Declined"
            // is matched exactly and case-sensitively; anything else shows as response and text
            // joined, for example "Error - Invalid card".
            get
            {
                if (string.IsNullOrEmpty(TransactionResultModel.Response))
                {
                    return "";
                }

                if (TransactionResultModel.Response.Contains("Approved", StringComparison.OrdinalIgnoreCase) ||
                    TransactionResultModel.Response.Contains("Created", StringComparison.OrdinalIgnoreCase))
                {
                    return "Card Successfully Captured!";
                }
                else if (TransactionResultModel.Response.Equals("Declined"))
                {
                    return "Card Declined" + " - " + TransactionResultModel.ResponseText;
                }
                else
                {
                    return TransactionResultModel.Response + " - " + TransactionResultModel.ResponseText;
                }
            }
        }

        public string CardHolder
        {
            get
            {
                // Null becomes empty text so the bound field shows nothing.
                if (TransactionResultModel.CardHolder == null)
                {
                    return "";
                }
                else
                {
                    return TransactionResultModel.CardHolder;
                }
            }
        }

        public string CardExpiration
        {
            get
            {
                // Null becomes empty text so the bound field shows nothing.
                if(TransactionResultModel.ExpirationDate == null)
                {
                    return "";
                }
                else
                {
                    return TransactionResultModel.ExpirationDate;
                }
            }
        }

        public string CardUsed
        {
            get { return cardUsed; }
            set
            {
                // CardExpiration and CardHolder read from the result, so setting CardUsed after
                // TransactionResultModel refreshes all three bindings.
                cardUsed = value;
                RaisePropertyChanged("CardUsed");
                RaisePropertyChanged("CardExpiration");
                RaisePropertyChanged("CardHolder");
            }
        }

        /// <summary>
        /// Notified only from HandleChargeCompleted on a successful capture.
        /// </summary>
        public string TokenId
        {
            get { return this.TransactionResultModel.DpmsTokenId; }
        }
        public bool DeviceSelectable
        {
            get
            {
                return State == ProcessingState.ChoosingOptions;
            }
        }

        /// <summary>
        /// Whether the options are being chosen.
        /// </summary>
        public bool IsChoosingOptions
        {
            get { return this.State == ProcessingState.ChoosingOptions; }
        }

        /// <summary>
        /// True during startup and while a cancel is pending, as well as while a post runs.
        /// </summary>
        public bool IsProcessing
        {
            get { return
                    State == ProcessingState.Processing ||
                    State == ProcessingState.Initializing ||
                    State == ProcessingState.Canceling; }
        }

        /// <summary>
        /// Whether the transaction completed (not necessarily approved)
        /// </summary>
        public bool IsComplete
        {
            get { return State == ProcessingState.Complete; }
        }

        /// <summary>
        /// Whether the form had an error
        /// </summary>
        public bool IsError
        {
            get { return State == ProcessingState.Error; }
        }

        #endregion

        #region Command handling

        public DelegateCommand CaptureCommand { get; set; }

        private void OnCapture(object param)
        {
            // The label follows the current type; any other type leaves the previous label in
            // place.
            if (this.TransactionType == TransactionType.CaptureCC)
            {
                this.Capturing = "Swiped / Inserted / Tapped Card";
            }
            else if (this.TransactionType == TransactionType.CaptureCCManually)
            {
                this.Capturing = "Entered Card Manually ";
            }

            // State must be Processing before PerformCapture, which treats Error as a failed or
            // cancelled manual entry.
            State = ProcessingState.Processing;
            PerformCapture();
        }

        /// <summary>
        /// Enabled when a device is chosen or when no device list is shown.
        /// </summary>
        private bool OnCanCapture(object param)
        {
            return ((this.SelectedDevice != null) || !ShowDeviceList);
        }


        public ICommand RadioButtonCommand { get; set; }

        /// <summary>
        /// The parameter must be a non-null string holding the enum name. It is compared
        /// case-insensitively, so "capturecc" selects device capture; unknown text changes nothing.
        /// </summary>
        private void OnRadioButtonSelect(object param)
        {
            string val = param as string;
            if (val.Equals(TransactionType.CaptureCC.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                TransactionType = TransactionType.CaptureCC;
                RaisePropertyChanged("UseSwipedCardChecked");
                RaisePropertyChanged("UseManualEntryChecked");
            }
            else if (val.Equals(TransactionType.CaptureCCManually.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                TransactionType = TransactionType.CaptureCCManually;
                RaisePropertyChanged("UseSwipedCardChecked");
                RaisePropertyChanged("UseManualEntryChecked");
            }
        }

        /// <summary>
        /// Both are computed from TransactionType, so bindings update only through the notices
        /// raised when the type changes.
        /// </summary>
        public bool UseSwipedCardChecked
        {
            get { return TransactionType == TransactionType.CaptureCC; }
        }

        public bool UseManualEntryChecked
        {
            get { return TransactionType == TransactionType.CaptureCCManually; }
        }

        private bool OnRadioButtonCanSelect(object param)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Copies the API reply into ResultsData, turning the transaction ID and response code into
        /// strings and storing CardType as Vendor. A reply arriving during a cancel is dropped.
        /// </summary>
        private void OnCaptureCompleted(EPayments.WebAPI.Contracts.PostTransactionResult transactionResult)
        {
            if (State != ProcessingState.Canceling)
            {
                ResultsData results = new ResultsData()
                {
                    AccountNumber = transactionResult.AccountNumber,
                    Amount = transactionResult.Amount,
                    AuthCode = transactionResult.AuthCode,
                    CardHolder = transactionResult.CardHolder,
                    CardNumber = transactionResult.CardNumber,
                    LanterixTransactionId = transactionResult.LanterixTransactionId.ToString(),
                    ExpirationDate = transactionResult.ExpirationDate,
                    OrderId = transactionResult.OrderId,
                    Response = transactionResult.ResponseStatus,
                    ResponseCode = transactionResult.ResponseCode.ToString(),
                    ResponseText = transactionResult.ResponseText,
                    ExternalToken = transactionResult.ExternalTokenId,
                    TransactionId = transactionResult.TransactionId,
                    Vendor = transactionResult.CardType,
                    PartialPayment = transactionResult.PartialPayment,
                    DpmsTokenId = transactionResult.DpmsTokenId
                };

                // A user-cancelled response takes the error path, and the status is set after
                // HandleChargeError has run.
                if (results.Response.Contains("UserCancelled", StringComparison.OrdinalIgnoreCase))
                {
                    HandleChargeError("Transaction Canceled by User");
                    TransactionStatus = InternalError.UserCanceledTransaction;
                }
                else
                {
                    HandleChargeCompleted(results, this.TransactionType.ToString());
                }
            }
        }

        /// <summary>
        /// Reports an exception's message unless a cancel is in progress, when it is ignored.
        /// </summary>
        private void OnError(object sender, System.Exception e)
        {
            if (State != ProcessingState.Canceling)
            {
                HandleChargeError(e.Message);
            }
        }

        /// <summary>
        /// Only manual entry gets a token: the provider's form opens on the given dispatcher, with
        /// the model's cardholder address, postal code and name as defaults. Device capture gets
        /// ExternalCardTokenInfo.Error() without calling HandleChargeError, so PerformCapture
        /// carries on. A configuration error is reported through HandleChargeError.
        /// </summary>
        private Native.Data.ExternalCardTokenInfo GetExternalTokenInfo(Dispatcher dispatcher, string defaultCardholderAddress = "", string defaultCardholderPostalCode = "", string defaultCardholderName = "")
        {
            if (TransactionType == TransactionType.CaptureCCManually)
            {
                try
                {
                    EPaymentsBELSAZOClient.ManualEntryTokenProviders.GpiPayFields.PayFieldsTokenProvider provider = new EPaymentsBELSAZOClient.ManualEntryTokenProviders.GpiPayFields.PayFieldsTokenProvider();
                    bool userCancelled = false;
                    EPaymentsBELSAZOClient.ManualEntryTokenProviders.IManualEntryToken manualEntryToken = provider.GetManualEntryToken(out userCancelled, dispatcher,
                        defaultCardholderAddress, defaultCardholderPostalCode, defaultCardholderName);
                    // A cancel records UserCanceledTransaction, then falls into the empty-token
                    // branch, so the user still sees the manual-entry message.
                    if (userCancelled)
                    {
                        this.TransactionStatus = InternalError.UserCanceledTransaction;
                        manualEntryToken = null;
                    }
                    // A missing or empty token calls HandleChargeError, which sets State to Error
                    // so that PerformCapture stops.
                    if ((manualEntryToken == null) || (string.IsNullOrEmpty(manualEntryToken.ManualEntryToken)))
                    {
                        HandleChargeError("You must enter card data manually on the provided form when choosing\n\"Enter Card Information Manually\".");
                        return EPaymentsBELSAZOClient.Native.Data.ExternalCardTokenInfo.Error();
                    }
                    else
                    {
                        return EPaymentsBELSAZOClient.Native.Data.ExternalCardTokenInfo.FromIManualEntryToken(manualEntryToken);
                    }
                }
                catch (System.Configuration.ConfigurationErrorsException ex)
                {
                    HandleChargeError(ex.Message);
                    return EPaymentsBELSAZOClient.Native.Data.ExternalCardTokenInfo.Error();
                }
            }
            else
            {
                return ExternalCardTokenInfo.Error();
            }
        }

        /// <summary>
        /// Performs the transaction
        /// </summary>
        private void PerformCapture()
        {
            // Taken on the calling thread and used both for the manual-entry form and in the
            // request argument.
            Dispatcher myDispatcher = Dispatcher.CurrentDispatcher;
            var externalTokenInfo = GetExternalTokenInfo(myDispatcher, CaptureCCModel.CardholderAddress, CaptureCCModel.CardholderPostalCode, CaptureCCModel.CardholderName);
            // OnCapture set Processing, so Error here means the manual-entry step failed or was
            // cancelled; nothing is posted and the timeout never starts.
            if (State == ProcessingState.Error)
            {
                return;
            }
            try
            {
                var worker = new BackgroundWorker();

                // Manual entry always posts with the card-not-present device. Device capture uses
                // the selected device, or the default one when none is chosen.
                int deviceId = EPayments.WebAPI.Contracts.FixedDeviceIds.CardNotPresentDevice;
                if (TransactionType == TransactionType.CaptureCC)
                {
                    deviceId = SelectedDevice == null ? EPayments.WebAPI.Contracts.FixedDeviceIds.DefaultDevice : SelectedDevice.DeviceId;
                }
                // Queried on the calling thread before the worker starts, so a WebException here
                // is caught below and reported through HandleChargeErrorWebException.
                var toolkitVersion = GetToolkitVersion(PaymentsClient.DpmsTenantId, CaptureCCModel.DpmsMerchantId, deviceId);

                // Check for updated version of Toolkit
                Version currentVersion = typeof(PaymentsWebClient).Assembly.GetName().Version;
                // The update fields are set only when the server version is newer than this
                // assembly's; for example, 2.1.0 against 2.0.5 sets them, while an equal or older
                // version leaves them as they were. A version string that cannot be parsed throws
                // and ends in HandleChargeError.
                if (new Version(toolkitVersion.VersionNumber) > currentVersion)
                {
                    UpdateAvailable = toolkitVersion.UpdateAvailable;
                    UpdateMessage = toolkitVersion.UpdateMessage;
                }

                // The amount is zero and the transaction IDs are empty. The token, address, postal
                // code and cardholder name come from GetExternalTokenInfo; for device capture,
                // they are whatever its error result holds.
                CaptureArgument arg = new CaptureArgument()
                {
                    Request = new EPayments.WebAPI.Contracts.PostTransactionRequest()
                    {
                        DeviceId = deviceId,
                        TransactionType= TransactionType,
                        TransactionRequestDetail = new TransactionRequestDetail
                        {
                            DpmsTransactionId = string.Empty,
                            TransactionAmount = 0m,
                            GuarantorName = CaptureCCModel.GuarantorName,
                            DpmsGuarantorId = CaptureCCModel.DpmsGuarantorId,
                            DpmsTenantId = PaymentsClient.DpmsTenantId,
                            DpmsMerchantId = Convert.ToInt32(CaptureCCModel.DpmsMerchantId),
                            OriginalDpmsTransactionId = string.Empty,
                            PatientName = CaptureCCModel.PatientName,
                            ExternalToken = externalTokenInfo.Token,
                            IsExternalTokenTemporary = externalTokenInfo.IsTokenTemporary,
                            Address = externalTokenInfo.Address,
                            PostalCode = externalTokenInfo.PostalCode,
                            CardholderName = externalTokenInfo.CardholderName
                        }
                    },
                    Dispatcher = myDispatcher
                };

                // The post runs on a worker thread so the calling thread is not blocked;
                // cancelling relies on the base-class timeout, not on the worker.
                worker.DoWork += Worker_DoWork;
                worker.WorkerSupportsCancellation = false;

                worker.RunWorkerAsync(arg);
            }
            catch (System.Net.WebException ex)
            {
                HandleChargeErrorWebException(ex);
            }
            catch (System.Exception ex)
            {
                HandleChargeError(ex.Message);
            }
        }

        /// <summary>
        /// Runs on the worker thread. A null argument throws before the try block, so that
        /// exception does not reach HandleChargeError.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var arg = (CaptureArgument)e.Argument;
            if (arg == null)
            {
                throw new ArgumentException();
            }
            try
            {
                // Start timeout attempt to cancel request if required by user                
                StartCancellationTimeout();

                // The timeout started just before this is stopped by HandleChargeCompleted or
                // HandleChargeError. The base-class card-present timeout applies to both device
                // and manual capture.
                var response = WebClient.PostTransaction<PostTransactionResult>(arg.Request, CardPresentRequestTimeout);
                // A reply without a transaction ID is reported through the general exception
                // branch below.
                if (!response.LanterixTransactionId.HasValue)
                {
                    throw new Exception("EPayments WebAPI did not return a valid transaction ID");
                }

                OnCaptureCompleted(response);
            }
            catch (System.Net.WebException ex)
            {
                HandleChargeErrorWebException(ex);
            }
            catch (System.Exception ex)
            {
                HandleChargeError(ex.Message);
            }
        }

        /// <summary>
        /// Handles a transaction completion by parsing the results
        /// string which may be a tokenized credit card or the status code
        /// of the processing that was done.
        /// The transaction may or may not be approved.
        /// </summary>
        /// <param name="results"></param>
        protected override void HandleChargeCompleted(ResultsData results, string transactionType)
        {
            // A repeat completion returns before touching the timeout; only the first one sets
            // Complete.
            if (State == ProcessingState.Complete)
            {
                return;
            }
            StopCancellationTimeout();

            State = ProcessingState.Complete;

            // Set before CardUsed, so the notices CardUsed raises read the new result.
            TransactionResultModel = results;
            // A null or empty number gives empty text. Otherwise the vendor and last four
            // characters are shown; for example, vendor "V" with number "4000123412341234" gives
            // "V - *1234".
            CardUsed = TransactionResultModel.CardNumber == null
                ? ""
                : (string.IsNullOrEmpty(TransactionResultModel.CardNumber)
                    ? ""
                    : TransactionResultModel.Vendor + " - *" + TransactionResultModel.CardNumber.Substring(TransactionResultModel.CardNumber.Length - 4));

            // On success, only TokenId is notified and the status set. Otherwise the base-class
            // HandleResponseError processes the result.
            if (IsSuccess)
            {
                RaisePropertyChanged("TokenId");
                this.TransactionStatus = InternalError.Success;
            }
            else
            {
                HandleResponseError(TransactionResultModel);
            }
        }

        /// <summary>
        /// Used by PerformCapture and the worker. It takes the server's message and native status
        /// from the web error, stores the status first, then shows the message.
        /// </summary>
        private void HandleChargeErrorWebException(System.Net.WebException ex)
        {
            WebUtils utils = new WebUtils();
            string message = utils.WebErrorResponseMessage(ex);
            this.TransactionStatus = utils.GetNativeStatusFromWebErrorResponse(ex);
            HandleChargeError(message);
        }

        /// <summary>
        /// Stops the cancellation timeout and sets State to Error before choosing the message.
        /// </summary>
        protected override void HandleChargeError(string errorMessage)
        {
            // Stop the timeout for request cancellation
            StopCancellationTimeout();


            State = ProcessingState.Error;

            // The match is case-insensitive, so "The remote server returned an error: (500)" is
            // replaced by a hint naming both configured service addresses. Other messages are
            // shown as given.
            if (errorMessage.Contains("Value cannot be null", StringComparison.OrdinalIgnoreCase) ||
                errorMessage.Contains("remote server returned an error", StringComparison.OrdinalIgnoreCase))
            {
                this.ErrorMessage = "Error: Please check configuration setup for Authentication Service: "
                    + WebClient.AuthenticationAddress + ", and Epayments Service: " + WebClient.BaseAddress;
            }
            else
            {
                this.ErrorMessage = errorMessage;
            }

        }

        public string MerchantName
        {
            get { return this.merchantName; }
            set
            {
                this.merchantName = value;
                RaisePropertyChanged("MerchantName");
            }
        }


        /// <summary>
        /// Carries the request and the calling thread's dispatcher into the worker; Worker_DoWork
        /// reads only Request.
        /// </summary>
        private class CaptureArgument
        {
            public EPayments.WebAPI.Contracts.PostTransactionRequest Request { get; set; }

            public System.Windows.Threading.Dispatcher Dispatcher;
        }
    }
}
