/*
 * Base class for payment transaction view models that ask the service for a transaction's status
 * off the UI thread. CheckStatus starts a BackgroundWorker, which calls GetTransactionStatus with
 * LanterixTransactionId and packs the answer into a StatusResults. The completed handler, raised
 * through the synchronization context of the thread that started the worker, stops the
 * cancellation timer and hands a result to HandleChargeCompleted, or hands an HTTP error to
 * HandleChargeError. Derived classes supply those two handlers, start and stop the timer, and may
 * override its Tick handler. CardPresentRequestTimeout is read from the application configuration.
 */
using System;
using System.Web.Http;
using EPayments.WebAPI.Contracts;
using log4net;
using System.Windows.Threading;
using System.ComponentModel;
using System.Reflection;
using System.Configuration;
using System.Threading.Tasks;


namespace EPaymentsBELSAZOClient.ViewModels
{
    public abstract class EPaymentsTransactionViewModelBase : EPaymentsViewModelBase, IDisposable
	{
		private static readonly ILog logger = LogManager.GetLogger("EPaymentsTransactionViewModelBase");
		private readonly BackgroundWorker _checkStatusWorker;
		private readonly DispatcherTimer _statusTimer;
		/// <summary>
		/// 600000 ms is ten minutes.
		/// </summary>
		private const int StatusTimerIntervalDefault = 600000;

		protected string LanterixTransactionId { get; set; }

		protected int CardPresentRequestTimeout { get; set; }

        protected Region TransactionRegion;

		protected EPaymentsTransactionViewModelBase()
        {
            int timeout;

            // Read from this assembly's own .config file. A missing key gives null, so TryParse
            // fails and the timeout keeps its default of 0.
            if (int.TryParse(ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings["CardPresentRequestTimeout"]?.Value, out timeout))
            {
                CardPresentRequestTimeout = timeout;
            }
            
            _statusTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(StatusTimerIntervalDefault) };
			_statusTimer.Tick += StatusTimerOnTick;
			_checkStatusWorker = new BackgroundWorker();
			_checkStatusWorker.DoWork += Worker_DoWork;
			_checkStatusWorker.RunWorkerCompleted += Worker_RunWorkerCompleted;
			_checkStatusWorker.WorkerSupportsCancellation = true;
		}


        protected async Task<RegionResult> QueryRegionForTransactionAsync(int dpmsMerchantId, string dpmsTenantId)
        {
            return await WebClient.GetRegionByDpmsMerchantIdAndTenantIdAsync(dpmsMerchantId, dpmsTenantId);
        }

        protected async Task<ConfigurationResult> QueryConfigurationForTransactionAsync(string dpmsTenantId)
        {
            return await WebClient.GetConfigurationAsync(dpmsTenantId);
        }
		protected void StartCancellationTimeout()
		{
			_statusTimer.Start();
		}

		protected void StopCancellationTimeout()
		{
            _statusTimer.Stop();
		}

		/// <summary>
		/// Only logs here; derived classes may override it.
		/// </summary>
		protected virtual void StatusTimerOnTick(object sender, EventArgs eventArgs)
		{
            logger.Debug("Entered StatusTimerOnTick");
		}

		/// <summary>
		/// A check requested while one is still running is skipped, not queued, because
		/// RunWorkerAsync throws on a busy worker.
		/// </summary>
		protected override void CheckStatus()
		{
			if (_checkStatusWorker.IsBusy)
			{
				return;
			}

            CheckTransactionStatus(
                this.LanterixTransactionId,
                Enum.GetName(typeof (TransactionType), this.TransactionType));
		}

		private void CheckTransactionStatus(string lanterixTransactionId, string transactionType)
		{
			var args = new CheckTransactionStatusArguments
			{
				Dispatcher = Dispatcher.CurrentDispatcher,
				LanterixTransactionId = lanterixTransactionId
			};
			_checkStatusWorker.RunWorkerAsync(args);
		}

		protected abstract void HandleChargeCompleted(ResultsData results, string transactionType);

		protected abstract void HandleChargeError(string errorMessage);

		private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Checked first because reading e.Result of a cancelled run throws.
			if (e.Cancelled)
			{
				return;
			}

			try
			{
				if (e.Error != null)
				{
                    // Only an HttpResponseException is reported; any other error from DoWork ends
                    // here without a handler call or a log entry.
                    if (e.Error is HttpResponseException)
                    {
                        logger.Debug($"Worker_RunWorkerCompleted: HttpResponseException in DoWork");
                        HandleChargeError(e.Error.Message);
                    }
				}
				else
				{
					var statusResults = e.Result as StatusResults;
					// With no result, as after an empty transaction id, the timer keeps running
					// and nothing is handed on.
					if (statusResults == null || statusResults.Results == null)
					{
						return;
					}

                    // Stopped before the handler runs, so the timeout ends once a status has come
                    // back.
                    this.StopCancellationTimeout();
                    logger.Debug($"Worker_RunWorkerCompleted: no error in DoWork: {statusResults.Results}, {statusResults.TransactionType}");

                    HandleChargeCompleted(statusResults.Results, statusResults.TransactionType);
				}
			}
			catch (Exception exception)
			{
				logger.Error("Exception occurred completing transaction lookup", exception);
			}
		}

		private void Worker_DoWork(object sender, DoWorkEventArgs e)
		{
           
			if (_checkStatusWorker.CancellationPending)
			{
				e.Cancel = true;
                
				return;
			}

            CheckTransactionStatusArguments checkTransactionStatusArguments = e.Argument as CheckTransactionStatusArguments;
            // An empty id ends the run with no result, which the completed handler ignores.
            if (checkTransactionStatusArguments == null || string.IsNullOrEmpty(checkTransactionStatusArguments.LanterixTransactionId)) return;

			var transactionResult = this.WebClient.GetTransactionStatus(checkTransactionStatusArguments.LanterixTransactionId);
            
            // Checked again after the blocking web call, so a cancellation requested in the
            // meantime discards the result.
            if (_checkStatusWorker.CancellationPending)
			{
				e.Cancel = true;
                
				return;
			}

			e.Result = new StatusResults
			{
				TransactionType = transactionResult?.TransactionType,
				Results = transactionResult
			};
		}

		public void Dispose()
		{
			
		}


        private bool cancelOnClosing;
        public bool CancelOnClosing
        {
            get { return cancelOnClosing; }
            set
            {
                if (cancelOnClosing != value)
                {
                    cancelOnClosing = value;
                    this.RaisePropertyChanged("CancelOnClosing");
                }
            }
        }

        public void ShowCancelMessage()
        {
            this.DisplayProgressMessage = Environment.NewLine + Environment.NewLine + "Please cancel the transaction on the device.";
        }        

		private class CheckTransactionStatusArguments
		{
			public Dispatcher Dispatcher;
            public string LanterixTransactionId { get; set; }
		}

		/// <summary>
		/// Worker output read in Worker_RunWorkerCompleted; TransactionType is null when the
		/// service returned no result.
		/// </summary>
		private class StatusResults
		{
			public string TransactionType { get; set; }

			public ResultsData Results { get; set; }
		}


    }
}
