using EPayments.Contracts.Payments;
using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient.Native.Data;
using log4net;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Reflection;
using System.Windows.Threading;

namespace EPaymentsBELSAZOClient.ViewModels
{
    /// <summary>
    /// ViewModel for PrintReceiptOnDeviceView class.
    /// </summary>
    public class PrintReceiptOnDeviceViewModel : EPaymentsViewModelBase
    {
        #region Properties

        private String resultMessage;
        private String errorMessage;
        private ResultsData transactionResult;

        /// <summary>
        /// The timeout for Calling reprint receipt endpoint in milliseconds
        /// </summary>
        private int PrintReceiptOnDeviceTimeout { get; set; }

        /// <summary>
        /// The ID of the payment device to print reciept on.
        /// </summary>
        private int DeviceId { get; set; }

        /// <summary>
        /// The Request to print reciept on device with.
        /// </summary>
        private PrintReceiptRequest PrintReceiptRequest { get; set; }

        #endregion Properties


        #region Constructor

        /// <summary>
        /// Starts printing as soon as it is constructed; the request goes out before the view
        /// binds.
        /// </summary>
        public PrintReceiptOnDeviceViewModel(int deviceId, PrintReceiptRequest printReceiptRequest)
        {
            // Pass through the parameters we were supplied.
            DeviceId = deviceId;
            PrintReceiptRequest = printReceiptRequest;
            //Set timeout
            const int defaultTimeout = 240000;
            // This reads the configuration file that belongs to the executing assembly, not
            // necessarily the host exe.
            if (int.TryParse(ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings["PrintReceiptOnDeviceTimeout"]?.Value, out int configTimeout))
            {
                PrintReceiptOnDeviceTimeout = configTimeout;
            }
            else
            {
                PrintReceiptOnDeviceTimeout = defaultTimeout;
            }

            // Initialize State.
            DisplayProgressMessage = "Waiting for Selection on Device";
            State = ProcessingState.Initializing;

            Init();
        }

        #endregion Constructor

        #region Functions

        private void Init()
        {
            try
            {
                DisplayProgressMessage = "Waiting for Selection on Device";
                State = ProcessingState.Processing;

                PerformPrintReceiptOnDevice();
            }
            catch (System.Net.WebException webEx)
            {
                WebUtils webUtils = new WebUtils();
                string errorMessage = webUtils.WebErrorResponseMessage(webEx);
                TransactionStatus = webUtils.GetNativeStatusFromWebErrorResponse(webEx);
                HandlePrintReceiptOnDeviceError(errorMessage);
            }
            catch (Exception e)
            {
                HandlePrintReceiptOnDeviceError(e.Message);
            }
        }

        /// <summary>
        /// Call to get new values for all bindings
        /// </summary>
        private void UpdateUI()
        {
            RaisePropertyChanged("ReprintReceiptAmount");
            RaisePropertyChanged("PatientName");
            RaisePropertyChanged("ResponsibleParty");
            RaisePropertyChanged("MerchantName");
        }

        /// <summary>
        /// The call runs on a BackgroundWorker so the UI stays responsive; exceptions thrown in
        /// DoWork are caught there, so the catches here only cover starting the worker.
        /// </summary>
        private void PerformPrintReceiptOnDevice()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            try
            {
                // We offload this to another thread so we don't lock the UI thread waiting for it to return.
                var worker = new BackgroundWorker();
                var argument = new PrintReceiptOnDeviceArgument
                {
                    Request = PrintReceiptRequest,
                    DeviceId = DeviceId,
                    Dispatcher = dispatcher,
                };
                worker.DoWork += Worker_DoWork;
                worker.WorkerSupportsCancellation = false;
                worker.RunWorkerAsync(argument);
            }
            catch (System.Net.WebException webEx)
            {
                HandlePrintReceiptOnDeviceWebException(webEx);
            }
            catch (Exception e)
            {
                HandlePrintReceiptOnDeviceError(e.Message);
            }
        }

