/*
 * Runs the undo (void or refund) of an earlier card transaction and shows its progress to a bound
 * view through State and display properties. The constructor formats the amount, reads the receipt
 * timeout and starts InitAsync without awaiting it. InitAsync loads the original transaction and
 * its region, checks the new transaction ID, optionally loads devices, then moves State to
 * ChoosingOptions. Submitting builds a PostTransactionRequest and posts it on a BackgroundWorker,
 * and the response lands in HandleUndoChargeCompleted or HandleChargeError. Printing a receipt on
 * a device follows the same worker pattern, with its own Printing and PrintingComplete states.
 */
using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient.Native.Data;
using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using EPaymentsBELSAZOClient.Utilities;
using System.ComponentModel;
using System.Windows.Data;

namespace EPaymentsBELSAZOClient.ViewModels
{
    /// <summary>
    /// WebClient, State, ShowDeviceList, SelectedDevice, DeviceList, TransactionStatus,
    /// SubmitCommand and the cancellation timeout methods are inherited from
    /// EPaymentsTransactionViewModelBase.
    /// </summary>
    public class UndoChargeViewModel : EPaymentsTransactionViewModelBase
    {
        /// <summary>
        /// Amount is divided by 100 both for display and for the posted request, so 1250 becomes
        /// 12.50. A value of 0 means no amount was passed, and the original transaction's amount is
        /// shown instead.
        /// </summary>
        private UndoChargePayment UndoChargePayment { get; set; }
        /// <summary>
        /// Starts as an empty object so the display getters can read it before InitAsync runs.
        /// QueryUndoTransactionInfo replaces it with the original transaction, and a successful
        /// undo overwrites its vendor and card fields.
        /// </summary>
        private DpmsTransactionQueryResult UndoTransactionInfo;
        Region UndoTransactionRegion;

        private string printingCompleteMessage;
        private string undoChargeAmount;
        private string resultMessage;
        private string errorMessage;
        private string undoTransactionType;
        /// <summary>
        /// Starts as an empty ResultsData, so UndoRequestSuccessResult reads a null Response, and
        /// so gives false, until a result arrives.
        /// </summary>
        private ResultsData transactionResult;
		
		public DelegateCommand UndoChargePaymentCommand { get; set; }

        public ICommand PrintReceiptCommand { get; set; }
        private PrintReceiptRequest PrintReceiptRequest { get; set; }
        /// <summary>
        /// Milliseconds given to PostPrintReceiptOnDevice; set once in the constructor.
        /// </summary>
        private int PrintReceiptOnDeviceTimeout { get; set; }

        /// <summary>
        /// Holds the card-not-present device until PerformUndoCharge picks one; receipt printing
        /// uses whatever value is stored here at that time.
        /// </summary>
        private int deviceId = FixedDeviceIds.CardNotPresentDevice;
        private bool _isDebitTransaction;
        private string regionCountry;

        public UndoChargeViewModel(UndoChargePayment undoChargePaymentInfo, PrintReceiptRequest printReceiptRequest)
        {
            transactionResult = new ResultsData();
            this.UndoChargePayment = undoChargePaymentInfo;
            // Clears UndoAction on the passed payment object, so the UndoAction property reads as
            // an empty string.
            this.UndoChargePayment.UndoAction = string.Empty;

            // Zero leaves the amount text blank, and QueryUndoTransactionInfo later fills it from
            // the original transaction. Any other value, such as 1250, becomes 12.50 in the
            // current culture's currency format.
            if(this.UndoChargePayment.Amount == 0)
            {
                this.UndoChargeAmount = string.Empty;
            }
            else
            {
                this.UndoChargeAmount = (this.UndoChargePayment.Amount/100.00).ToString("C");
            }

            this.PrintReceiptRequest = printReceiptRequest;

            UndoTransactionInfo = new DpmsTransactionQueryResult();

            UndoChargePaymentCommand = new DelegateCommand(OnUndoChargePayment);
            // The inherited SubmitCommand points at the same command, so either binding starts the
            // undo.
            SubmitCommand = UndoChargePaymentCommand;
            PrintReceiptCommand = new DelegateCommand(OnPrintReceiptOnDevice, OnCanPrintReceiptOnDevice);
            int defaultReceiptTimeOutMilliseconds = 240000;
            int receiptTimeOutFromConfig;
            // A missing key yields null through ?., and TryParse then fails, as it does for any
            // non-integer text. Both cases fall back to 240000 ms, which is four minutes.
            if (int.TryParse(System.Configuration.ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings["PrintReceiptOnDeviceTimeout"]?.Value, out receiptTimeOutFromConfig))
            {
                // if the setting is successfully read, assign it.
                PrintReceiptOnDeviceTimeout = receiptTimeOutFromConfig;
            }
            else
            {
                //Else, assign it to the default value
                PrintReceiptOnDeviceTimeout = defaultReceiptTimeOutMilliseconds;
            }

            DisplayProgressMessage = "Initializing...";
            State = ProcessingState.Initializing;
            // The task is discarded. The code before InitAsync's first pending await runs inside
            // this constructor, and InitAsync catches its own exceptions into State and
            // ErrorMessage, so failures surface there rather than through the task.
            _ = InitAsync();
        }

