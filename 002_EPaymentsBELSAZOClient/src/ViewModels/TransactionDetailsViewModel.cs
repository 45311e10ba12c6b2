/*
 * Loads payment transaction details from the web service, using one of three queries picked by the
 * constructor: by DPMS transaction id, by guarantor id or by date range. Each constructor stores
 * its query inputs and then calls Init. Init dispatches on TransactionDetailsType, runs the query
 * on a thread-pool task, converts each TransactionTime to local time, and sets State and
 * TransactionStatus. The two constructors that take a window title start Init without waiting. The
 * other three block on it with Wait. Failures go through HandleError, which sets State to Error
 * and shows the message in DisplayMessage.
 */
using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient.Native.Data;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace EPaymentsBELSAZOClient.ViewModels
{
    internal class TransactionDetailsViewModel : EPaymentsViewModelBase
    {
        /// <summary>
        /// Picks the query Init runs; ByDateRange reaches the default branch of the switch.
        /// </summary>
        private TransactionDetailsType TransactionDetailsType;
        private string DpmsTransactionId;
        private string GuarantorId;
        /// <summary>
        /// StartDate and EndDate are held as MM-dd-yyyy strings and passed unchanged to the
        /// date-range web call.
        /// </summary>
        private string StartDate;
        private string EndDate;
        private bool NoUI;

        private string _windowTitle;
        private string displayMessage;

        private ObservableCollection<TransactionDetails> _PaymentTransactionInfoList = new ObservableCollection<TransactionDetails>();

        public TransactionDetailsViewModel(string windowTitle, string dpmsTransactionId)
        {
            TransactionDetailsType = TransactionDetailsType.ByDpmsTransactionId;
            DpmsTransactionId = dpmsTransactionId;
            WindowTitle = string.IsNullOrEmpty(windowTitle) ? "Payment Manager" : windowTitle;

            // Sets State before the query starts, so IsProcessing is true while it runs.
            State = ProcessingState.Processing;
            // Not awaited, so the constructor returns while the query is still running; results
            // arrive later through property change notifications.
            Init();
        }

        public TransactionDetailsViewModel(string windowTitle, DateTime startDate, DateTime endDate)
        {
            TransactionDetailsType = TransactionDetailsType.ByDateRange;
            // For example, the fifth of March becomes "03-05-" followed by the four-digit year;
            // the dashes are literal, so they do not change with culture.
            StartDate = startDate.ToString("MM-dd-yyyy");
            EndDate = endDate.ToString("MM-dd-yyyy");
            WindowTitle = string.IsNullOrEmpty(windowTitle) ? "Payment Manager" : windowTitle;

            Init();
        }

        public TransactionDetailsViewModel(string dpmsTransactionId, bool noUI)
        {
            NoUI = noUI;
            TransactionDetailsType = TransactionDetailsType.ByDpmsTransactionId;
            DpmsTransactionId = dpmsTransactionId;

           // Wait blocks the caller until the query ends; Init catches its own exceptions, so a
           // failed query does not make Wait throw.
           Init().Wait();
        }

        public TransactionDetailsViewModel(string guarantorId)
        {
            NoUI = true;
            TransactionDetailsType = TransactionDetailsType.ByGuarantorId;
            GuarantorId = guarantorId;

            Init().Wait();
        }

        public TransactionDetailsViewModel(DateTime startDate, DateTime endDate, bool noUI)
        {
            NoUI = noUI;
            TransactionDetailsType = TransactionDetailsType.ByDateRange;
            StartDate = startDate.ToString("MM-dd-yyyy");
            EndDate = endDate.ToString("MM-dd-yyyy");
            Init().Wait();
        }

        private async Task Init()
        {
            try
            {
                DisplayMessage = "Processing...";

                switch (TransactionDetailsType)
                {
                    case TransactionDetailsType.ByDpmsTransactionId:
                        {
                            await QueryTransactionInfoListByDpmsTransactionId();
                        }
                        break;
                    case TransactionDetailsType.ByGuarantorId:
                        {                            
                            await QueryTransactionInfoListByGuarantorId();
                        }
                        break;
                    default:
                        {
                            await QueryTransactionInfoListByDates();
                        }
                        break;
                }

                // Reached only when the query returns without an exception.
                State = ProcessingState.Complete;
                TransactionStatus = (int)TransactionManager.TransactionStatus.ReceiptSuccess;
            }
            catch (System.Net.WebException exc)
            {
                WebUtils util = new WebUtils();
                var message = util.WebErrorResponseMessage(exc);

                TransactionStatus = util.GetNativeStatusFromWebErrorResponse(exc);
                HandleError(message);
            }
            catch (Exception exc)
            {
                HandleError(exc.Message);
                Console.WriteLine("Error occurred: " + exc.ToString());
            }
        }

        public ObservableCollection<TransactionDetails> PaymentTransactionInfoList
        {
            get
            {
                return _PaymentTransactionInfoList;
            }
            set
            {
                _PaymentTransactionInfoList = value;
                RaisePropertyChanged("PaymentTransactionInfoList"); // property changed notification
            }
        }

        private async Task QueryTransactionInfoListByDpmsTransactionId()
        {
            await Task.Run(() =>
            {
                var list = WebClient.GetSingleTransaction(DpmsTransactionId, PaymentsClient.DpmsTenantId.ToString(), false);

                // Cast throws InvalidCastException if any element is not a TransactionDetails, and
                // Init's general catch reports it; the setter raises its notification from the
                // background thread.
                PaymentTransactionInfoList = new ObservableCollection<TransactionDetails>(list.Cast<TransactionDetails>().ToList());
                foreach(TransactionDetails transaction in PaymentTransactionInfoList)
                {
                    // Runs after the list is assigned and its change notification has fired, so
                    // the times are adjusted in place; a value whose Kind is Unspecified is
                    // treated as UTC by ToLocalTime.
                    transaction.TransactionTime = transaction.TransactionTime.ToLocalTime();
                }
            });
        }

        private async Task QueryTransactionInfoListByGuarantorId()
        {
            await Task.Run(() =>
            {
                var list = WebClient.GetGuarantorTransaction(GuarantorId, PaymentsClient.DpmsTenantId.ToString());

                PaymentTransactionInfoList = new ObservableCollection<TransactionDetails>(list.Cast<TransactionDetails>().ToList());

                foreach (TransactionDetails transaction in PaymentTransactionInfoList)
                {
                    transaction.TransactionTime = transaction.TransactionTime.ToLocalTime();
                }
            });
        }

        private async Task QueryTransactionInfoListByDates()
        {
            await Task.Run(() =>
            {
                // The machine's local time zone id is sent with the date range.
                string timezoneId = TimeZoneInfo.Local.Id;
                // The service result is assigned directly, with no Cast or copy as in the other
                // two queries.
                PaymentTransactionInfoList = WebClient.GetTransactionsByTenantIdAndDateRange(PaymentsClient.DpmsTenantId.ToString(), StartDate, EndDate, timezoneId);

                foreach (TransactionDetails transaction in PaymentTransactionInfoList)
                {
                    transaction.TransactionTime = transaction.TransactionTime.ToLocalTime();
                }
            });
        }

        #region Body

        public string WindowTitle
        {
            get
            {
                return _windowTitle;
            }
            set
            {
                _windowTitle = value;
                RaisePropertyChanged("WindowTitle");
            }
        }

        /// <summary>
        /// Derived from State with no notification of its own, so bindings see a change only when a
        /// notification for it is raised elsewhere.
        /// </summary>
        public bool IsProcessing
        {
            get
            {
                return State == ProcessingState.Processing;
            }
        }

        public bool IsError
        {
            get
            {
                return State == ProcessingState.Error;
            }
        }

        public string DisplayMessage
        {
            get
            {
                return displayMessage;
            }
            set
            {
                displayMessage = value;
                RaisePropertyChanged("DisplayMessage");
            }
        }

        #endregion

        /// <summary>
        /// Sets State to Error before the message, so IsError is already true when DisplayMessage
        /// raises its notification.
        /// </summary>
        private void HandleError(string errorMessage)
        {
            State = ProcessingState.Error;
            DisplayMessage = errorMessage;
        }
    }
}
