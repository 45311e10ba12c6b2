namespace EPaymentsBELSAZOClient.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Net;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    using log4net;

    using EPaymentsBELSAZOClient.Native.Data;
    using EPaymentsBELSAZOClient.Models;

    using EPayments.Contracts.Payments;
    using EPayments.WebAPI.Contracts;

    using static EPaymentsBELSAZOClient.PaymentsWebClient;
    using System.Collections.ObjectModel;
    using System.Windows.Data;

    /// <summary>
    /// The Reprint Receipt View Model
    /// </summary>
    public class ReprintReceiptViewModel : EPaymentsTransactionViewModelBase
    {
        /// <summary>
        /// Logger named after this view model; the reprint flow shown here writes nothing to it.
        /// </summary>
        private static ILog logger = LogManager.GetLogger(nameof(ReprintReceiptViewModel));

        /// <summary>
        /// In order to properly get the device info for the device selection dropdown, Lists -must- have an Object Lock
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Id the view model was opened with; it is both the lookup key and the id sent in the
        /// print request.
        /// </summary>
        private string ReprintReceiptDpmsTransactionId;
        /// <summary>
        /// Replaced in QueryReprintReceiptTransactionInfo; the name, party and merchant getters
        /// read it without a null check.
        /// </summary>
        private DpmsTransactionQueryResult ReprintReceiptTransactionInfo;
        /// <summary>
        /// Only set after QueryMerchantInfoAsync completes; InitAsync reads its LocationId right
        /// after that await.
        /// </summary>
        private MerchantResult MerchantInfo;

        /// <summary>
        /// The reprint receipt amount
        /// </summary>
        private string reprintReceiptAmount;
        private string resultMessage;
        private string errorMessage;
        private ResultsData transactionResult;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReprintReceiptViewModel" /> class.
        /// </summary>
        /// <param name="dpmsTransactionId">The dpms transaction id.</param>
        public ReprintReceiptViewModel(string dpmsTransactionId)
        {
            // Starts non-null so ReprintReceiptSuccessResult can be read by bindings before any
            // print has finished.
            transactionResult = new ResultsData();
            this.ReprintReceiptDpmsTransactionId = dpmsTransactionId;

            // The device list is shown from the start, but it is filled only after the merchant
            // lookup in InitAsync.
            this.ShowDeviceList = true;
            this.ReprintReceiptTransactionInfo = new DpmsTransactionQueryResult();
            this.ReprintReceiptCommand = new DelegateCommand(OnReprintReceipt);
            // The shared submit action of the base class runs the reprint, so both commands lead
            // to the same handler.
            this.SubmitCommand = ReprintReceiptCommand;

            this.DisplayProgressMessage = "Initializing...";
            this.State = ProcessingState.Initializing;

            // Not awaited: the constructor returns at once and InitAsync reports failures through
            // HandleChargeError, not by throwing.
            this.InitAsync();
        }

        /// <summary>
        /// Loads the View's initial values and retrieves required information
        /// </summary>
        private async Task InitAsync()
        {
            try
            {
                // Runs first because the region and merchant queries both need DpmsMerchantId from
                // the transaction it loads; a missing transaction throws and goes to the generic
                // catch.
                this.QueryReprintReceiptTransactionInfo();

                await this.QueryRegionForReprintReceiptTransactionAsync();
                // The merchant query has to finish here because the device query below reads
                // MerchantInfo.LocationId.
                await this.QueryMerchantInfoAsync(ReprintReceiptTransactionInfo.DpmsMerchantId, PaymentsClient.DpmsTenantId);

                /* In order to properly get the device info for the device selection dropdown, Lists -must- have an Object Lock Applied                    */
                /* https://medium.com/twodigits/using-c-wpf-with-synchronized-observable-collections-6ecdd5704471                                         */
                /* https://www.comentum.com/Blog/post/shared-collections-with-locking-in-C-Wpf                                                            */
                /* Further note, ObservableCollections must -always- have their CollectionSynchronzation called on the UI thread their data entires are */
                /* WPF or it will throw an exception about concurrency access. When logging or debugging, one should be mindful of this when logging     */
                /* the DeviceList Observable Collection.                                                                                                  */

                BindingOperations.EnableCollectionSynchronization(DeviceList, _lock);
                // Collection synchronization is enabled before this call, so the devices it adds
                // may come from a thread other than the UI thread.
                await QueryDeviceInfoByLocation(MerchantInfo.LocationId, PaymentsClient.DeviceId);

                // The message is replaced before State moves to ChoosingOptions, so the reprint
                // that follows shows "Processing..." and not "Initializing...".
                this.DisplayProgressMessage = "Processing...";
                // ReprintReceiptAmount, PatientName, ResponsibleParty and MerchantName read the
                // transaction without notifying, so they are raised here after it has loaded.
                this.UpdateUI();
                this.State = ProcessingState.ChoosingOptions;
            }
            catch (WebException webEx)
            {
                // Turns the HTTP error body into a message and a native status code, so the status
                // is set before the screen goes into its error state.
                var webUtils = new WebUtils();

                string message = webUtils.WebErrorResponseMessage(webEx);
                this.TransactionStatus = webUtils.GetNativeStatusFromWebErrorResponse(webEx);

                HandleChargeError(message);
            }
            catch (Exception ex)
            {
                // Any other failure, including "Transaction not found", puts the view into the
                // Error state with the exception text.
                HandleChargeError(ex.Message);
            }
        }

        /// <summary>
        /// Updates the UI.
        /// </summary>
        private void UpdateUI()
        {
            // Re-raises the display fields that have no notifying setter of their own.
            this.RaisePropertyChanged(nameof(this.ReprintReceiptAmount));
            this.RaisePropertyChanged(nameof(this.PatientName));
            this.RaisePropertyChanged(nameof(this.ResponsibleParty));
            this.RaisePropertyChanged(nameof(this.MerchantName));
        }

        /// <summary>
        /// Queries the reprint receipt transaction information.
        /// </summary>
        /// <exception cref="Exception">Error: Unable to print receipt: Transaction not found.</exception>
        private void QueryReprintReceiptTransactionInfo()
        {
            // Synchronous web call, made before the first await in InitAsync, so it runs on the
            // caller's thread.
            this.ReprintReceiptTransactionInfo = this.WebClient.GetTransaction(this.ReprintReceiptDpmsTransactionId, PaymentsClient.DpmsTenantId.ToString());

            if (null != ReprintReceiptTransactionInfo)
            {
                // This sets ChoosingOptions early, before devices are loaded; InitAsync sets it
                // again once everything is ready.
                State = ProcessingState.ChoosingOptions;
            }
            else
            {
                // A null result is turned into an exception so that InitAsync stops before any
                // query that uses DpmsMerchantId.
                throw new Exception(@"Error: Unable to print receipt: Transaction not found.");
            }
        }

        /// <summary>
        /// Queries the region for reprint receipt transaction asynchronous.
        /// </summary>
        private async Task QueryRegionForReprintReceiptTransactionAsync()
        {
            // Uses the tenant id stored on the transaction, while the merchant query uses the
            // client's configured tenant id.
            var regionResult = await this.WebClient.GetRegionByDpmsMerchantIdAndTenantIdAsync(this.ReprintReceiptTransactionInfo.DpmsMerchantId, this.ReprintReceiptTransactionInfo.DpmsTenantId);
            // The amount is formatted only for this region; for any other region
            // ReprintReceiptAmount stays null.
            if (Region.GB == (Region)regionResult.RegionId)
            {
                CultureInfo cultureInfo = new CultureInfo(@"en-GB");
                // Formatted as currency in en-GB, e.g. 12.5 shows as £12.50; a null amount gives a
                // null string.
                ReprintReceiptAmount = ReprintReceiptTransactionInfo.TransactionAmount?.ToString(@"C", cultureInfo);
            }
        }

        /// <summary>
        /// Queries the merchant information asynchronous.
        /// </summary>
        /// <param name="dpmsMerchantId">The dpms merchant identifier.</param>
        /// <param name="dpmsTenantId">The dpms tenant identifier.</param>
        private async Task QueryMerchantInfoAsync(int dpmsMerchantId, string dpmsTenantId)
        {
            // Runs the synchronous GetMerchant on a pool thread so InitAsync can await it.
            await Task.Run(() => {
                MerchantInfo = WebClient.GetMerchant(dpmsMerchantId, dpmsTenantId);
            });
        }

        public string Title
        {
            get { return "Payment Manager"; }
        }

        /// <summary>
        /// Gets the patient name.
        /// </summary>
        /// <value>
        /// The patient name.
        /// </value>
        public string PatientName
        {
            // Throws if ReprintReceiptTransactionInfo is null, which only happens if
            // GetTransaction returned null; in that case InitAsync has already thrown first.
            get { return ReprintReceiptTransactionInfo.PatientName; }
        }

        /// <summary>
        /// Gets or sets the reprint receipt amount.
        /// </summary>
        /// <value>
        /// The reprint receipt amount.
        /// </value>
        public string ReprintReceiptAmount
        {
            get { return reprintReceiptAmount; }
            set
            {
                this.reprintReceiptAmount = value;
                this.RaisePropertyChanged(nameof(this.ReprintReceiptAmount));
            }
        }

        /// <summary>
        /// Gets the responsible party.
        /// </summary>
        /// <value>
        /// The responsible party.
        /// </value>
        public string ResponsibleParty
        {
            get { return ReprintReceiptTransactionInfo.GuarantorName; }
        }

        /// <summary>
        /// Gets the name of the merchant.
        /// </summary>
        /// <value>
        /// The name of the merchant.
        /// </value>
        public string MerchantName
        {
            get
            {
                return ReprintReceiptTransactionInfo.DpmsMerchantName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [device selectable].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [device selectable]; otherwise, <c>false</c>.
        /// </value>
        public bool DeviceSelectable
        {
            // Devices can be chosen only while options are shown, not while initializing,
            // processing or after finishing.
            get { return this.State == ProcessingState.ChoosingOptions; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is choosing options.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is choosing options; otherwise, <c>false</c>.
        /// </value>
        public bool IsChoosingOptions
        {
            get { return this.State == ProcessingState.ChoosingOptions; }
        }

        /// <summary>
        /// Gets or sets the result message.
        /// </summary>
        /// <value>
        /// The result message.
        /// </value>
        public string ResultMessage
        {
            get { return resultMessage; }
            set
            {
                this.resultMessage = value;
                RaisePropertyChanged(nameof(this.ResultMessage));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is displaying progress message.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is displaying progress message; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisplayingProgressMessage
        {
            // The progress message is visible in all three busy states, including while canceling.
            get { return this.State == ProcessingState.Processing || this.State == ProcessingState.Initializing || this.State == ProcessingState.Canceling; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is complete.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is complete; otherwise, <c>false</c>.
        /// </value>
        public bool IsComplete
        {
            get { return State == ProcessingState.Complete; }
        }

        /// <summary>
        /// Gets a value indicating whether [is error].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is error]; otherwise, <c>false</c>.
        /// </value>
        public bool IsError
        {
            get { return State == ProcessingState.Error; }
        }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                // The change event is raised only when the text really changes, so setting the
                // same error twice does not notify again.
                if (this.errorMessage != value)
                {
                    this.errorMessage = value;
                    this.RaisePropertyChanged(nameof(this.ErrorMessage));
                }
            }
        }

        /// <summary>Reprint Receipt Command.</summary>
        public DelegateCommand ReprintReceiptCommand { get; set; }

        /// <summary>
        /// Called when [reprint receipt].
        /// </summary>
        /// <param name="obj">The object.</param>
        private void OnReprintReceipt(object obj)
        {
            // Moving out of ChoosingOptions disables device selection before the request starts.
            this.State = ProcessingState.Processing;

            this.PerformReprintReceipt();

        }

        /// <summary>
        /// Performs the reprint receipt.
        /// </summary>
        private void PerformReprintReceipt()
        {
            // Taken on the calling thread, which is the UI thread when run from the command, and
            // passed to the worker in its arguments.
            var dispatcher = Dispatcher.CurrentDispatcher;

            try
            {
                BackgroundWorker worker = new BackgroundWorker();

                // Throws if no device is selected; the generic catch turns that into an error
                // state.
                int selectedDeviceId = this.SelectedDevice.DeviceId;
                // This version lookup runs on the UI thread before the worker starts.
                var version = GetToolkitVersion(PaymentsClient.DpmsTenantId, ReprintReceiptTransactionInfo.DpmsMerchantId, selectedDeviceId);
                var currentVersion = typeof(PaymentsWebClient).Assembly.GetName().Version;

                // The update notice is set only when the server version number is greater than
                // this assembly's; the reprint still goes ahead either way.
                if (new Version(version.VersionNumber) > currentVersion)
                {
                    this.UpdateAvailable = version.UpdateAvailable;
                    this.UpdateMessage = version.UpdateMessage;
                }

                ReprintReceiptArgument args = new ReprintReceiptArgument()
                {
                    Request = new PrintReceiptRequest()
                    {
                        DpmsTransactionId = ReprintReceiptDpmsTransactionId,
                        DpmsTenantId = PaymentsClient.DpmsTenantId
                    },
                    DeviceId = selectedDeviceId,
                    Dispatcher = dispatcher
                };

                worker.DoWork += this.Worker_DoWork;
                // The reprint cannot be cancelled through the worker; canceling is handled only by
                // the state checks in the completion handlers.
                worker.WorkerSupportsCancellation = false;
                // Kick off the worker thread
                worker.RunWorkerAsync(args);
            }
            catch (WebException webEx)
            {
                HandleReprintReceiptErrorWebException(webEx);
            }
            catch (Exception ex)
            {
                HandleChargeError(ex.Message);
            }
        }

        /// <summary> Worker_s the do work.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">
        /// The <see cref="DoWorkEventArgs"/> instance containing the event data.
        /// </param>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            ReprintReceiptArgument reprintReceiptParams = (ReprintReceiptArgument)e.Argument;

            if (reprintReceiptParams == null)
            {
                // Exceptions thrown in DoWork are captured by BackgroundWorker and never reach the
                // catch blocks below; no RunWorkerCompleted handler is attached.
                throw new ArgumentException();
            }

            try
            {
                // Blocking call on the worker thread, limited by CardPresentRequestTimeout.
                PrintReceiptResponse response = WebClient.PostPrintReceiptOnDevice(reprintReceiptParams.DeviceId, reprintReceiptParams.Request, CardPresentRequestTimeout);

                // A response without a transaction id is treated as a failure even if its status
                // says success.
                if (string.IsNullOrWhiteSpace(response.DpmsTransactionId))
                {
                    throw new Exception("EPayments WebAPI did not return a valid transaction ID");
                }

                // The cancellation timeout starts only after the device has accepted the request;
                // HandleReprintReceiptCompleted stops it.
                StartCancellationTimeout();

                // Runs on the worker thread; the dispatcher in the arguments is not used for this
                // call.
                this.OnReprintReceiptCompleted(response);
            }
            catch (WebException webEx)
            {
                HandleReprintReceiptErrorWebException(webEx);
            }
            catch (Exception ex)
            {
                HandleChargeError(ex.Message);
            }
        }

        /// <summary>
        /// Called when [reprint receipt completed].
        /// </summary>
        /// <param name="printReceiptResponse">The print receipt response.</param>
        private void OnReprintReceiptCompleted(PrintReceiptResponse printReceiptResponse)
        {
            // A result that arrives during canceling is dropped, so a late response cannot
            // override the cancel.
            if (this.State != ProcessingState.Canceling)
            {
                // The print status string, message and success flag are mapped into the shared
                // result type used by the completion handler.
                var result = new ExtendedTransactionResponse()
                {
                    Response = printReceiptResponse.Status,
                    ResponseText = printReceiptResponse.Message,
                    IsSuccessful = printReceiptResponse.IsSuccessful
                };

                this.HandleReprintReceiptCompleted(result);
            }
        }

        /// <summary>
        /// Called when [error].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Exception"/> instance containing the event data.</param>
        private void OnError(object sender, Exception e)
        {
            // Errors raised while canceling are ignored so that the cancel outcome stays on
            // screen.
            if (this.State != ProcessingState.Canceling)
            {
                this.HandleChargeError(e.Message);
            }
        }

        /// <summary>
        /// Handles the charge completed.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="transactionType">Type of the transaction.</param>
        protected override void HandleChargeCompleted(ResultsData results, string transactionType)
        {
            // The transaction type is set first; a copied property of the same name overwrites it
            // if it is not null.
            var result = new ExtendedTransactionResponse()
            {
                TransactionType = transactionType
            };

            /* Properties and Values (in order to set the property value: https://stackoverflow.com/a/6978229 */
            foreach (PropertyInfo property in results.GetType().GetProperties())
            {
                var value = property.GetValue(results, null);
                if (value != null)
                {
                    property.SetValue(result, value, null);
                }
            }

            this.HandleReprintReceiptCompleted(result);
        }

        /// <summary>
        /// Handles the reprint receipt completed.
        /// </summary>
        /// <param name="result">The result.</param>
        private void HandleReprintReceiptCompleted(ExtendedTransactionResponse result)
        {
            // Guards against handling a completion twice, for example from both the device path
            // and the base-class path.
            if (State == ProcessingState.Complete)
            {
                return;
            }

            // The timeout is stopped before the state change so that it cannot fire against a
            // finished reprint.
            this.StopCancellationTimeout();

            this.State = ProcessingState.Complete;
            // The result is assigned before reading ReprintReceiptSuccessResult below, because
            // that property reads it.
            this.TransactionResult = result;

            if (this.ReprintReceiptSuccessResult)
            {
                // A cancel on the device still counts as a successful reprint here, but the
                // device's own text is shown to the user.
                if (TransactionResult.Response.Equals(EPayments.Contracts.Payments.PrintJobStatusModel.PrintJobStatus.NO_RECEIPT.ToString()))
                {
                    ResultMessage = TransactionResult.ResponseText;
                    TransactionStatus = (int)TransactionManager.TransactionStatus.ReceiptSuccess;
                }
                else
                {
                    ResultMessage = ToolkitMessages.Receipt.ReceiptSuccessful;
                    TransactionStatus = (int)TransactionManager.TransactionStatus.ReceiptSuccess;
                }
            }
            else
            {
                // TransactionStatus is left unchanged on failure.
                ResultMessage = ToolkitMessages.Receipt.ReceiptError;
            }
            this.UpdateUI();
        }

        /// <summary>
        /// Handles the web exception.
        /// </summary>
        /// <param name="webEx">The web ex.</param>
        private void HandleReprintReceiptErrorWebException(WebException webEx)
        {
            WebUtils webUtils = new WebUtils();

            String message = webUtils.WebErrorResponseMessage(webEx);
            // The status is set from the web error before the state switches to Error.
            this.TransactionStatus = webUtils.GetNativeStatusFromWebErrorResponse(webEx);

            HandleChargeError(message);
        }

        /// <summary>
        /// Handles the charge error.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        protected override void HandleChargeError(String errorMessage)
        {
            // State is set before the message so that bindings see IsError together with the new
            // text.
            this.State = ProcessingState.Error;
            this.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is reprint receipt success result.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is reprint receipt success result; otherwise, <c>false</c>.
        /// </value>
        public bool ReprintReceiptSuccessResult
        {
            // Throws if TransactionResult was set to null; the constructor gives it a non-null
            // starting value.
            get { return this.TransactionResult.IsSuccessful; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is reprint receipt failure result.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is reprint receipt failure result; otherwise, <c>false</c>.
        /// </value>
        public bool ReprintReceiptFailureResult
        {
            get { return !this.ReprintReceiptSuccessResult; }
        }

        /// <summary>
        /// Gets or sets the transaction result.
        /// </summary>
        /// <value>
        /// The transaction result.
        /// </value>
        public ResultsData TransactionResult
        {
            get { return transactionResult; }
            set
            {
                transactionResult = value;
                // Only the two derived flags are raised; TransactionResult itself does not raise a
                // change event.
                this.RaisePropertyChanged(nameof(this.ReprintReceiptSuccessResult));
                this.RaisePropertyChanged(nameof(this.ReprintReceiptFailureResult));
            }
        }

        /// <summary>
        /// Class that includes arguments objects passed to background worker thread
        /// </summary>
        private class ReprintReceiptArgument
        {
            public PrintReceiptRequest Request { get; set; }
            /// <summary>
            /// A field, unlike the other members; carries the UI dispatcher across to the worker
            /// thread.
            /// </summary>
            public Dispatcher Dispatcher;
            public int DeviceId { get; set; }
        }
    }
}
