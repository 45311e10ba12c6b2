/*
 * Drives a screen that records a patient's bank account for later charges without charging any
 * amount. The constructor starts a merchant lookup in the background, and State moves from
 * Initializing to ChoosingOptions, or to Error if the lookup fails. The capture command gathers
 * account details from the ACH entry helper, builds a transaction request and posts it on a
 * BackgroundWorker. The reply is mapped into ResultsData and passed to HandleChargeCompleted,
 * which sets State to Complete and records the returned token. Failures go through
 * HandleChargeError, which sets State to Error and a user-facing message; both paths stop the
 * cancellation timeout started before the post.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Threading;
using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient.Native;
using EPaymentsBELSAZOClient.Native.Data;
using EPaymentsBELSAZOClient.Utilities;
using Newtonsoft.Json;

namespace EPaymentsBELSAZOClient.ViewModels
{
    internal class CaptureACHViewModel : EPaymentsTransactionViewModelBase
    {
        /// <summary>
        /// Lock handed to WPF collection synchronization for the inherited DeviceList; being
        /// static, every instance of this view model shares the same lock.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Filled by QueryMerchantInfo on a thread-pool thread, which also copies its name into
        /// MerchantName.
        /// </summary>
        private MerchantResult MerchantInfo;
        private ResultsData transactionResult;
        private string capturing;
        private string errorMessage;
        /// <summary>
        /// Backing field for ACHUsed, set once a result arrives from the vendor and account number.
        /// </summary>
        private string achUsed;
        private string merchantName;

        public CaptureACHViewModel(CaptureACH model)
        {
            // Fixes the type sent in the request and passed to HandleChargeCompleted; this view
            // has only the manual ACH path.
            this.TransactionType = TransactionType.CaptureACHManually;
            // Lets the bound DeviceList be changed from threads other than the UI thread, with
            // _lock guarding access.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(DeviceList, _lock);
            Capturing = string.Empty;
            CaptureACHModel = model;
            // Cleared so VaultId stays empty until a successful capture stores the returned
            // external token.
            CaptureACHModel.TokenId = string.Empty;
            TransactionResultModel = new ResultsData();
            // SubmitCommand is the same instance, so binding either one runs OnCapture and uses
            // OnCanCapture's enable rule.
            CaptureCommand = new DelegateCommand(OnCapture, OnCanCapture);
            SubmitCommand = CaptureCommand;
            DisplayProgressMessage = "Initializing...";
            State = ProcessingState.Initializing;
            // Init is not awaited, so the constructor returns while the lookup runs; Init catches
            // its own exceptions and routes them to HandleChargeError.
            Init(model);
            // With the device list hidden, OnCanCapture returns true even when no device is
            // selected.
            ShowDeviceList = false;
        }

        /// <summary>
        /// The merchant lookup must finish before State moves to ChoosingOptions, which IsChoosing
        /// and DeviceSelectable report. Web errors are turned into a native status plus server
        /// message; any other exception only supplies its message text.
        /// </summary>
        private async Task Init(CaptureACH model)
        {
            try
            {
                await QueryMerchantInfo(model.DpmsMerchantId, PaymentsClient.DpmsTenantId);
                DisplayProgressMessage = "Processing ...";
                State = ProcessingState.ChoosingOptions;
            }
            catch (System.Net.WebException ex)
            {
                WebUtils utils = new WebUtils();
                string message = utils.WebErrorResponseMessage(ex);
                // The status is stored before HandleChargeError runs, so it is already in place
                // when State becomes Error.
                this.TransactionStatus = utils.GetNativeStatusFromWebErrorResponse(ex);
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
        private async Task QueryMerchantInfo(int dpmsMerchantId, string dpmsTenantId)
        {
            await Task.Run(() =>
            {
                MerchantInfo = WebClient.GetMerchant(dpmsMerchantId, dpmsTenantId);
                MerchantName = MerchantInfo.DpmsMerchantName;
            });
        }

        /// <summary>
        /// Holds the details of the transaction to be submitted
        /// </summary>
        public CaptureACH CaptureACHModel { get; set; }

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
                // Reference comparison, so assigning the same object raises nothing. The notices
                // cover the properties computed from the result, since they have no fields of
                // their own.
                if (this.transactionResult != value)
                {
                    this.transactionResult = value;
                    RaisePropertyChanged("ResultMessage");
                    RaisePropertyChanged("IsSuccess");
                    RaisePropertyChanged("IsFailure");
                    RaisePropertyChanged("TokenId");
                    RaisePropertyChanged("AccountHolder");
                }
            }
        }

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
            get { return this.CaptureACHModel.PatientName; }
        }

        /// <summary>
        /// Responsible party name for display
        /// </summary>
        public string ResponsibleParty
        {
            get { return this.CaptureACHModel.GuarantorName; }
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
            // False until a result has a non-empty response code. After that, the response status
            // is matched case-insensitively as a substring, so "Approved", "created" or "Submitted
            // for settlement" all count as success.
            get
            {
                if (String.IsNullOrEmpty(this.TransactionResultModel.ResponseCode))
                {
                    return false;
                }

                return (TransactionResultModel.Response.Contains("Approved", StringComparison.OrdinalIgnoreCase) ||
                        TransactionResultModel.Response.Contains("Created", StringComparison.OrdinalIgnoreCase) ||
                        TransactionResultModel.Response.Contains("Submitted", StringComparison.OrdinalIgnoreCase));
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
            // Empty text before any response. "Declined" is matched exactly and case-sensitively,
            // so other responses fall to the last branch; for example, Response "Error" with
            // ResponseText "Bad account" gives "Error - Bad account".
            get
            {
                if (string.IsNullOrEmpty(TransactionResultModel.Response))
                {
                    return "";
                }

                // The same responses as IsSuccess count as captured.
                if (TransactionResultModel.Response.Contains("Approved", StringComparison.OrdinalIgnoreCase) ||
                    TransactionResultModel.Response.Contains("Created", StringComparison.OrdinalIgnoreCase) ||
                    TransactionResultModel.Response.Contains("Submitted", StringComparison.OrdinalIgnoreCase))
                {
                    return "Account Successfully Captured!";
                }
                else if (TransactionResultModel.Response.Equals("Declined"))
                {
                    return "Account Declined" + " - " + TransactionResultModel.ResponseText;
                }
                else
                {
                    return TransactionResultModel.Response + " - " + TransactionResultModel.ResponseText;
                }
            }
        }

        public bool IsComplete
        {
            get { return State == ProcessingState.Complete; }
        }

        public bool IsChoosing
        {
            get { return State == ProcessingState.ChoosingOptions; }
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
        /// Whether the form had an error
        /// </summary>
        public bool IsError
        {
            get { return State == ProcessingState.Error; }
        }

        #endregion

        #region Command handling

        public DelegateCommand CaptureCommand { get; set; }

        /// <summary>
        /// Sets the capture-method label and moves State to Processing before the request is built.
        /// If PerformCapture gets no account details, it returns without posting.
        /// </summary>
        private void OnCapture(object param)
        {
            this.Capturing = "Entered ACH Manually";
            State = ProcessingState.Processing;
            PerformCapture();
        }

        /// <summary>
        /// Enabled when a device is chosen or when the device list is hidden; the constructor hides
        /// it.
        /// </summary>
        private bool OnCanCapture(object param)
        {
            
            return ((this.SelectedDevice != null) || !ShowDeviceList);
        }

        #endregion

        /// <summary>
        /// Deserializes a JSON reply body into ResultsData and finishes the transaction. While a
        /// cancel is in progress, the reply is dropped.
        /// </summary>
        private void OnCaptureCompleted(object sender, string responseBody)
        {
            if (State != ProcessingState.Canceling)
            {
                // Convert JSON response to data to be handled through required methods
                ResultsData results = JsonConvert.DeserializeObject<ResultsData>(responseBody);
                HandleChargeCompleted(results, TransactionType.ToString());
            }
        }

        /// <summary>
        /// Reads the result's CardHolder field, turning null into empty text for binding.
        /// </summary>
        public string AccountHolder
        {
            get
            {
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

        public string ACHUsed
        {
            get { return achUsed; }
            set
            {
                achUsed = value;
                RaisePropertyChanged("ACHUsed");
            }
        }

        /// <summary>
        /// The payments service's own token for the stored account, as opposed to VaultId, which
        /// holds the external token.
        /// </summary>
        public string TokenId
        {
            get { return this.TransactionResultModel.DpmsTokenId; }
        }

        /// <summary>
        /// Set only by HandleChargeCompleted on success; no change notice is raised for it.
        /// </summary>
        public string VaultId
        {
            get { return this.CaptureACHModel.TokenId; }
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
        /// Performs the transaction
        /// </summary>
        private void PerformCapture()
        {
            try
            {
                // Taken from the calling thread, which is the UI thread when reached through the
                // command, and carried with the request.
                Dispatcher myDispatcher = Dispatcher.CurrentDispatcher;
                // A capture sends no amount and empty transaction IDs. DeviceId falls back to the
                // default device when none is selected.
                CaptureArgument cArg = new CaptureArgument()
                {
                    Request = new EPayments.WebAPI.Contracts.PostTransactionRequest()
                    {
                        DeviceId = SelectedDevice == null ? FixedDeviceIds.DefaultDevice : SelectedDevice.DeviceId,
                        TransactionType = TransactionType,
                        TransactionRequestDetail = new TransactionRequestDetail
                        {
                            DpmsTransactionId = string.Empty,
                            TransactionAmount = null,
                            GuarantorName = CaptureACHModel.GuarantorName,
                            DpmsGuarantorId = CaptureACHModel.DpmsGuarantorId,
                            DpmsTenantId = PaymentsClient.DpmsTenantId,
                            DpmsMerchantId = Convert.ToInt32(CaptureACHModel.DpmsMerchantId),
                            OriginalDpmsTransactionId = string.Empty,
                            PatientName = CaptureACHModel.PatientName
                        }
                    },
                    Dispatcher = myDispatcher
                };
                // Gathers bank details for the US region. The callback joins whatever prefix the
                // helper supplies with fixed wording and passes the result to HandleChargeError.
                cArg.Request.TransactionRequestDetail.ACH = ACHInformationViewModel.GetACHInformation(errorMessagePrefix => { HandleChargeError($"{errorMessagePrefix} capture a patient's bank account for future charges."); }, Region.US);
                // With no details, no worker starts, so the cancellation timeout never begins.
                if (cArg.Request.TransactionRequestDetail.ACH == null)
                {
                    return;
                }
                // The post runs on a worker thread so the UI thread is not blocked. Worker
                // cancellation is off; cancelling relies on the base-class timeout instead.
                var worker = new BackgroundWorker();
                worker.DoWork += Worker_DoWork;
                worker.WorkerSupportsCancellation = false;
                worker.RunWorkerAsync(cArg);
            }
            catch(System.Exception ex)
            {
                HandleChargeError(ex.Message);
                Console.WriteLine("Error occurred creating background worker: " + ex.ToString());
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
            // The timeout started here is stopped by HandleChargeCompleted or HandleChargeError,
            // whichever runs first.
            try
            {
                // Start timeout attempt to cancel request if required by user                
                StartCancellationTimeout();

                var response = WebClient.PostTransaction<PostTransactionResult>(arg.Request, 0);
                // A reply without a transaction ID is treated as a failure and reported through
                // the general exception branch below.
                if (!response.LanterixTransactionId.HasValue)
                {
                    throw new Exception("EPayments WebAPI did not return a valid transaction ID");
                }

                OnCaptureCompleted(response);  
            }
            catch (System.Net.WebException ex)
            {
                WebUtils utils = new WebUtils();
                string message = utils.WebErrorResponseMessage(ex);
                this.TransactionStatus = utils.GetNativeStatusFromWebErrorResponse(ex);
                HandleChargeError(message);

                if (this.TransactionStatus == InternalError.EPaymentsWebApiResponseError)
                {
                    if ((message.EndsWith(InvalidAccountInfo, System.StringComparison.OrdinalIgnoreCase))
                        || (message.EndsWith(BadRoutingNumberErrorMessageFromGpi, StringComparison.OrdinalIgnoreCase)))
                    {
                        this.TransactionStatus = InternalError.AmountDueIsZero;
                    }
                }
            }
            catch (System.Exception ex)
            {
                HandleChargeError(ex.Message);
            }
        }

        /// <summary>
        /// Stops the cancellation timeout and sets State to Error. Messages containing either
        /// phrase, case-insensitively, are replaced with a hint naming both configured service
        /// addresses; for example, "The remote server returned an error: (401)" becomes that hint.
        /// All other messages are shown as given.
        /// </summary>
        protected override void HandleChargeError(string errorMessage)
        {
            // Stop the timeout for request cancellation
            StopCancellationTimeout();

            State = ProcessingState.Error;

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

        public bool DeviceSelectable
        {
            get
            {
                return State == ProcessingState.ChoosingOptions;
            }
        }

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
                    this.TransactionStatus = InternalError.UserCanceledTransaction;
                }
                else
                {
                    HandleChargeCompleted(results, this.TransactionType.ToString());
                }
            }
        }

        /// <summary>
        /// The timeout is stopped before the check, and only the first completion takes effect.
        /// </summary>
        protected override void HandleChargeCompleted(ResultsData results, string transactionType)
        {
            StopCancellationTimeout();
            if (State == ProcessingState.Complete)
            {
                return;
            }

            // State is set before TransactionResultModel, so bound result properties update with
            // IsComplete already true.
            State = ProcessingState.Complete;

            TransactionResultModel = results;
            // Vendor "X" and account "1234" give "X - 1234"; null parts format as empty text.
            ACHUsed = string.Format("{0} - {1}",
                        this.TransactionResultModel.Vendor,
                        this.TransactionResultModel.AccountNumber);

            // On success, the external token is copied into the model for VaultId. Otherwise the
            // base-class HandleResponseError processes the result.
            if (IsSuccess)
            {
                CaptureACHModel.TokenId = TransactionResultModel.ExternalToken;
                this.TransactionStatus = InternalError.Success;
            }
            else
            {
                HandleResponseError(TransactionResultModel);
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