        private async Task InitAsync()
        {
            try
            {
                //Get the RegionID for the transaction, can't add extra functionality to the selectdevice page as its used for all types of transactions
                QueryUndoTransactionInfo();
                // The region lookup needs the merchant and tenant IDs and the debit flag from the
                // original transaction, so it must run after QueryUndoTransactionInfo.
                await QueryRegionForUndoTransactionAsync();

                // A false answer rejects the new DpmsTransactionId before anything is posted.
                // HandleChargeError sets State to Error and TransactionStatus is set after it; the
                // message is shown unchanged because it matches neither configuration phrase.
                if (!this.WebClient.QueryValidDpmsTransactionId(this.UndoChargePayment.DpmsTransactionId, PaymentsClient.DpmsTenantId))
                {
                    HandleChargeError("DpmsTransactionId is duplicated cannot continue.\r\nPlease click Finish and try again.");
                    TransactionStatus = (int)EPaymentsBELSAZOClient.Native.Data.TransactionStatus.TransactionError;
                    return;
                }

                if (ShowDeviceList)
                {
                    // Registers DeviceList with the static _lock so WPF accepts changes to the
                    // bound collection from non-UI threads during the device query. That query
                    // uses the original transaction's tenant and merchant and
                    // PaymentsClient.DeviceId.
                    BindingOperations.EnableCollectionSynchronization(DeviceList, _lock);
                    await QueryDeviceInfoByMerchant(UndoTransactionInfo.DpmsTenantId, UndoTransactionInfo.DpmsMerchantId, PaymentsClient.DeviceId);
                }

                DisplayProgressMessage = "Processing...";
                UpdateUI();
                // State changes last, after UpdateUI has announced the loaded values, so the
                // options appear together with their data.
                State = ProcessingState.ChoosingOptions;
            }
            catch (WebException e)
            {
                // Web errors also set TransactionStatus from the response. Other errors, such as
                // the original transaction not being found, only set the message.
                HandleUndoChargeErrorWebException(e);
            }
            catch (Exception e)
            {
                HandleChargeError(e.Message);
            }
        }

        /// <summary>
        /// Most of these getters read UndoTransactionInfo, UndoChargePayment or TransactionResult
        /// and have no setters, so their changes must be announced by hand after those objects
        /// change.
        /// </summary>
        private void UpdateUI()
        {
            RaisePropertyChanged("UndoTransactionType");
            RaisePropertyChanged("UndoChargeAmount");
            RaisePropertyChanged("PatientName");
            RaisePropertyChanged("ResponsibleParty");
            RaisePropertyChanged("MerchantName");
            RaisePropertyChanged("PaymentMethod");
            RaisePropertyChanged("CardHolder");
            RaisePropertyChanged("CardNumber");
        }

