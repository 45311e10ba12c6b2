/*
 * Runs a manual ACH charge for a WPF view. The constructor sets up commands and a blank result,
 * then starts Init, which looks up the merchant and checks the transaction id before moving State
 * to ChoosingOptions. The charge command builds a PostTransactionRequest from the Charge model and
 * the ACH details, then posts it on a BackgroundWorker thread. The reply is copied into a
 * ResultsData and passed to HandleChargeCompleted or HandleChargeError, which set State,
 * ErrorMessage and TransactionStatus. The display properties read TransactionResultModel and
 * ChargeModel, so replacing the result refreshes them.
 */
using EPayments.Contracts.Payments;
using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient.Models;
using EPaymentsBELSAZOClient.Native.Data;
using EPaymentsBELSAZOClient.Utilities;
using log4net;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace EPaymentsBELSAZOClient.ViewModels
{
    /// <summary>
    /// View Model for Processing ACH Payment
    /// </summary>
    public class ChargeACHViewModel : EPaymentsTransactionViewModelBase
    {
        /// <summary>
        /// Used only to log the cents conversion in HandleChargeCompleted.
        /// </summary>
        private static ILog logger = LogManager.GetLogger("ChargeACHViewModel");

        /// <summary>
        /// Filled by QueryMerchantInfo on a thread-pool thread; only its merchant name is read
        /// afterwards.
        /// </summary>
        private EPayments.WebAPI.Contracts.MerchantResult MerchantInfo;
        public Charge ChargeModel { get; set; }

        private EPayments.WebAPI.Contracts.ResultsData transactionResult;
        /// <summary>
        /// The check compares references, so assigning the same instance raises nothing. A new
        /// instance raises change events for every property computed from the result, because those
        /// properties have no setters of their own.
        /// </summary>
        public EPayments.WebAPI.Contracts.ResultsData TransactionResultModel
        {
            get
            {
                return transactionResult;
            }
            set
            {
                if (transactionResult != value)
                {
                    transactionResult = value;
                    RaisePropertyChanged("ResultMessage");
                    RaisePropertyChanged("AuthNumber");
                    RaisePropertyChanged("IsSuccess");
                    RaisePropertyChanged("IsFailure");
                    RaisePropertyChanged("PaymentMethod");
                    RaisePropertyChanged("AccountHolder");
                }
            }
        }


        public string Title
        {
            get
            {
                return "Payment Manager";
            }
        }
        /// <summary>
        /// Gives the view an empty string instead of null. TransactionResultModel is never null
        /// here because the constructor assigns a blank one.
        /// </summary>
        public string AccountHolder
        {
            get
            {
                if (TransactionResultModel.CardHolder != null)
                {
                    return TransactionResultModel.CardHolder;
                }
                else
                {
                    return "";
                }
            }
        }
        private string achUsed;
        public string ACHUsed
        {
            get
            {
                return achUsed;
            }
            set
            {
                achUsed = value;
                RaisePropertyChanged("ACHUsed");
            }
        }
        public string PatientName
        {
            get
            {
                return ChargeModel.PatientName;
            }
        }
        public string ResponsibleParty
        {
            get
            {
                return ChargeModel.GuarantorName;
            }
        }
        /// <summary>
        /// ChargeModel.Amount is in cents and is shown as currency in the current culture. For
        /// example, 12345 becomes 123.45 before it is formatted.
        /// </summary>
        public string Amount
        {
            get
            {
                return (ChargeModel.Amount / 100d).ToString("C");
            }
        }
        private string charging;
        public string Charging
        {
            get
            {
                return charging;
            }
            set
            {
                charging = value;
                RaisePropertyChanged("Charging");
            }
        }
        private string errorMessage;
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                if (errorMessage != value)
                {
                    errorMessage = value;
                    RaisePropertyChanged("ErrorMessage");
                }
            }
        }

        /// <summary>
        /// A case-insensitive substring match, so a response such as "Payment Approved" counts as
        /// success. A null or empty Response, as in the blank result set by the constructor, reads
        /// as not successful.
        /// </summary>
        public bool IsSuccess
        {
            get
            {
                return (!string.IsNullOrEmpty(TransactionResultModel.Response)
                    &&
                    (TransactionResultModel.Response.Contains("Approved", StringComparison.OrdinalIgnoreCase) ||
                    TransactionResultModel.Response.Contains("Created", StringComparison.OrdinalIgnoreCase) ||
                    TransactionResultModel.Response.Contains("Submitted", StringComparison.OrdinalIgnoreCase))
                    );
            }
        }

        /// <summary>
        /// This is also true before any charge has completed, because the blank initial result is
        /// not a success.
        /// </summary>
        public bool IsFailure
        {
            get
            {
                return (!IsSuccess);
            }
        }

        /// <summary>
        /// An empty ResponseText returns "" before the codes are checked. Code "100" gives a fixed
        /// success text and "200" a fixed decline text. Any other code shows the raw ResponseText.
        /// </summary>
        public string ResultMessage
        {
            get
            {
                if (string.IsNullOrEmpty(TransactionResultModel.ResponseText))
                {
                    return "";
                }

                if (TransactionResultModel.ResponseCode.Equals("100", StringComparison.OrdinalIgnoreCase))
                {
                    return "Payment Successfully Completed!";
                }
                if (TransactionResultModel.ResponseCode.Equals("200", StringComparison.OrdinalIgnoreCase))
                {
                    return "Payment Declined";
                }
                return TransactionResultModel.ResponseText;
            }
        }
        public string AuthNumber
        {
            get
            {
                return TransactionResultModel.AuthCode;
            }
        }
        public bool IsChoosingOptions
        {
            get
            {
                return State == ProcessingState.ChoosingOptions;
            }
        }
        /// <summary>
        /// Initializing and Canceling count as processing too, so the busy view stays up during
        /// startup and during a cancel.
        /// </summary>
        public bool IsProcessing
        {
            get
            {
                return (State == ProcessingState.Processing || State == ProcessingState.Initializing
                    || State == ProcessingState.Canceling);
            }
        }
        public bool IsComplete
        {
            get
            {
                return State == ProcessingState.Complete;
            }
        }
        public bool IsError
        {
            get
            {
                return State == ProcessingState.Error;
            }
        }
        public DelegateCommand ChargeCommand { get; set; }


        /// <summary>
        /// The order matters. Collection synchronization and the blank result are set up before
        /// Init starts, so bindings and device-list access work while startup is still running.
        /// </summary>
        public ChargeACHViewModel(Charge model)
        {
            TransactionType = TransactionType.SaleManualACH;

            // Sets a lock around all EPV Device Collection related operations.
            BindingOperations.EnableCollectionSynchronization(DeviceList, _lock);
            Charging = string.Empty;
            // Zeroed so that callers reading ActualAmountCharged see 0 unless
            // HandleChargeCompleted records a successful amount.
            model.ActualAmountCharged = 0;

            ChargeModel = model;
            // A blank result so the bound getters have an object to read before any charge
            // completes.
            TransactionResultModel = new EPayments.WebAPI.Contracts.ResultsData();

            ChargeCommand = new DelegateCommand(OnCharge, OnCanCharge);
            // The base class's submit command points at the same command object, so both routes
            // share OnCharge and OnCanCharge.
            SubmitCommand = ChargeCommand;
            RadioButtonCommand = new DelegateCommand(OnRadioButtonSelect, OnRadioButtonCanSelect);
            DisplayProgressMessage = "Initializing...";
            State = ProcessingState.Initializing;

            // Not awaited, so the constructor returns while the lookups run. Init catches its own
            // exceptions and reports them through HandleChargeError.
            Init(model);
            // With the device list hidden, OnCanCharge allows charging with no device selected,
            // and PerformCharge then sends DeviceId 0.
            ShowDeviceList = false;
        }

        /// <summary>
        /// Looks up the merchant first and then checks the transaction id. Only when both succeed
        /// does State move from Initializing to ChoosingOptions. A WebException is turned into a
        /// message and a native exit status, and other exceptions only set the message.
        /// </summary>
        private async Task Init(Charge model)
        {
            try
            {
                await QueryMerchantInfo(model.DpmsMerchantId, PaymentsClient.DpmsTenantId);

                // A blocking call made after the merchant lookup has finished.
                var isValid = WebClient.QueryValidDpmsTransactionId(model.DpmsTransactionId, PaymentsClient.DpmsTenantId);
                if (!isValid)
                {
                    HandleChargeError("DpmsTransactionId is duplicated, cannot continue.\r\nPlease click Finish and try again.");
                    // Set after HandleChargeError, which does not set TransactionStatus itself.
                    TransactionStatus = WebUtils.NativeExitStatus.NoTransaction;
                    return;
                }
                DisplayProgressMessage = "Processing payment...";
                State = ProcessingState.ChoosingOptions;
            }
            catch (System.Net.WebException we)
            {
                var webUtils = new WebUtils();
                var webErrorMessage = webUtils.WebErrorResponseMessage(we);
                TransactionStatus = webUtils.GetNativeStatusFromWebErrorResponse(we);
                HandleChargeError(webErrorMessage);
            }
            catch (Exception e)
            {
                HandleChargeError(e.Message);
                Console.WriteLine("Error occurred: " + e.ToString());
            }
        }

        /// <summary>
        /// Wraps the blocking GetMerchant call in Task.Run so Init can await it. MerchantName is
        /// therefore assigned, and its change event raised, on a thread-pool thread.
        /// </summary>
        private async Task QueryMerchantInfo(int dpmsMerchantId, string dpmsTenantId)
        {
            await Task.Run(() =>
            {
                MerchantInfo = WebClient.GetMerchant(dpmsMerchantId, dpmsTenantId);
                MerchantName = MerchantInfo.DpmsMerchantName;
            });
        }

        public ICommand RadioButtonCommand { get; set; }
        private void OnRadioButtonSelect(object param)
        {
            // Only the SaleManualACH option changes the transaction type. Any other value is ignored,
            // and a null parameter throws.
            if ((param as string).Equals(TransactionType.SaleManualACH.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                TransactionType = TransactionType.SaleManualACH;
            }
        }
        /// <summary>
        /// Every option can always be selected; OnRadioButtonSelect decides what the choice does.
        /// </summary>
        private bool OnRadioButtonCanSelect(object param)
        {
            return true;
        }

        /// <summary>
        /// State is set to Processing before PerformCharge runs, so the view leaves the options
        /// screen even if PerformCharge returns early.
        /// </summary>
        private void OnCharge(object param)
        {
            Charging = "Manual ACH entry";
            State = ProcessingState.Processing;
            PerformCharge();
        }

        /// <summary>
        /// Blocks charging only when the device list is shown and no device is selected.
        /// </summary>
        private bool OnCanCharge(object param)
        {
            if (SelectedDevice == null && ShowDeviceList == true)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. A reply that arrives while State is Canceling is
        /// dropped, so it cannot replace the cancel outcome.
        /// </summary>
        private void OnChargeCompleted(EPayments.WebAPI.Contracts.PostTransactionResult transactionResult)
        {
            if (State != ProcessingState.Canceling)
            {
                // Copies the reply field by field into the display model. The card type becomes
                // Vendor, and numeric id and code values become strings.
                var results = new EPayments.WebAPI.Contracts.ResultsData()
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
                    CountryCode = transactionResult.CountryCode,
                    Language = transactionResult.Language
                };

                // A null Response throws here. That exception reaches the general catch in
                // Worker_DoWork and becomes an error message.
                if (results.Response.Contains("UserCancelled", StringComparison.OrdinalIgnoreCase))
                {
                    HandleChargeError("Transaction Canceled by User");
                    TransactionStatus = WebUtils.NativeExitStatus.Cancellation;
                    return;
                }

                HandleChargeCompleted(results, TransactionType.ToString());
            }
        }

        /// <summary>
        /// Bundles what the worker thread needs, because RunWorkerAsync takes a single argument.
        /// </summary>
        class ChargeArgument
        {
            public EPayments.WebAPI.Contracts.PostTransactionRequest Request { get; set; }
            public Dispatcher Dispatcher;
        }

        /// <summary>
        /// Builds the request on the calling thread, gathers the ACH details, and then hands the
        /// post to a background thread. Exceptions thrown while building the request are reported
        /// through HandleChargeError.
        /// </summary>
        private void PerformCharge()
        {
            try
            {
                // Taken from the calling thread and stored in the argument.
                Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                // The amount becomes decimal dollars for the service. For example, 12345 cents is
                // sent as 123.45.
                var arg = new ChargeArgument()
                {
                    Request = new EPayments.WebAPI.Contracts.PostTransactionRequest
                    {
                        DeviceId = (SelectedDevice != null) ? SelectedDevice.DeviceId : 0,
                        TransactionType = TransactionType,

                        // This structure is passed to the EpayService to process a transaction.
                        TransactionRequestDetail = new EPayments.WebAPI.Contracts.TransactionRequestDetail
                        {
                            DpmsTransactionId = ChargeModel.DpmsTransactionId,
                            TransactionAmount = ChargeModel.Amount / 100m,
                            GuarantorName = ChargeModel.GuarantorName,
                            DpmsGuarantorId = ChargeModel.DpmsGuarantorId,
                            DpmsTenantId = PaymentsClient.DpmsTenantId,
                            DpmsMerchantId = Convert.ToInt32(ChargeModel.DpmsMerchantId),
                            OriginalDpmsTransactionId = "",
                            PatientName = ChargeModel.PatientName,
                        }
                    },
                    Dispatcher = dispatcher,
                };

                // On a problem, GetACHInformation calls this callback with a prefix, and the
                // callback completes the sentence shown as the error.
                arg.Request.TransactionRequestDetail.ACH = ACHInformationViewModel.GetACHInformation((string messagePrefix) =>
                {
                    HandleChargeError(messagePrefix + " run a charge against a patient's bank account.");
                }, Region.US);
                // Without ACH details nothing is posted and no worker starts.
                if (arg.Request.TransactionRequestDetail.ACH == null)
                {
                    return;
                }

                // Only DoWork is attached, so the result and any errors are handled inside
                // Worker_DoWork on the worker thread.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += Worker_DoWork;
                worker.WorkerSupportsCancellation = false;
                worker.RunWorkerAsync(arg);
            }
            catch (System.Net.WebException we)
            {
                var webUtils = new WebUtils();
                var webErrorMessage = webUtils.WebErrorResponseMessage(we);
                TransactionStatus = webUtils.GetNativeStatusFromWebErrorResponse(we);
                HandleChargeError(webErrorMessage);
            }
            catch (Exception e)
            {
                HandleChargeError(e.Message);
            }
        }

        /// <summary>
        /// Starts the cancellation timeout, posts the request synchronously, and sends the reply to
        /// OnChargeCompleted. Every failure inside the try, including one thrown by
        /// OnChargeCompleted, ends in HandleChargeError, which stops the timeout again.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var arg = (ChargeArgument)e.Argument;
            if (arg == null)
            {
                throw new ArgumentException();
            }

            try
            {
                StartCancellationTimeout();

                var result = WebClient.PostTransaction<EPayments.WebAPI.Contracts.PostTransactionResult>
                   (arg.Request, 0);
                // A reply without a transaction id is treated as a failure, and this message goes
                // through the general catch below.
                if (result.LanterixTransactionId == null) { throw new Exception("EPayments WebAPI did not return a valid transaction ID"); }

                OnChargeCompleted(result);
            }
            catch (System.Net.WebException we)
            {
                var webUtils = new WebUtils();
                var webErrorMessage = webUtils.WebErrorResponseMessage(we);
                TransactionStatus = webUtils.GetNativeStatusFromWebErrorResponse(we);
                HandleChargeError(webErrorMessage);
                // HandleChargeError has already set ErrorMessage. This only changes
                // TransactionStatus, from -6 to -20, when the message ends with one of the two
                // account-detail messages.
                if (TransactionStatus == -6)
                {
                    if (webErrorMessage.EndsWith(InvalidAccountInfo, StringComparison.OrdinalIgnoreCase) ||
                        webErrorMessage.EndsWith(BadRoutingNumberErrorMessageFromGpi, StringComparison.OrdinalIgnoreCase))
                    {
                        TransactionStatus = -20;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleChargeError(ex.Message);
            }
        }

        /// <summary>
        /// Stops the timeout first. A second completion after State is already Complete is ignored,
        /// so the first result and amount stay in place.
        /// </summary>
        protected override void HandleChargeCompleted(EPayments.WebAPI.Contracts.ResultsData results, string transactionType)
        {
            StopCancellationTimeout();
            if (State == ProcessingState.Complete)
            {
                return;
            }

            State = ProcessingState.Complete;
            // Assigned after State is set to Complete, and this raises the change events for all
            // result-derived properties.
            TransactionResultModel = results;
            // Shows the account type and the account number, for example "Checking - 1234". Vendor
            // holds the reply's card type.
            ACHUsed = string.Format("{0} - {1}", TransactionResultModel.Vendor, TransactionResultModel.AccountNumber);
            if (IsSuccess)
            {
                // Converts the reply's dollar amount back to cents for the caller. For example,
                // 123.45 becomes 12345. decimal.ToInt32 drops any fraction, so 12.345 becomes
                // 1234.
                var amountInCents = Convert.ToDecimal(TransactionResultModel.Amount) * 100m;
                ChargeModel.ActualAmountCharged = decimal.ToInt32(amountInCents);
                logger.Debug(string.Format("HandleChargeCompleted - converted {0} to {1}", TransactionResultModel.Amount, ChargeModel.ActualAmountCharged));
                TransactionStatus = WebUtils.NativeExitStatus.Success;
            }
            else
            {
                // An unsuccessful response leaves ActualAmountCharged at the 0 set in the
                // constructor.
                HandleResponseError(TransactionResultModel);
            }
        }

        /// <summary>
        /// In cents. It is nonzero only after a successful HandleChargeCompleted.
        /// </summary>
        public int ActualAmountCharged
        {
            get
            {
                return ChargeModel.ActualAmountCharged;
            }
        }

        /// <summary>
        /// Stops the timeout and moves to Error. Two kinds of message, a null-argument error or a
        /// remote server error, are replaced with a hint that names both service addresses.
        /// TransactionStatus is left to the callers.
        /// </summary>
        protected override void HandleChargeError(string errorMessage)
        {
            StopCancellationTimeout();
            State = ProcessingState.Error;
            if (errorMessage.Contains("Value cannot be null", StringComparison.OrdinalIgnoreCase) ||
                errorMessage.Contains("remote server returned an error", StringComparison.OrdinalIgnoreCase))
            {
                ErrorMessage = "Error: Please check configuration setup for Authentication Service: " + WebClient.AuthenticationAddress +
                               ", and Epayments Service: " + WebClient.BaseAddress;
            }
            else
            {
                ErrorMessage = errorMessage;
            }
        }

        /// <summary>
        /// Written from the thread-pool thread in QueryMerchantInfo.
        /// </summary>
        private string merchantName;
        public string MerchantName
        {
            get
            {
                return merchantName;
            }
            set
            {
                merchantName = value;
                RaisePropertyChanged("MerchantName");
            }
        }

        /// <summary>
        /// Static, so every instance shares one lock object for synchronizing DeviceList bindings.
        /// </summary>
        static object _lock = new object();
    }
}