        /// <summary>
        /// This runs on a worker thread, so the handlers it calls set State and bound properties
        /// off the UI thread.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            PrintReceiptOnDeviceArgument argument = (PrintReceiptOnDeviceArgument)e.Argument;
            if (argument == null) { throw new ArgumentException(); }
            try
            {
                PrintReceiptResponse result = WebClient.PostPrintReceiptOnDevice(argument.DeviceId, argument.Request, PrintReceiptOnDeviceTimeout);

                OnPrintReceiptOnDeviceCompleted(result);
            }
            catch (System.Net.WebException webEx)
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
            // A reply that arrives after a cancel request is dropped.
            if (State != ProcessingState.Canceling)
            {
                var result = new ExtendedTransactionResponse()
                {
                    Response = printReceiptResponse.Status,
                    ResponseText = printReceiptResponse.Message,
                    IsSuccessful = printReceiptResponse.IsSuccessful
                };                
                HandlePrintReceiptOnDeviceCompleted(result);
            }
        }

        private void OnError(object sender, Exception e)
        {
            if (State != ProcessingState.Canceling)
            {
                HandlePrintReceiptOnDeviceError(e.Message);
            }
        }

        private void HandlePrintReceiptOnDeviceCompleted(ExtendedTransactionResponse result)
        {
            // If we are complete, ignore the message; we've likely been canceled.
            if (State == ProcessingState.Complete)
            {
                return;
            }
            State = ProcessingState.Complete;

            // Save the results back.
            TransactionResult = result;

            if (IsPrintReceiptOnDeviceSuccessful)
            {
                // Set the success message to a message coming back if there is one                                                       
                if (TransactionResult.Response.Equals(PrintJobStatusModel.PrintJobStatus.DONE.ToString()))
                {
                    ResultMessage = TransactionResult.ResponseText;
                    TransactionStatus = (int)TransactionManager.TransactionStatus.ReceiptSuccess;
                }
                else
                {
                    ResultMessage = "Receipt Successful";
                    TransactionStatus = (int)TransactionManager.TransactionStatus.ReceiptSuccess;
                }
            }
            else
            {
                // TransactionStatus is left as it was on failure.
                ResultMessage = ToolkitMessages.Receipt.ReceiptError;
            }
            UpdateUI();
        }

        private void HandlePrintReceiptOnDeviceWebException(System.Net.WebException webEx)
        {
            WebUtils webUtils = new WebUtils();
            string errorMessage = webUtils.WebErrorResponseMessage(webEx);
            TransactionStatus = webUtils.GetNativeStatusFromWebErrorResponse(webEx);

            HandlePrintReceiptOnDeviceError(errorMessage);
        }

        /// <summary>
        /// Gets called when there is an error making a print receipt on device transaction.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        protected void HandlePrintReceiptOnDeviceError(String errorMessage)
        {
            State = ProcessingState.Error;

            ErrorMessage = errorMessage;
        }

        #endregion

        #region Private Classes

        ///<summary>
        /// Helper class to pass through the necessary paramters to
        /// the data service. These are used in conjunction with the
        /// background worker.
        ///</summary>
        private class PrintReceiptOnDeviceArgument
        {
            public Dispatcher Dispatcher;
            public PrintReceiptRequest Request { get; set; }
            public int DeviceId { get; set; }
        }
        #endregion        

        #region Public Data Bindings

        /// <summary>
        /// Gets or sets the result message from the device (? "Receipt Succeded")
        /// </summary>
        public String ResultMessage
        {
            get { return resultMessage; }
            set
            {
                resultMessage = value;
                RaisePropertyChanged("ResultMessage");
            }
        }

        /// <summary>
        /// Indicates whether processing is going on.
        /// </summary>
        public Boolean IsProcessing
        {
            get { return State == ProcessingState.Processing || State == ProcessingState.Initializing || State == ProcessingState.Canceling; }
        }

        /// <summary>
        /// Indicates whether processing is complete.
        /// </summary>
        public Boolean IsComplete
        {
            get { return State == ProcessingState.Complete; }
        }

        /// <summary>
        /// Indicates whether there was an error during processing.
        /// </summary>
        public Boolean IsError
        {
            get
            {
                return State == ProcessingState.Error;
            }
        }

        /// <summary>
        /// The error message to show the user.
        /// </summary>
        public String ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                if (errorMessage != value)
                {
                    errorMessage = value;
                    RaisePropertyChanged("ErrorMessage");
                }
            }
        }

        public bool IsPrintReceiptOnDeviceSuccessful
        {
            // Throws if read before TransactionResult is set.
            get { return TransactionResult.IsSuccessful; }
        }

        /// <summary>
        /// Get or sets the value as result of processing a call to print a receipt on device.
        /// </summary>
        public ResultsData TransactionResult
        {
            get { return transactionResult; }
            set
            {
                transactionResult = value;
                // Change notification goes out for the derived result names, not for
                // TransactionResult itself.
                RaisePropertyChanged("ReprintReceiptSuccessResult");
                RaisePropertyChanged("ReprintReceiptFailureResult");
            }
        }


        #endregion Public Data Bindings

        #region Logging

        private static ILog logger = LogManager.GetLogger("PrintReceiptOnDeviceViewModel");

        #endregion Logging
    }
}