        private void QueryUndoTransactionInfo()
        {
            // Fetches the original transaction by OriginalDpmsTransactionId; a null result ends
            // initialization through the exception below.
            UndoTransactionInfo = this.WebClient.GetTransaction(this.UndoChargePayment.OriginalDpmsTransactionId, PaymentsClient.DpmsTenantId.ToString());
            if (UndoTransactionInfo != null)
            {
                // A transaction without an ExternalTokenId counts as debit, and outside GB this
                // flag decides ShowDeviceList.
                this.IsDebitTransaction = UndoTransactionInfo.ExternalTokenId == null;
                this.RaisePropertyChanged("IsDebitTransaction");
                // Every "CC" is removed, so "UndoCC" would show as "Undo"; a null type stays null.
                this.UndoTransactionType = UndoTransactionInfo.TransactionType?.Replace("CC", "");
                RaisePropertyChanged("UndoTransactionType");
                if (String.IsNullOrEmpty(UndoChargeAmount))
                {
                    // Runs only when no amount was passed. It takes the authorized amount, or the
                    // transaction amount if that is null, and adds any authorized surcharge, with
                    // no division by 100. So 50.00 plus a 1.50 surcharge shows as 51.50 in
                    // currency format, and if both amounts are null the text stays null.
                    this.UndoChargeAmount = ((UndoTransactionInfo.AmountAuthorized ?? UndoTransactionInfo.TransactionAmount) + (UndoTransactionInfo.SurchargeAmountAuthorized ?? 0))?.ToString("C");
                }
            }
            else
            {
                // InitAsync's general handler catches this and shows its text as the error
                // message.
                throw new Exception("Error: Unable to void or refund: Original transaction not found.");
            }
        }

        private async Task QueryRegionForUndoTransactionAsync()
        {
            var regionResult = await QueryRegionForTransactionAsync(UndoTransactionInfo.DpmsMerchantId, UndoTransactionInfo.DpmsTenantId);
            // The RegionCountry setter also announces IsUK and DeviceSelectable.
            RegionCountry = regionResult.CountryCode;
            // Region 4 always shows the device list and reformats a passed amount in pounds; with
            // none passed, the amount above from the original transaction stays.
            if (regionResult.RegionId == (int)Region.GB)
            {
                this.ShowDeviceList = true;
                var culture = new System.Globalization.CultureInfo("en-GB");

                if (this.UndoChargePayment.Amount != 0)
                {
                    // With the en-GB culture, 1250 shows as £12.50 whatever the machine's culture
                    // is.
                    this.UndoChargeAmount = (this.UndoChargePayment.Amount / 100.0).ToString("C", culture);
                }
            }
            else
            {
                // Outside GB, devices are offered only for debit transactions, which relies on
                // IsDebitTransaction already being set.
                this.ShowDeviceList = this.IsDebitTransaction;
            }
        }

        private void OnUndoChargePayment(object obj)
        {
            // State moves to Processing before the request is built, so the progress message shows
            // while it is prepared.
            State = ProcessingState.Processing;
            PerformUndoCharge();
        }

        #region UndoChargeRequest

        private void PerformUndoCharge()
        {
            // Captured on the calling thread and passed to the worker in UndoChargeArgument.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            try
            {
                // When the device list is shown, a device must be selected: a null SelectedDevice
                // throws here and the catch below reports it. Otherwise the card-not-present
                // device is used.
                if(ShowDeviceList)
                {
                    this.DeviceId = this.SelectedDevice.DeviceId;
                }
                else
                {
                    this.DeviceId = FixedDeviceIds.CardNotPresentDevice;
                }

                var versionResult = this.GetToolkitVersion(PaymentsClient.DpmsTenantId, UndoTransactionInfo.DpmsMerchantId, this.DeviceId);
                var clientVersion = Assembly.GetAssembly(typeof(PaymentsWebClient)).GetName().Version;
                if (new Version(versionResult.VersionNumber) > clientVersion)
                {
                    UpdateAvailable = versionResult.UpdateAvailable;
                    UpdateMessage = versionResult.UpdateMessage;
                }

                // Casting to decimal before dividing keeps the amount exact, so 1250 posts as
                // 12.50. Guarantor and merchant come from the original transaction, the patient
                // name from the passed payment, and the tenant from PaymentsClient.
                var undoChargeRequest = new PostTransactionRequest()
                {
                    DeviceId = this.DeviceId,
                    TransactionType = TransactionType.UndoCC,
                    TransactionRequestDetail =
                            new TransactionRequestDetail
                            {
                                DpmsTransactionId = this.UndoChargePayment.DpmsTransactionId,
                                TransactionAmount = (decimal)(this.UndoChargePayment.Amount) / 100,                                
                                GuarantorName = this.UndoTransactionInfo.GuarantorName,
                                DpmsGuarantorId = this.UndoTransactionInfo.DpmsGuarantorId,
                                DpmsTenantId = PaymentsClient.DpmsTenantId,
                                DpmsMerchantId = this.UndoTransactionInfo.DpmsMerchantId,
                                OriginalDpmsTransactionId = this.UndoChargePayment.OriginalDpmsTransactionId,
                                PatientName = this.UndoChargePayment.PatientName
                            }
                };

                var argument = new UndoChargeArgument()
                {
                    Request = undoChargeRequest,
                    Dispatcher = dispatcher
                };

                // The post blocks, so it runs on a BackgroundWorker thread. No completion handler
                // is attached; Worker_DoWork applies the result or error itself from that thread.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += Worker_DoWork;
                worker.WorkerSupportsCancellation = false;
                worker.RunWorkerAsync(argument);
            }
            catch (WebException webEx)
            {
                HandleUndoChargeErrorWebException(webEx);
            }
            catch (Exception e)
            {
                HandleChargeError(e.Message);
            }
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            UndoChargeArgument arg = e.Argument as UndoChargeArgument;
            if (arg == null)
            {
                throw new ArgumentException();
            }

            try
            {
                // Waits up to CardPresentRequestTimeout for the service; a response without a
                // LanterixTransactionId is treated as a failure.
                PostTransactionResult postTransactionResult = this.WebClient.PostUndoTransaction<PostTransactionResult>(arg.Request,this.CardPresentRequestTimeout);

                if (postTransactionResult.LanterixTransactionId == null)
                {
                    throw new Exception("EPayments WebAPI did not return a valid transaction ID");
                }

                // The cancellation timeout starts before completion is handled, and
                // HandleUndoChargeCompleted stops it again. It keeps running only when completion
                // is skipped, that is, when State is Canceling or already Complete.
                StartCancellationTimeout();
                OnUndoChargeCompleted(postTransactionResult);
            }
            catch (WebException webEx)
            {
                HandleUndoChargeErrorWebException(webEx);
            }
            catch (Exception ex)
            {
                HandleChargeError(ex.Message);
            }
        }

        private void OnUndoChargeCompleted(PostTransactionResult postTransactionResult)
        {
            // A result that arrives after cancellation has begun is dropped.
            if (State != ProcessingState.Canceling)
            {

                // Maps the service result field by field; TransactionType comes from the nested
                // UndoTransactionInfo and is null when that is absent.
                var result = new ExtendedTransactionResponse
                {
                    TransactionType = postTransactionResult.UndoTransactionInfo?.UndoTransactionType,
                    AccountNumber = postTransactionResult.AccountNumber,
                    Amount = postTransactionResult.Amount,
                    AuthCode = postTransactionResult.AuthCode,
                    CardHolder = postTransactionResult.CardHolder,
                    CardNumber = postTransactionResult.CardNumber,
                    LanterixTransactionId = postTransactionResult.LanterixTransactionId.ToString(),
                    ExpirationDate = postTransactionResult.ExpirationDate,
                    Response = postTransactionResult.ResponseStatus,
                    ResponseCode = postTransactionResult.ResponseCode.ToString(),
                    ResponseText = postTransactionResult.ResponseText,
                    ExternalToken = postTransactionResult.ExternalTokenId,
                    TransactionId = postTransactionResult.TransactionId,
                    Vendor = postTransactionResult.CardType,
					PartialPayment = postTransactionResult.PartialPayment,
                    CountryCode = postTransactionResult.CountryCode,
                    Language = postTransactionResult.Language
                };

                HandleUndoChargeCompleted(result);
            }
        }

        private void OnError(object sender, Exception e)
        {
            if (State != ProcessingState.Canceling)
            {
                HandleChargeError(e.Message);
            }
        }

        /// <summary>
        /// Copies every non-null public property of results, read from its runtime type, onto a new
        /// response, so each such property must also exist on ExtendedTransactionResponse. Null
        /// values leave the initializer's values, including transactionType, in place, while a
        /// non-null copied value replaces them.
        /// </summary>
        protected override void HandleChargeCompleted(ResultsData results, string transactionType)
        {
            var result = new ExtendedTransactionResponse
            {
                TransactionType = transactionType
            };
            foreach (PropertyInfo property in results.GetType().GetProperties())
            {
                object value = property.GetValue(results, null);
                if (value != null)
                {
                    property.SetValue(result, value);
                }
            }

            HandleUndoChargeCompleted(result);
        }

        private void HandleUndoChargeCompleted(ExtendedTransactionResponse result)
        {
            // A second completion is ignored, so State, messages and the result are set only once
            // per undo.
            if(State == ProcessingState.Complete)
            {
                return;
            }
            StopCancellationTimeout();
            State = ProcessingState.Complete;
            // TransactionResult is set before UndoRequestSuccessResult is read, because that check
            // looks at TransactionResult.Response.
            this.TransactionResult = result;       
            UndoTransactionType = result.TransactionType?.Replace("CC", "");
            if (this.UndoRequestSuccessResult)
            {
                ResultMessage = UndoTransactionType + " Successfully Completed!";
                TransactionStatus = (int)EPaymentsBELSAZOClient.Native.Data.TransactionStatus.OK;
                // Copying the card details into UndoTransactionInfo makes PaymentMethod,
                // CardHolder and CardNumber show the undo's card, and UpdateUI below announces
                // them.
                UndoTransactionInfo.Vendor = result.Vendor;
                this.UndoTransactionInfo.CardHolder = result.CardHolder;
                this.UndoTransactionInfo.CardNumber = result.CardNumber;
            }
            else
            {
                // TransactionStatus is left unchanged on this failure path.
                ResultMessage = "Failure: " + result.ResponseText;
            }

            UpdateUI();
        }

        private void HandleUndoChargeErrorWebException(WebException webEx)
        {
            var webUtils = new WebUtils();
            string message = webUtils.WebErrorResponseMessage(webEx);

            // The native status is set before the message, so both describe the same response.
            TransactionStatus = webUtils.GetNativeStatusFromWebErrorResponse(webEx);
            HandleChargeError(message);
        }

        protected override void HandleChargeError(string errorMessage)
        {
            State = ProcessingState.Error;
            // Messages containing either phrase in any letter case, such as "The remote server
            // returned an error: (404)", are replaced with a hint naming both service addresses.
            // Any other text, including null, is shown as it is, since Contains gives false for a
            // null source.
            if (errorMessage.Contains("Value cannot be null", StringComparison.OrdinalIgnoreCase) ||
                errorMessage.Contains("remote server returned an error", StringComparison.OrdinalIgnoreCase))
            {
                ErrorMessage = $"Error: Please check configuration setup for Authentication Service: {this.WebClient.AuthenticationAddress}, and Epayments Service: {this.WebClient.BaseAddress}";
            }
            else
            {
                ErrorMessage= errorMessage;
            }
        }

        #endregion

        #region PrintReceiptOnDevice
        private void OnPrintReceiptOnDevice(object param)
        {
            // The Printing state keeps IsDisplayingProgressMessage true while the device waits for
            // input.
            DisplayProgressMessage = "Waiting for Selection on Device";
            State = ProcessingState.Printing;
            PerformPrintReceiptOnDevice();
        }

        private bool OnCanPrintReceiptOnDevice(object param)
        {
            return true;
        }

        private void PerformPrintReceiptOnDevice()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            try
            {
                // DeviceId is the one chosen by PerformUndoCharge, or card-not-present if no undo
                // was posted.
                var argument = new PrintReceiptOnDeviceArgument()
                {
                    Request = this.PrintReceiptRequest,
                    DeviceId = this.DeviceId,
                    Dispatcher = dispatcher
                };

                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += Worker_DoWorkPrintReceiptOnDevice;
                worker.WorkerSupportsCancellation = false;
                worker.RunWorkerAsync(argument);
            }
            catch (WebException webEx)
            {
                HandlePrintReceiptOnDeviceWebException(webEx);
            }
            catch (Exception e)
            {
                HandlePrintReceiptOnDeviceError(e.Message);
            }
        }

        private void Worker_DoWorkPrintReceiptOnDevice(object sender, DoWorkEventArgs e)
        {
            PrintReceiptOnDeviceArgument arg = e.Argument as PrintReceiptOnDeviceArgument;
            if (arg == null)
            {
                throw new ArgumentException();
            }

            try
            {
                // Waits up to PrintReceiptOnDeviceTimeout milliseconds for the device's answer.
                PrintReceiptResponse printReceiptResponse = this.WebClient.PostPrintReceiptOnDevice(arg.DeviceId, arg.Request, this.PrintReceiptOnDeviceTimeout);
                OnPrintReceiptOnDeviceCompleted(printReceiptResponse);
           }
            catch (WebException webEx)
            {
                HandlePrintReceiptOnDeviceWebException(webEx);
            }
            catch (Exception ex)
            {
                HandlePrintReceiptOnDeviceError(ex.Message);
            }
        }

        private void OnPrintReceiptOnDeviceCompleted(PrintReceiptResponse printReceiptResponse)
        {
            // A print result that arrives after cancellation has begun is dropped.
            if (State != ProcessingState.Canceling)
            {
                var result = new ExtendedTransactionResponse
                {
                    Response = printReceiptResponse.Status,
                    ResponseText = printReceiptResponse.Message,
                    IsSuccessful = printReceiptResponse.IsSuccessful
                };

                HandlePrintReceiptOnDeviceCompleted(result);
            }
        }

        private void HandlePrintReceiptOnDeviceCompleted(ExtendedTransactionResponse result)
        {
            // Repeated completions are ignored.
            if (State == ProcessingState.PrintingComplete)
            {
                return;
            }

            State = ProcessingState.PrintingComplete;

            if (result.IsSuccessful)
            {
                // The device can report success together with an ERROR job status; in that case
                // its message is shown instead of the standard success text.
                if (result.Response.Equals(EPayments.Contracts.Payments.PrintJobStatusModel.PrintJobStatus.ERROR.ToString()))
                {
                    PrintingCompleteMessage = result.ResponseText;
                }
                else
                {
                    PrintingCompleteMessage = ToolkitMessages.Receipt.ReceiptSuccessful;
                }
            }
            else
            {
                // A blank or whitespace ResponseText falls back to the standard receipt error
                // text.
                string errorMessage = string.IsNullOrWhiteSpace(result.ResponseText) ? ToolkitMessages.Receipt.ReceiptError : result.ResponseText;
                HandlePrintReceiptOnDeviceError(errorMessage);
            }
        }

        private void HandlePrintReceiptOnDeviceWebException(WebException webEx)
        {
            var webUtils = new WebUtils();
            string message = webUtils.WebErrorResponseMessage(webEx);

            HandlePrintReceiptOnDeviceError(message);
        }

        /// <summary>
        /// Unlike HandleChargeError, this sets the message exactly as given, with no configuration
        /// hint, and TransactionStatus stays as it was.
        /// </summary>
        protected void HandlePrintReceiptOnDeviceError(string errorMessage)
        {
            State = ProcessingState.Error;
            ErrorMessage = errorMessage;
        }
        #endregion

        #region display properties

        public string PrintingCompleteMessage {
            get { return printingCompleteMessage; }
            set
            {
                // Raises a notification on every set, even when the value is unchanged.
                this.printingCompleteMessage = value;
                RaisePropertyChanged("PrintingCompleteMessage");
            }
        }

        /// <summary>
        /// Computed from State, with no field of its own.
        /// </summary>
        public bool IsPrinting
        {
            get { return State == ProcessingState.Printing; }
        }

        public bool IsPrintingComplete
        {
            get { return State == ProcessingState.PrintingComplete; }
        }


        public string Title
        {
            get { return "Payment Manager"; }
        }

        public string PatientName
        {
            get { return this.UndoChargePayment.PatientName; }
        }

        public string UndoChargeAmount
        {
            get { return undoChargeAmount; }
            set
            {
                undoChargeAmount = value;
                RaisePropertyChanged("UndoChargeAmount");
            }
        }

        public string ResponsibleParty
        {
            get { return UndoTransactionInfo.GuarantorName; }
        }

        public string MerchantName
        {
            get { return UndoTransactionInfo.DpmsMerchantName; }
        }

        /// <summary>
        /// A Vendor of V and a CardNumber of 1234 give "V - *1234".
        /// </summary>
        public string PaymentMethod
        {
            get { return $"{UndoTransactionInfo.Vendor} - *{UndoTransactionInfo.CardNumber}"; }
        }

        public string UndoAction
        {
            get { return this.UndoChargePayment.UndoAction; }
        }

        public string ResultMessage
        {
            get { return resultMessage; }
            set
            {
                resultMessage = value;
                RaisePropertyChanged("ResultMessage");
            }
        }

        public bool IsDisplayingProgressMessage
        {
            get
            {
                // True in these four in-progress states; ChoosingOptions, Complete,
                // PrintingComplete and Error all give false.
                return 
                    State == ProcessingState.Processing
                    || State == ProcessingState.Initializing
                    || State == ProcessingState.Canceling
                    || State == ProcessingState.Printing;
            }
        }

        public bool IsChoosingOptions
        {
            get { return State == ProcessingState.ChoosingOptions; }
        }

        public bool IsComplete
        {
            get { return State == ProcessingState.Complete; }
        }

        public bool IsCompleteUK
        {
            get { return State == ProcessingState.Complete && IsUK; }
        }
        public bool IsError
        {
            get { return State == ProcessingState.Error; }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                // Raises a notification only when the value changes, unlike the other message
                // setters in this class.
                if (errorMessage != value)
                {
                    errorMessage = value;
                    RaisePropertyChanged("ErrorMessage");
                }
            }
        }

        public string UndoTransactionType
        {
            get { return undoTransactionType; }
            set
            {
                undoTransactionType = value;
                RaisePropertyChanged("UndoTransactionType");
            }
        }

        public string CardHolder
        {
            get
            {
                return this.UndoTransactionInfo.CardHolder;
            }
        }

        public string CardNumber
        {
            get
            {
                return this.UndoTransactionInfo.CardNumber;
            }
        }

        public string CardExpiration
        {
            get { return this.UndoTransactionInfo.CardExpiration; }
        }

        public bool UndoRequestSuccessResult
        {
            get
            {
                // Success means Response contains "Approved" or "Voided" anywhere, or equals
                // "SUCCESS", all ignoring case. So "Partially Approved" passes, "SUCCESSFUL" does
                // not, and a null or empty Response fails.
                return (!string.IsNullOrEmpty(this.TransactionResult.Response) && (this.TransactionResult.Response.Contains("Approved", StringComparison.OrdinalIgnoreCase) || this.TransactionResult.Response.Contains("Voided", StringComparison.OrdinalIgnoreCase) || this.TransactionResult.Response.Equals("SUCCESS", StringComparison.OrdinalIgnoreCase)));
            }
        }

        public bool UndoRequestFailureResult
        {
            get
            {
                return !this.UndoRequestSuccessResult;
            }
        }

        public ResultsData TransactionResult
        {
            get
            {
                return transactionResult;
            }
            set
            {
                transactionResult = value;
                // Announces the result flags and the card fields that are shown alongside the
                // result.
                RaisePropertyChanged("CardHolder");
                RaisePropertyChanged("CardNumber");
                RaisePropertyChanged("UndoRequestSuccessResult");
                RaisePropertyChanged("UndoRequestFailureResult");
            }
        }

        /// <summary>
        /// Set without a change notification; only the undo request, the version check and the
        /// print request read it.
        /// </summary>
        public int DeviceId
        {
            get
            {
                return deviceId;
            }
            set
            {
                deviceId = value;
            }
        }

        /// <summary>
        /// Check to See if it was a debit card transaction
        /// </summary>
        public bool IsDebitTransaction
        {
            get { return _isDebitTransaction; }
            set
            {
                _isDebitTransaction = value;
                RaisePropertyChanged("IsDebitTransaction");
            }
        }

        /// <summary>
        /// CHECKS if we are UK or its a debit card
        /// </summary>
        public bool DeviceSelectable
        {
            get
            {
                // In GB a device can be chosen whenever options are shown; elsewhere only debit
                // transactions allow it.
                if (IsUK)
                {
                    return State == ProcessingState.ChoosingOptions;
                }
                else
                {
                    return State == ProcessingState.ChoosingOptions && IsDebitTransaction;
                }

            }
        }

        public string RegionCountry
        {
            get
            {
                return regionCountry;
            }
            set
            {
                regionCountry = value;
                RaisePropertyChanged("RegionCountry");
                RaisePropertyChanged("IsUK");
                RaisePropertyChanged("DeviceSelectable");
            }
        }

        public bool IsUK
        {
            get
            {
                // Compares with the enum name "GB" case-sensitively; a null RegionCountry gives
                // false.
                return RegionCountry == Region.GB.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Static, so every instance shares one lock for DeviceList synchronization.
        /// </summary>
        private static Object _lock = new Object();

        #region Background Thread Arguments
        /// <summary>
        /// Carries the request and the caller's dispatcher to Worker_DoWork.
        /// </summary>
        private class UndoChargeArgument
        {
            public Dispatcher Dispatcher;
            public PostTransactionRequest Request { get; set; }
        }

        /// <summary>
        /// Carries the print request and the chosen device to Worker_DoWorkPrintReceiptOnDevice.
        /// </summary>
        private class PrintReceiptOnDeviceArgument
        {
            public Dispatcher Dispatcher;
            public PrintReceiptRequest Request { get; set; }
            public int DeviceId { get; set; }
        }
        #endregion
    }
}
