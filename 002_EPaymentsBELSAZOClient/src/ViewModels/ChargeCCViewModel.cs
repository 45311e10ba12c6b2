/*
 * Runs one card charge from start to result. The constructor sets up commands and the
 * receipt-print timeout, then starts InitAsync. InitAsync loads the surcharge settings, region,
 * merchant, the guarantor's last card (outside the UK) and the devices, checks the
 * DpmsTransactionId, and moves State to ChoosingOptions. The Charge command gets a manual-entry
 * token when it needs one, builds a PostTransactionRequest and posts it on a BackgroundWorker.
 * Results pass through OnChargeCompleted to HandleChargeCompleted or HandleChargeError, which set
 * State, ErrorMessage and TransactionStatus. The Void and print commands post an UndoCC or a
 * receipt on their own workers. Setters raise change events for the read-only display properties
 * derived from State, RegionCountry and TransactionResultModel.
 */
using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient.ManualEntryTokenProviders;
using EPaymentsBELSAZOClient.ManualEntryTokenProviders.GpiPayFields;

using System;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;

using log4net;
using EPaymentsBELSAZOClient.Native.Data;
using EPaymentsBELSAZOClient.Utilities;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Net;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Threading;
using System.Windows;

namespace EPaymentsBELSAZOClient.ViewModels
{
	/// <summary>
	/// State, TransactionType, WebClient, PaymentsClient, DeviceList, SelectedDevice and the
	/// cancellation-timeout calls are used here without being declared in this class, so they come
	/// from EPaymentsTransactionViewModelBase.
	/// </summary>
	public class ChargeCCViewModel : EPaymentsTransactionViewModelBase
	{
		/// <summary>
		/// The logger is named after this view model and is used only by the undo and completion
		/// paths to record what is returned to the DPMS.
		/// </summary>
		private static ILog logger = LogManager.GetLogger("ChargeCCViewModel");
		/// <summary>
		/// The lock is static, so every instance shares it. It is handed to WPF in the constructor
		/// so that bound views can read DeviceList while it is filled off the UI thread.
		/// </summary>
		private static object _lock = new object();

		/// <summary>
		/// Two-decimal number format. For example, 2.5 becomes "2.50". Both the surcharge box and
		/// the default percent are written in this form.
		/// </summary>
		const string DefaultSurchargePercentFormat = "N2";

		/// <summary>
		/// PaymentsBELSAZO internal models
		/// </summary>
		private MerchantResult MerchantInfo;
		private RegionResult RegionInfo;
		private DpmsGuarantorLastCardUsedQueryResult DpmsGuarantorLastCardUsedInfo;
		/// <summary>
		/// Supplied by the constructor's caller and sent as is to the device when a receipt is
		/// printed.
		/// </summary>
		private PrintReceiptRequest PrintReceiptRequest { get; set; }
		/// <summary>
		/// Milliseconds, passed to PostPrintReceiptOnDevice as that call's timeout.
		/// </summary>
		private int PrintReceiptOnDeviceTimeout { get; set; }
		/// <summary>
		/// The order matters. Commands, the surcharge defaults and TransactionResultModel are set
		/// before InitAsync starts, so bindings that read them during initialization find non-null
		/// values.
		/// </summary>
		public ChargeCCViewModel(Charge model, PrintReceiptRequest printReceiptRequest) : base()
		{
			this.TransactionType = EPayments.WebAPI.Contracts.TransactionType.SaleManualCC;
			
			// Lets WPF synchronize on _lock when DeviceList changes from a worker thread during
			// device lookup.
			BindingOperations.EnableCollectionSynchronization(DeviceList, _lock);
			this.Charging = string.Empty;

			// Resets the caller's model, so ActualAmountCharged stays 0 unless
			// HandleChargeCompleted records a successful charge.
			model.ActualAmountCharged = 0;
			this.ChargeModel = model;

			// An empty result, so the result properties that dereference TransactionResultModel
			// work before any charge runs.
			this.TransactionResultModel = new ResultsData();
			
			this.ShowSurchargePercent = false;
			this.SurchargePercent = "0.00";

			this.ChargeCommand = new DelegateCommand(OnCharge, OnCanCharge);
			// SubmitCommand is the same command object, so both names charge and share one
			// CanExecute check.
			this.SubmitCommand = ChargeCommand;
			this.VoidCommand = new DelegateCommand(OnVoid, OnCanVoid);
			this.PrintReceiptCommand = new DelegateCommand(OnPrintReceiptOnDevice, OnCanPrintReceiptOnDevice);

			this.PrintReceiptRequest = printReceiptRequest;
			// 240000 ms is 4 minutes. It is used when the config value is missing or is not an
			// integer.
			var defaultPrintReceiptOnDeviceTimeout = 240000; // 4 minutes

			// Reads appSettings from the config file of the executing assembly. A missing key
			// gives null through the null-conditional operator.
			var printReceiptOnDeviceTimeout = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings["PrintReceiptOnDeviceTimeout"]?.Value;
			// TryParse fails on null or on text such as "4m", which falls back to the default. Any
			// integer, including 0 or a negative, is taken as is.
			if (Int32.TryParse(printReceiptOnDeviceTimeout, out int customPrintReceiptOnDeviceTimeout))
			{
				this.PrintReceiptOnDeviceTimeout = customPrintReceiptOnDeviceTimeout;
			}
			else
			{
				this.PrintReceiptOnDeviceTimeout = defaultPrintReceiptOnDeviceTimeout;
			}

			RadioButtonCommand = new DelegateCommand(OnRadioButtonSelect, OnRadioButtonCanSelect);

			DisplayProgressMessage = "Initializing...";
			// Initializing counts as IsProcessing and IsDisplayingProgressMessage, so the view
			// shows the progress message until InitAsync changes State.
			this.State = ProcessingState.Initializing;			
			// The task is not awaited, so the constructor returns at once. InitAsync catches its
			// own exceptions and routes them to HandleChargeError.
			this.InitAsync(model);
		}

		/// <summary>
		/// Each step depends on earlier ones. The surcharge settings come first. QueryRegionAsync
		/// sets RegionCountry, which the IsUK test below reads. QueryMerchantInfoAsync sets
		/// MerchantInfo, whose LocationId the device query needs.
		/// </summary>
		private async Task InitAsync(Charge model)
		{
			try
			{
				await this.ConfigureSurcharge(model, PaymentsClient.DpmsTenantId);
				await this.QueryRegionAsync(model.DpmsMerchantId, PaymentsClient.DpmsTenantId);
				await this.QueryMerchantInfoAsync(model.DpmsMerchantId, PaymentsClient.DpmsTenantId);
				if (!this.IsUK)
				{
					// UK charges skip the last-card lookup, so LastCardUsed stays empty and
					// IsLastCardUsedToBeRendered stays false there.
					await this.QueryDpmsGuarantorLastCardUsedAsync(model.DpmsGuarantorId, PaymentsClient.DpmsTenantId);
				}
				await this.QueryDeviceInfoFilteredByMerchant(MerchantInfo.LocationId, PaymentsClient.DpmsTenantId, model.DpmsMerchantId, PaymentsClient.DeviceId);

				// Asks the server whether this DpmsTransactionId can be used. False stops
				// initialization before any charge can start.
				var isValid = WebClient.QueryValidDpmsTransactionId(model.DpmsTransactionId, PaymentsClient.DpmsTenantId);
				// Clears any signature and stored charge result before the options screen is
				// shown.
				this.SignatureImage = null;
				this.ChargeCCResults = null;

				if (!isValid)
				{
					HandleChargeError("DpmsTransactionId is duplicated, cannot continue.\r\nPlease click Finish and try again.");
					// Set after HandleChargeError, which leaves TransactionStatus alone, so the
					// caller gets NoTransaction rather than an earlier status.
					this.TransactionStatus = WebUtils.NativeExitStatus.NoTransaction;
					return;
				}
					
				DisplayProgressMessage = "Processing payment...";
				// ChoosingOptions enables DeviceSelectable, IsChoosingOptions and
				// ShowPaymentOptions.
				this.State = ProcessingState.ChoosingOptions;

				// With no device list, manual card entry is the only choice. With one, the charge
				// starts on the device, whose radio the view shows checked.
				OnRadioButtonSelect(ShowDeviceList ? "SaleCC" : "SaleManualCC");
			}
			catch (WebException webEx)
			{
				// The native exit status is taken from the error response before the message is
				// shown, so the caller learns why initialization failed.
				var webUtils = new WebUtils();
				string webErrorMessage = webUtils.WebErrorResponseMessage(webEx);

				this.TransactionStatus = webUtils.GetNativeStatusFromWebErrorResponse(webEx);

				HandleChargeError(webErrorMessage);
			}
			catch (Exception ex)
			{
				// Any other failure, such as a null MerchantInfo, shows its message and leaves
				// TransactionStatus unchanged.
				HandleChargeError(ex.Message);
				Console.WriteLine("Error occurred: " + ex.ToString());
			}
		}

		/// <summary>
		/// Settings come from two calls. QueryConfigurationForTransactionAsync decides whether
		/// surcharging is on and gives the default percent. WebClient.GetConfiguration gives the
		/// maximum. If the second call returns null or has surcharging off, maxSurchargePercent
		/// stays 0, and the SurchargePercent setter then swaps any positive entry for the default.
		/// Any exception hides the surcharge field, but values already assigned before it are kept.
		/// </summary>
		private async Task ConfigureSurcharge(Charge model, string dpmsTenantId)
		{
			try
			{
				var configuration = await this.QueryConfigurationForTransactionAsync(dpmsTenantId);
				if (configuration != null && configuration.SurchargeEnabled)
				{
					this.ShowSurchargePercent = true;
					// TotalIncludesSurcharge is stored as ReturnSurchargeAmount, which other code
					// can read.
					this.ReturnSurchargeAmount = configuration.TotalIncludesSurcharge;
					this.SurchargeEnabled = configuration.SurchargeEnabled;

					var getConfigurationResult = WebClient.GetConfiguration(PaymentsClient.DpmsTenantId);
					if (getConfigurationResult != null && getConfigurationResult.SurchargeEnabled)
					{
						maxSurchargePercent = getConfigurationResult.MaxSurchargePercent;
						// With a maximum of 3.5, the help text reads "%      (0% to 3.50%)". The
						// number uses the current culture's N2 format.
						this.SurchargePercentHelpText = "%      (0% to " + maxSurchargePercent.ToString("N2") + "%)";
					}

					// Stored in N2 form, such as "3.00". The SurchargePercent setter falls back to
					// this value.
					this.DefaultSurchargePercent = configuration.DefaultSurchargePercent.ToString(DefaultSurchargePercentFormat);
					if (ShowSurchargePercent)
					{
						// Assigned through the setter, which checks the value against the pattern
						// and maxSurchargePercent and raises TotalAmount.
						this.SurchargePercent = DefaultSurchargePercent;
					}
				}
			}
			catch (System.Exception)
			{
				this.ShowSurchargePercent = false;
			}
		}

		/// <summary>
		/// Sets RegionCountry, which drives IsUK and the properties that depend on it. It also
		/// formats Amount from ChargeModel.Amount in minor units. An exception here reaches
		/// InitAsync's handlers.
		/// </summary>
		private async Task QueryRegionAsync(int dpmsMerchantId, string dpmsTenantId)
		{
			this.RegionInfo = await this.QueryRegionForTransactionAsync(dpmsMerchantId, dpmsTenantId);
			this.RegionCountry = RegionInfo.CountryCode;

			// The integer RegionId is cast straight to the Region enum and later sent in the
			// charge request.
			this.TransactionRegion = (EPayments.WebAPI.Contracts.Region)RegionInfo.RegionId;
			// GB formatting here follows RegionId, while IsUK follows the CountryCode string set
			// just above.
			if (RegionInfo.RegionId == ((int)EPayments.WebAPI.Contracts.Region.GB))
			{
				CultureInfo cultureGB = new CultureInfo("en-GB");
				// Minor units to currency. For example, 12345 becomes 123.45 and shows as
				// "£123.45".
				this.Amount = ( (double)ChargeModel.Amount / 100).ToString("C", cultureGB);
				// UK screens hide the expiration field and the payment-option radios and offer the
				// phone-payment choice instead.
				this.IsExpirationToBeRendered = false;
				this.ShowPhonePayment = true;
				this.ShowPaymentOptions = false;
			}
			else
			{
				// Formatted with the current culture. TotalAmount later parses Amount back with
				// that same culture.
				this.Amount = ( (double)ChargeModel.Amount / 100).ToString("C");
				this.ShowPaymentOptions = true;
			}
		}

		/// <summary>
		/// Runs the blocking GetMerchant call on the thread pool. Any exception, including a null
		/// result when reading DpmsMerchantName, reaches InitAsync.
		/// </summary>
		private async Task QueryMerchantInfoAsync(int dpmsMerchantId, string dpmsTenantId)
		{
			await Task.Run(() =>
			{
				this.MerchantInfo = WebClient.GetMerchant(dpmsMerchantId, dpmsTenantId);
				this.MerchantName = this.MerchantInfo.DpmsMerchantName;
			});
		}

		/// <summary>
		/// A 404 from the server means the guarantor has no last card. Then only the radio states
		/// are refreshed, and IsLastCardUsedToBeRendered keeps its false default. Every other
		/// WebException is rethrown to InitAsync.
		/// </summary>
		private async Task QueryDpmsGuarantorLastCardUsedAsync(string dpmsGuarantorId, string dpmsTenantId)
		{
			try
			{
				await Task.Run(() =>
				{
					this.DpmsGuarantorLastCardUsedInfo = new DpmsGuarantorLastCardUsedQueryResult();
					this.DpmsGuarantorLastCardUsedInfo = WebClient.QueryDpmsGuarantorLastCardUsed(dpmsGuarantorId, dpmsTenantId);
					if (this.DpmsGuarantorLastCardUsedInfo.UseLastCard)
					{
						// For example, Vendor "Visa" and CardNumber "1234" give "Last Credit Card
						// Used (Visa - *1234)". CardNumber is shown as returned.
						this.LastCardUsed = "Last Credit Card Used (" + this.DpmsGuarantorLastCardUsedInfo.Vendor + " - *" + this.DpmsGuarantorLastCardUsedInfo.CardNumber + ")";
					IsLastCardUsedToBeRendered = true;
					}
					else
					{
						IsLastCardUsedToBeRendered = false;

					}
					
					

					// The radio-button states derive from TransactionType, so they are re-raised
					// once the last-card option may have appeared.
					RaisePropertyChanged("UseLastCardChecked");
					RaisePropertyChanged("SwipedCardChecked");
				});
				
			}
			catch (WebException webEx)
			{
				// Only HTTP protocol errors carry a response whose status code can be checked.
				if (webEx.Status == WebExceptionStatus.ProtocolError)
				{
					HttpWebResponse response = webEx.Response as HttpWebResponse;
					if (response != null && response.StatusCode == HttpStatusCode.NotFound)
					{
						RaisePropertyChanged("UseLastCardChecked");
						RaisePropertyChanged("SwipedCardChecked");

						return;
					}
				}

				throw;
			}
		}
		public bool IsLastCardUsedToBeRendered
		{
			get
			{
				return this.isLastCardUsedToBeRendered;
			}

			set
			{
				this.isLastCardUsedToBeRendered = value;
				RaisePropertyChanged("IsLastCardUsedToBeRendered");
			}
		}
		public bool IsExpirationToBeRendered
		{
			get
			{
				return this.isExpirationToBeRendered;
			}

			set
			{
				this.isExpirationToBeRendered = value;
				RaisePropertyChanged("IsExpirationToBeRendered");
			}
		}
		/// <summary>
		/// Starts true. Only the GB branch of QueryRegionAsync turns it off.
		/// </summary>
		private bool isExpirationToBeRendered = true;
		public Charge ChargeModel { get; set; }
		#region Partial Payment support
		private ResultsData transactionResult;
		/// <summary>
		/// Replacing the result raises change events for every property derived from it, so the
		/// result view refreshes all at once. Assigning the same reference raises nothing.
		/// </summary>
		public ResultsData TransactionResultModel
		{
			get
			{
				return this.transactionResult;
			}
			set
			{
				if (this.transactionResult != value)
				{
					this.transactionResult = value;
					this.RaisePropertyChanged("ResultMessage");
					this.RaisePropertyChanged("AuthNumber");
					this.RaisePropertyChanged("CardHolder");
					this.RaisePropertyChanged("CardExpiration");
					this.RaisePropertyChanged("CardUsed");
					this.RaisePropertyChanged("IsSuccess");
					this.RaisePropertyChanged("IsFailure");
					this.RaisePropertyChanged("IsPartialPayment");
					this.RaisePropertyChanged("IsNoPartialPayment");
					this.RaisePropertyChanged("ResultMessagePartialPayment");
					this.RaisePropertyChanged("ResultMessagePartialPaymentBalance");
					this.RaisePropertyChanged("ActualAmountCharged");
					this.RaisePropertyChanged("ActualAmountChargedText");
					this.RaisePropertyChanged("ShowPhonePayment");
					this.RaisePropertyChanged("ShowPaymentOptions");
					this.RaisePropertyChanged("SignatureImage");
					this.RaisePropertyChanged("ShowSignature");
					this.RaisePropertyChanged("RegionCountry");
					this.RaisePropertyChanged("IsUK");
				}
			}
		}
		#endregion

		#region PrintReceiptOnDevice
		public ICommand PrintReceiptCommand { get; set; }
		/// <summary>
		/// State moves to Printing before the worker starts, so the progress message shows while
		/// the device waits for a choice.
		/// </summary>
		private void OnPrintReceiptOnDevice(object param)
		{
			DisplayProgressMessage = "Waiting for Selection on Device";
			this.State = ProcessingState.Printing;
			PerformPrintReceiptOnDevice();
		}

		private bool OnCanPrintReceiptOnDevice(object param)
		{
			return true;
		}

		/// <summary>
		/// The catches here cover only setting up and starting the worker. Failures during the post
		/// are handled inside Worker_DoWorkPrintReceiptOnDevice.
		/// </summary>
		private void PerformPrintReceiptOnDevice()
		{
			var dispatcher = Dispatcher.CurrentDispatcher;
			try
			{
				PrintReceiptOnDeviceArgument argument = new PrintReceiptOnDeviceArgument()
				{
					Request = this.PrintReceiptRequest,
					DeviceId = this.DeviceId,
					Dispatcher = dispatcher,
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
			catch (Exception ex)
			{
				HandlePrintReceiptOnDeviceError(ex.Message);
			}
		}
		/// <summary>
		/// Runs on a worker thread and reports results by setting State and messages from there. An
		/// argument of any other type throws ArgumentException.
		/// </summary>
		private void Worker_DoWorkPrintReceiptOnDevice(object sender, DoWorkEventArgs e)
		{
			if (!(e.Argument is PrintReceiptOnDeviceArgument argument))
			{
				throw new ArgumentException();
			}

			try
			{
				// Blocks this worker for up to PrintReceiptOnDeviceTimeout milliseconds while the
				// device prints.
				PrintReceiptResponse results = this.WebClient.PostPrintReceiptOnDevice(argument.DeviceId, argument.Request, PrintReceiptOnDeviceTimeout);
				OnPrintReceiptOnDeviceCompleted(results);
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
			// A result that arrives while an undo is in progress is dropped, so it cannot replace
			// the Canceling state.
			if (this.State != ProcessingState.Canceling)
			{
				var result = new ExtendedTransactionResponse()
				{
					Response = printReceiptResponse.Status,
					ResponseText = printReceiptResponse.Message,
					IsSuccessful = printReceiptResponse.IsSuccessful,
				};

				HandlePrintReceiptOnDeviceCompleted(result);
			}
		}

		private void HandlePrintReceiptOnDeviceCompleted(ExtendedTransactionResponse result)
		{
			// Only the first completion counts. Later results find PrintingComplete and are
			// ignored.
			if (this.State == ProcessingState.PrintingComplete)
			{
				return;
			}

			this.State = ProcessingState.PrintingComplete;

			if (result.IsSuccessful)
			{
				// An IN_QUEUE status shows the server's own text. Any other successful status
				// shows the standard receipt message.
				if (result.Response.Equals(EPayments.Contracts.Payments.PrintJobStatusModel.PrintJobStatus.IN_QUEUE.ToString()))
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
				// A blank server message falls back to the standard receipt error text.
				var errorMessage = (string.IsNullOrWhiteSpace(result.ResponseText)) ? ToolkitMessages.Receipt.ReceiptError : result.ResponseText;
				HandlePrintReceiptOnDeviceError(errorMessage);
			}
		}

		private void HandlePrintReceiptOnDeviceWebException(WebException webEx)
		{
			var webUtils = new WebUtils();
			string webErrorMessage = webUtils.WebErrorResponseMessage(webEx);

			HandlePrintReceiptOnDeviceError(webErrorMessage);
		}

		protected void HandlePrintReceiptOnDeviceError(string errorMessage)
		{
			// Receipt failures use the same Error state as charge failures, but TransactionStatus
			// is left unchanged.
			this.State = ProcessingState.Error;
			ErrorMessage = errorMessage;
		}

		private string printingCompleteMessage;
		public string PrintingCompleteMessage
		{
			get
			{
				return this.printingCompleteMessage;
			}
			set
			{
				this.printingCompleteMessage = value;
				RaisePropertyChanged("PrintingCompleteMessage");
			}
		}

		public bool IsPrinting
		{
			get { return (State == ProcessingState.Printing); }
		}

		public bool IsPrintingComplete
		{
			get { return (State == ProcessingState.PrintingComplete); }
		}
		#endregion

		public string Title
		{
			get { return "Payment Manager"; }
		}

		/// <summary>
		/// Only SaleUseLastCC clears this. Both SaleCC and SaleManualCC leave the swiped-card radio
		/// checked.
		/// </summary>
		public bool SwipedCardChecked
		{
			get { return TransactionType != EPayments.WebAPI.Contracts.TransactionType.SaleUseLastCC; }
		}

		public bool UseLastCardChecked
		{
			get { return (TransactionType == EPayments.WebAPI.Contracts.TransactionType.SaleUseLastCC); }
		}

		/// <summary>
		/// Sent as ExcludeFromUseLastCard in the charge request that PerformCharge builds.
		/// </summary>
		public bool ExcludeFromUseLastCard
		{
			get
			{
				return this.excludeFromUseLastCard;
			}
			set
			{
				this.excludeFromUseLastCard = value;
				this.RaisePropertyChanged("ExcludeFromUseLastCard");
			}
		}

		/// <summary>
		/// Hidden for the UK, where no last card is offered. The RegionCountry setter raises this
		/// property's change.
		/// </summary>
		public bool ShowExcludeFromUseLastCard
		{
			get { return !IsUK; }
		}

		private bool excludeFromUseLastCard;

		public string PatientName { get { return this.ChargeModel.PatientName; } }
		public string ResponsibleParty { get { return this.ChargeModel.GuarantorName; } }
		private string amount;
		/// <summary>
		/// TotalAmount is parsed from Amount, so both change notifications are raised together.
		/// </summary>
		public string Amount
		{
			get { return this.amount; }
			set
			{
				this.amount = value;
				this.RaisePropertyChanged("Amount");
				this.RaisePropertyChanged("TotalAmount");
			}
		}

		#region Surcharge Condition
		/// <summary>
		/// Fallback for any rejected surcharge entry. ConfigureSurcharge replaces it with the
		/// configured default in N2 form.
		/// </summary>
		private string DefaultSurchargePercent = "0.00";

		private string surchargePercentHelpText = "%";
		public string SurchargePercentHelpText
		{
			get { return this.surchargePercentHelpText; }
			set
			{
				if (this.surchargePercentHelpText != value)
				{
					this.surchargePercentHelpText = value;
					this.RaisePropertyChanged("SurchargePercentHelpText");
				}
			}
		}

		private string surchargePercent;
		/// <summary>
		/// Accepts one digit, optionally followed by a dot and more digits. "2", "2." and "2.75"
		/// pass, while "10", ".5" and "" fall back to the default. A valid value clears
		/// WarningMessage first, then warns above 3 while still allowing up to maxSurchargePercent.
		/// With a maximum of 3.5, "3.2" is stored as "3.20" with a warning, and "4" reverts to the
		/// default.
		/// </summary>
		public string SurchargePercent
		{
			get { return this.surchargePercent; }
			set
			{
				Regex reg = new Regex("^[0-9](\\.[0-9]*){0,1}$");

				if (reg.IsMatch(value))
				{
					WarningMessage = "";
					var surcharge = System.Convert.ToDecimal(value);
					if (surcharge > 3)
					{
						WarningMessage = "Card brand rules cap surcharges at 3%. State limits may vary.";
					}
					// Values above maxSurchargePercent are replaced by the default. With a maximum
					// of 0, every positive entry reverts.
					if (surcharge < 0 || surcharge > maxSurchargePercent)
					{
						surcharge = System.Convert.ToDecimal(DefaultSurchargePercent);
					}

					// Normalizes the stored text. For example, "2.5" becomes "2.50".
					this.surchargePercent = surcharge.ToString(DefaultSurchargePercentFormat);
					this.RaisePropertyChanged("SurchargePercent");
					this.RaisePropertyChanged("TotalAmount");
				}
				else
				{
					this.surchargePercent = DefaultSurchargePercent;
					this.RaisePropertyChanged("SurchargePercent");
					this.RaisePropertyChanged("TotalAmount");
				}
			}
		}

		// this property is in "C" format
		public string TotalAmount
		{
			// Parses Amount with the current culture, adds the surcharge truncated to whole cents,
			// and formats the sum. For example, 123.45 at 2.75% gives 3.394875. Times 100 that is
			// 339.4875, floored to 339, so 3.39 is added, for 126.84.
			get
			{
				decimal amountNum = 0;
				if (!string.IsNullOrEmpty(Amount))
				{
					amountNum = decimal.Parse(Amount, NumberStyles.Currency, CultureInfo.CurrentCulture);
				}

				decimal surcharge = Math.Floor(System.Convert.ToDecimal(this.SurchargePercent) / 100 * amountNum * 100) / 100;
				return (amountNum + surcharge).ToString("C", System.Globalization.CultureInfo.CurrentCulture);
			}
		}
		#endregion

		private string charging;
		/// <summary>
		/// The label for the entry mode that OnCharge picked, shown while the charge runs.
		/// </summary>
		public string Charging
		{
			get
			{
				return this.charging;
			}
			set
			{
				this.charging = value;
				this.RaisePropertyChanged("Charging");
			}
		}

		private string errorMessage;
		/// <summary>
		/// Change is raised only when the text actually differs.
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				return this.errorMessage;
			}
			set
			{
				if (this.errorMessage != value)
				{
					this.errorMessage = value;
					this.RaisePropertyChanged("ErrorMessage");
				}
			}
		}

		private string warningMessage;
		public string WarningMessage
		{
			get
			{
				return this.warningMessage;
			}
			set
			{
				if (this.warningMessage != value)
				{
					this.warningMessage = value;
					this.RaisePropertyChanged("WarningMessage");
				}
			}
		}

		/// <summary>
		/// Empty or null Response counts as failure. Otherwise StringUtilities.Contains is checked
		/// for "Approved" or "Created", ignoring case, or the response must equal "SUCCESS" exactly
		/// apart from case. ResultMessage applies the same test.
		/// </summary>
		public bool IsSuccess
		{
			get
			{
				return (!string.IsNullOrEmpty(this.TransactionResultModel.Response) &&
						(StringUtilities.Contains(this.TransactionResultModel.Response, "Approved", StringComparison.OrdinalIgnoreCase) ||
						StringUtilities.Contains(this.TransactionResultModel.Response, "Created", StringComparison.OrdinalIgnoreCase) ||
						this.TransactionResultModel.Response.Equals("SUCCESS", StringComparison.OrdinalIgnoreCase)));
			}
		}

		public bool IsFailure
		{
			get { return !IsSuccess; }
		}

		/// <summary>
		/// -1 until PerformCharge records the device it used. Receipt printing sends this value.
		/// The setter raises no change event.
		/// </summary>
		public int DeviceId
		{
			get
			{
				return this.deviceId;
			}
			set
			{
				this.deviceId = value;
			}
		}

		private int deviceId = -1;

		public string ResultMessage
		{
			get
			{
				if (string.IsNullOrEmpty(this.TransactionResultModel.Response))
				{
					return "";
				}
				if (StringUtilities.Contains(this.TransactionResultModel.Response, "Approved", StringComparison.OrdinalIgnoreCase) ||
					 StringUtilities.Contains(this.TransactionResultModel.Response, "Created", StringComparison.OrdinalIgnoreCase) ||
					 this.TransactionResultModel.Response.Equals("SUCCESS", StringComparison.OrdinalIgnoreCase))
				{
					return "Payment Successfully Completed!";
				}
				// "Declined" is matched exactly and case-sensitively. Other failures read as
				// "Response - ResponseText", for example "Error - Timeout".
				if (this.TransactionResultModel.Response.Equals("Declined"))
				{
					return "Payment Declined" + " - " + this.TransactionResultModel.ResponseText;
				}
				return this.TransactionResultModel.Response + " - " + this.TransactionResultModel.ResponseText;
			}
		}

		public bool IsPartialPayment
		{
			get
			{
				// A partial payment needs a ResponseCode, a PartialPayment object and a non-empty
				// remaining balance.
				if (TransactionResultModel.ResponseCode != null && TransactionResultModel.PartialPayment != null && !(string.IsNullOrEmpty(TransactionResultModel.PartialPayment.PartialPaymentBalance)))
				{
					return true;
				}
				return false;
			}
		}

		public string ResultMessagePartialPayment
		{
			get
			{
				if (IsPartialPayment)
				{
					return "Partial Payment Successfully Completed!";
				}
				else
				{
					return "Payment Successfully Completed!";
				}
			}
		}

		/// <summary>
		/// The balance text is parsed as a decimal and shown as currency. For example, "12.50"
		/// gives "Amount Remaining: £12.50" in the UK. Text that cannot be parsed leaves the result
		/// empty.
		/// </summary>
		public string ResultMessagePartialPaymentBalance
		{
			get
			{
				string partialPaymentBalance = string.Empty;

				if (IsPartialPayment)
				{
					try
					{
						string balanceAmount = string.Empty;

						if (IsUK)
						{
							CultureInfo cultureGB = new CultureInfo("en-GB");
							balanceAmount = decimal.Parse(this.TransactionResultModel.PartialPayment.PartialPaymentBalance).ToString("C", cultureGB);
						}
						else
						{
							balanceAmount = decimal.Parse(this.TransactionResultModel.PartialPayment.PartialPaymentBalance).ToString("C");
						}

						partialPaymentBalance = "Amount Remaining: " + balanceAmount;
					}
					catch (Exception)
					{
					}
				}

				return partialPaymentBalance;
			}
		}

		public bool IsNoPartialPayment
		{
			get { return !IsPartialPayment; }
		}

		public string AuthNumber
		{
			get { return this.TransactionResultModel.AuthCode; }
		}

		public string CardHolder 
		{ 
			get
			{
				// Blank cardholder names show as "Not Available".
				if (!string.IsNullOrEmpty(this.TransactionResultModel.CardHolder))
				{
					return this.TransactionResultModel.CardHolder;
				}
				else
				{
					return "Not Available";
				}
			}
		}	
		public string CardExpiration
		{
			get 
			{
				if (this.TransactionResultModel.ExpirationDate != null)
				{
					return this.TransactionResultModel.ExpirationDate;
				}
				else
				{
					return "";
				}
			}
		}

		private string cardUsed = "";

		/// <summary>
		/// Filled by HandleChargeCompleted as vendor plus the last four digits, or left empty when
		/// there is no card number.
		/// </summary>
		public string CardUsed
		{
			get
			{
				return this.cardUsed;
			}
			set
			{
				this.cardUsed = value;
				this.RaisePropertyChanged("CardUsed");
			}
		}

				private string lastCardUsed = "";
		public string LastCardUsed
		{
			get
			{
				return this.lastCardUsed;
			}
			set
			{
				this.lastCardUsed = value;
				this.RaisePropertyChanged("LastCardUsed");
			}
		}
		/// <summary>
		/// Devices can only be changed while options are being chosen.
		/// </summary>
		public bool DeviceSelectable
		{
			get
			{
				return State == ProcessingState.ChoosingOptions;
			}
		}

		private bool isPhonePayment;

		/// <summary>
		/// Only read in OnCharge, and only for UK charges.
		/// </summary>
		public bool IsPhonePayment
		{
			get
			{
				return this.isPhonePayment;
			}
			set
			{
				this.isPhonePayment = value;
				this.RaisePropertyChanged("IsPhonePayment");
			}
		}

		public bool IsChoosingOptions
		{
			get { return State == ProcessingState.ChoosingOptions; }
		}

		public bool IsProcessing
		{
			// Canceling and Initializing also count as processing, so the phone-payment option is
			// disabled during an undo.
			get { return State == ProcessingState.Processing || State == ProcessingState.Initializing || State == ProcessingState.Canceling; }
		}

		public bool IsComplete
		{
			// Completion is split by region so the UK and other regions can show different result
			// panels.
			get { return (State == ProcessingState.Complete && !IsUK); }
		}

		public bool IsCompleteUK
		{
			get { return (State == ProcessingState.Complete && IsUK); }
		}

		public bool IsError { get { return State == ProcessingState.Error; } }

		private bool showSurchargePercent;
		public bool ShowSurchargePercent
		{
			get { return this.showSurchargePercent; }
			set
			{
				this.showSurchargePercent = value;
				this.RaisePropertyChanged("ShowSurchargePercent");
			}
		}

		private decimal maxSurchargePercent;
		private bool isLastCardUsedToBeRendered;


		private bool showPhonePayment;

		public bool ShowPhonePayment
		{
			get
			{
				return this.showPhonePayment;
			}
			set
			{
				this.showPhonePayment = value;
				this.RaisePropertyChanged("ShowPhonePayment");
			}
		}

		public bool IsPhonePaymentEnabled
		{
			// Disabled while busy and after a UK charge completes.
			get { return !IsProcessing && !IsCompleteUK; }
		}

		public bool IsDisplayingProgressMessage
		{
			// Printing shows the progress message too, although it is not counted as IsProcessing.
			get { return State == ProcessingState.Processing || State == ProcessingState.Initializing || State == ProcessingState.Canceling || State == ProcessingState.Printing; }
		}

		private bool showPaymentOptions = false;

		public bool ShowPaymentOptions
		{
			get
			{
				// The stored flag applies only while choosing options. QueryRegionAsync turns it
				// off for GB.
				return IsChoosingOptions && this.showPaymentOptions;
			}
			set
			{
				this.showPaymentOptions = value;
				this.RaisePropertyChanged("ShowPaymentOptions");
			}
		}

		#region Charge
		public DelegateCommand ChargeCommand { get; set; }

		/// <summary>
		/// Chooses the Charging label from TransactionType, then moves State to Processing before
		/// PerformCharge. PerformCharge may still stop at manual entry.
		/// </summary>
		void OnCharge(object param)
		{
			// A UK phone payment is always sent as SaleManualCC, and it runs on the selected
			// device.
			if (this.IsPhonePayment && this.IsUK)
			{
				// This overrides whichever radio was chosen. PerformCharge then sends the charge
				// to the selected device rather than the card-not-present one.
				this.TransactionType = EPayments.WebAPI.Contracts.TransactionType.SaleManualCC;
			}

			if (TransactionType == EPayments.WebAPI.Contracts.TransactionType.SaleManualCC)
			{
				this.Charging = "Manual card entry";
			}
			else if (TransactionType == EPayments.WebAPI.Contracts.TransactionType.SaleUseLastCC)
			{
				this.Charging = "Use last credit card";
			}
			else
			{
				this.Charging = "Swiped / Inserted / Tapped Card";
			}

			this.State = ProcessingState.Processing;
			PerformCharge();
		}

		bool OnCanCharge(object param)
		{
			// When a device list is shown, a device must be selected. When none is shown, charging
			// is always allowed.
			return SelectedDevice != null || ShowDeviceList == false;
		}
		#endregion

		#region RadioButton
		public ICommand RadioButtonCommand { get; set; }

		/// <summary>
		/// The parameter is compared with the TransactionType names, ignoring case. An unmatched
		/// name leaves TransactionType unchanged.
		/// </summary>
		void OnRadioButtonSelect(object param)
		{
			string transactionType = param as string;
			if (transactionType.Equals(EPayments.WebAPI.Contracts.TransactionType.SaleCC.ToString(), StringComparison.OrdinalIgnoreCase))
			{
				TransactionType = EPayments.WebAPI.Contracts.TransactionType.SaleCC;
			}
			else if (transactionType.Equals(EPayments.WebAPI.Contracts.TransactionType.SaleUseLastCC.ToString(), StringComparison.OrdinalIgnoreCase))
			{
				TransactionType = EPayments.WebAPI.Contracts.TransactionType.SaleUseLastCC;
			}
			else if (transactionType.Equals(EPayments.WebAPI.Contracts.TransactionType.SaleManualCC.ToString(), StringComparison.OrdinalIgnoreCase))
			{
				TransactionType = EPayments.WebAPI.Contracts.TransactionType.SaleManualCC;
			}
		}

		bool OnRadioButtonCanSelect(object param)
		{
			return true;
		}
		#endregion
		/// <summary>
		/// Called on the charge worker thread. Results that arrive during an undo are ignored.
		/// Otherwise the response is copied into ResultsData, a UK signature is decoded, and the
		/// outcome is routed to cancellation, completion or error.
		/// </summary>
		void OnChargeCompleted(PostTransactionResult transactionResult)
		{
			if (this.State != ProcessingState.Canceling)
			{
				var result = new ResultsData()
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
					Language = transactionResult.Language,
					Signature = transactionResult.Signature,
					SurchargeAmount = transactionResult.SurchargeAmount
			};
				if (IsUK && !string.IsNullOrEmpty(transactionResult.Signature))
				{
					// Decoding happens on the worker thread. An invalid Base64 string throws, and
					// Worker_DoWork turns that into a charge error.
					SignatureImage = Base64ToBitmap(transactionResult.Signature);
				}
				else
				{
					SignatureImage = null;
				}
				// Kept so an undo that fails can still report this charge as the result.
				this.ChargeCCResults = result;

				// A user or point-of-sale cancellation is shown as an error, and Cancellation is
				// returned to the caller.
				if (StringUtilities.Contains(result.Response, "UserCancelled", StringComparison.OrdinalIgnoreCase) || StringUtilities.Contains(result.Response, "PosCancelled", StringComparison.OrdinalIgnoreCase))
				{
					HandleChargeError("Transaction Canceled by User");
					this.TransactionStatus = WebUtils.NativeExitStatus.Cancellation;

				}
				else
				{					
					HandleChargeCompleted(result, TransactionType.ToString());
				}
			}
		}

		void OnError(object sender, Exception e)
		{
			if (State != ProcessingState.Canceling)
			{
				HandleChargeError(e.Message);
			}
		}

		/// <summary>
		/// SaleManualCC outside the UK opens the PayFields form, prefilled with the given defaults.
		/// SaleUseLastCC builds the token from the stored last-card info. SaleCC and UK manual
		/// entry return ExternalCardTokenInfo.Error() without touching State, because the card is
		/// read on the device.
		/// </summary>
		private ExternalCardTokenInfo GetExternalTokenInfo(Dispatcher dispatcher, string defaultCardholderAddress = "", string defaultCardholderPostalCode = "", string defaultCardholderName = "")
		{
			ExternalCardTokenInfo result;

			if (TransactionType == EPayments.WebAPI.Contracts.TransactionType.SaleManualCC)
			{
				if (IsUK)
				{
					result = ExternalCardTokenInfo.Error();
				}
				else
				{
					try
					{
						PayFieldsTokenProvider provider = new PayFieldsTokenProvider(); //I am going to keep the variable name provider but for GP their tokenprovider is pay field

						// The dispatcher is passed in so the provider can work on the UI thread.
						// isCancelled reports whether the user closed the form.
						IManualEntryToken token = provider.GetManualEntryToken(out var isCancelled, dispatcher, defaultCardholderAddress, defaultCardholderPostalCode, defaultCardholderName);

						if (isCancelled)
						{
							// A cancelled form records Cancellation and then takes the same
							// empty-token path, which sets State to Error.
							TransactionStatus = WebUtils.NativeExitStatus.Cancellation;
							token = null;
						}

						if (token == null || string.IsNullOrEmpty(token.ManualEntryToken))
						{
							HandleChargeError("You must enter card data manually on the provided form when choosing\n" + "\"Enter Card Information Manually\".");
							result = ExternalCardTokenInfo.Error();
						}
						else
						{
							result = ExternalCardTokenInfo.FromIManualEntryToken(token);
						}
					}
					catch (ConfigurationErrorsException ex)
					{
						HandleChargeError(ex.Message);
						result = ExternalCardTokenInfo.Error();
					}
				}
			}
			else if (TransactionType == EPayments.WebAPI.Contracts.TransactionType.SaleUseLastCC)
			{
				result = ExternalCardTokenInfo.FromUseLastCardInfo(this.DpmsGuarantorLastCardUsedInfo);
			}
			else
			{
				result = ExternalCardTokenInfo.Error();
			}
			return result;
		}

		private void PerformCharge()
		{
			//// The current Dispatcher which calls this method is required in some processes 
			//// to do the processing on the UI Thread
			Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

			// This call runs before the try block below, and it may show the manual-entry form.
			var externalTokenInfo = this.GetExternalTokenInfo(dispatcher, this.ChargeModel.CardholderAddress, this.ChargeModel.CardholderPostalCode, this.ChargeModel.CardholderName);
			// GetExternalTokenInfo calls HandleChargeError, which sets State to Error, when manual
			// entry fails or is cancelled. In that case nothing is posted. For SaleCC and UK
			// manual entry it returns ExternalCardTokenInfo.Error() without setting Error, so the
			// charge continues on the device.
			if (State == ProcessingState.Error)
			{
				return;
			}

			try
			{
				ChargeArgument argument = new ChargeArgument() { Request = null, Dispatcher = dispatcher };

				BackgroundWorker worker = new BackgroundWorker();

				// Manual entry outside the UK and last-card charges go to the card-not-present
				// device. SaleCC and UK manual entry use the selected device, or DefaultDevice
				// when none is selected.
				int deviceId = FixedDeviceIds.CardNotPresentDevice;
				if (TransactionType == EPayments.WebAPI.Contracts.TransactionType.SaleCC || (TransactionType == EPayments.WebAPI.Contracts.TransactionType.SaleManualCC && IsUK))
				{
					deviceId = (SelectedDevice?.DeviceId) ?? FixedDeviceIds.DefaultDevice;
				}

				this.DeviceId = deviceId;

				// If the server reports a newer version than the PaymentsWebClient assembly, the
				// update flags are set. A version string that cannot be parsed throws and is
				// reported through HandleChargeError.
				ToolkitVersionResult version = GetToolkitVersion(PaymentsClient.DpmsTenantId, this.ChargeModel.DpmsMerchantId, deviceId);
				Version currentVersion = typeof(PaymentsWebClient).Assembly.GetName().Version;
				if (new Version(version.VersionNumber) > currentVersion)
				{
					UpdateAvailable = version.UpdateAvailable;
					UpdateMessage = version.UpdateMessage;
				}

				argument.Request = new PostTransactionRequest()
				{
					DeviceId = deviceId,
					TransactionType = TransactionType,
					TransactionRequestDetail =
						new TransactionRequestDetail()
						{
							Region = TransactionRegion,
							DpmsTransactionId = this.ChargeModel.DpmsTransactionId,
							TransactionAmount = ((decimal)this.ChargeModel.Amount / 100),
							SurchargePercent = System.Convert.ToDecimal(SurchargePercent),
							GuarantorName = this.ChargeModel.GuarantorName,
							DpmsGuarantorId = this.ChargeModel.DpmsGuarantorId,
							DpmsTenantId = PaymentsClient.DpmsTenantId,
							DpmsMerchantId = System.Convert.ToInt32(this.ChargeModel.DpmsMerchantId),
							OriginalDpmsTransactionId = "",
							PatientName = this.ChargeModel.PatientName,
							ExternalToken = externalTokenInfo.Token,
							IsExternalTokenTemporary = externalTokenInfo.IsTokenTemporary,
							Address = externalTokenInfo.Address,
							PostalCode = externalTokenInfo.PostalCode,
							CardholderName = externalTokenInfo.CardholderName,
							ExcludeFromUseLastCard = this.ExcludeFromUseLastCard,
						},
				};

				worker.DoWork += Worker_DoWork;
				worker.WorkerSupportsCancellation = false;
				// The charge runs on a worker thread. Completion and errors are reported from
				// there by OnChargeCompleted and the error handlers.
				worker.RunWorkerAsync(argument);
			}
			catch (WebException webEx)
			{
				HandleChargeErrorWebException(webEx);
			}
			catch (Exception ex)
			{
				HandleChargeError(ex.Message);
			}
		}

		void Worker_DoWork(object sender, DoWorkEventArgs e)
		{
			if (!(e.Argument is ChargeArgument argument))
			{
				throw new ArgumentException();
			}
			try
			{
				// The timeout starts before the blocking post. HandleChargeError,
				// HandleChargeCompleted and HandleUndoError stop it.
				StartCancellationTimeout();
				PostTransactionResult results = WebClient.PostTransaction<PostTransactionResult>(argument.Request, CardPresentRequestTimeout);



				// A result without a LanterixTransactionId is treated as a failure and goes through
				// HandleChargeError instead of completing.
				if (!results.LanterixTransactionId.HasValue) throw new Exception("EPayments WebAPI did not return a valid transaction ID");

				OnChargeCompleted(results);
			}
			catch (WebException webEx)
			{
				HandleChargeErrorWebException(webEx);
			}
			catch (Exception ex)
			{
				HandleChargeError(ex.Message);
			}
		}

		/// <summary>
		/// The undo failed, so the original charge still stands. Its result is shown and Success is
		/// returned, while State Error displays the message.
		/// </summary>
		protected void HandleUndoError(ResultsData results, string transactionType, string errorMessage)
		{
			StopCancellationTimeout();
			logger.Debug("Undo was unsuccessful. Return charge successful to the DPMS.");
			State = ProcessingState.Error;
			ErrorMessage = errorMessage;
			TransactionResultModel = results;
			TransactionStatus = WebUtils.NativeExitStatus.Success;
		}

		/// <summary>
		/// Only the first completion counts. Success stores the charged amount and surcharge in
		/// minor units on ChargeModel. For example, "126.84" becomes 12684 and "3.39" becomes 339.
		/// Any other response goes to HandleResponseError.
		/// </summary>
		protected override void HandleChargeCompleted(ResultsData results, string transactionType)
		{
			if (this.State == ProcessingState.Complete)
			{
				return;
			}

			StopCancellationTimeout();
			this.State = ProcessingState.Complete;

			TransactionResultModel = results;
			// For example, Vendor "Visa" and a card number ending in 1234 give "Visa - *1234". A
			// null or empty number gives "".
			CardUsed = (TransactionResultModel.CardNumber == null) ? "" :
						String.IsNullOrEmpty(TransactionResultModel.CardNumber) ? "" :
						(TransactionResultModel.Vendor + " - *" + TransactionResultModel.CardNumber.Substring(TransactionResultModel.CardNumber.Length - 4));

			if (IsSuccess)
			{
				decimal amount = Convert.ToDecimal(TransactionResultModel.Amount) * 100; // It'll be an exact value now so no need to round
				// decimal.ToInt32 truncates toward zero.
				ChargeModel.ActualAmountCharged = decimal.ToInt32(amount);
				decimal surchargeAmount = Convert.ToDecimal(TransactionResultModel.SurchargeAmount) * 100; // It'll be an exact value now so no need to round
				ChargeModel.ActualSurchargeAmountCharged = decimal.ToInt32(surchargeAmount);
				RaisePropertyChanged("ActualAmountCharged");
				RaisePropertyChanged("ActualAmountChargedText");
				logger.Debug(string.Format("HandleChargeCompleted - converted {0} to {1}", TransactionResultModel.Amount, ChargeModel.ActualAmountCharged));
				logger.Debug(string.Format("HandleChargeCompleted - converted {0} to {1}", TransactionResultModel.SurchargeAmount, ChargeModel.ActualSurchargeAmountCharged));

				TransactionStatus = WebUtils.NativeExitStatus.Success;
			}
			else
			{
				HandleResponseError(TransactionResultModel);
			}
		}

		public int ActualAmountCharged
		{
			get { return ChargeModel.ActualAmountCharged; }
		}

		/// <summary>
		/// Culture specific amount.
		/// UK: ActualAmountChargedText = £3.47
		/// US: ActualAmountChargedText = $3.47 (incl. $0.32 surcharge)
		/// </summary>
		public string ActualAmountChargedText
		{
			get
			{
				// The UK shows ActualAmountCharged alone. Elsewhere the surcharge is added. For
				// example, 12684 plus 339 shows as "$130.23 (incl. $3.39 surcharge)", and a zero
				// surcharge drops the bracket.
				if (IsUK)
				{
					CultureInfo cultureGB = new CultureInfo("en-GB");
					return (((double)ActualAmountCharged) / 100).ToString("C", cultureGB);
				}

				double total = ((double)ActualAmountCharged + ActualSurchargeAmountCharged) / 100;
				string result = total.ToString("C");
				if (ActualSurchargeAmountCharged > 0)
				{
					result = result + string.Format(" (incl. {0} surcharge)", ((double)ActualSurchargeAmountCharged / 100).ToString("C"));
				}
				return result;
			}
		}

		public int ActualSurchargeAmountCharged
		{
			get { return ChargeModel.ActualSurchargeAmountCharged; }
		}

		/// <summary>
		/// Culture specific amount.
		/// UK: ActualSurchargeAmountChargedText = £0.32
		/// US: ActualSurchargeAmountChargedText = $0.32
		/// </summary>
		public string ActualSurchargeAmountChargedText
		{
			get
			{
				if (IsUK)
				{
					CultureInfo cultureGB = new CultureInfo("en-GB");
					return (((double)ActualSurchargeAmountCharged) / 100).ToString("C", cultureGB);
				}

				return (((double)ActualSurchargeAmountCharged) / 100).ToString("C");
			}
		}

		/// <summary>
		/// Sets the native exit status from the error response, then shows the response's message.
		/// </summary>
		private void HandleChargeErrorWebException(WebException ex)
		{
			var webUtils = new WebUtils();
			string webErrorMessage = webUtils.WebErrorResponseMessage(ex);

			TransactionStatus = webUtils.GetNativeStatusFromWebErrorResponse(ex);

			HandleChargeError(webErrorMessage);
		}

		/// <summary>
		/// Every charge failure path ends here. It stops the cancellation timeout and sets State to
		/// Error. Messages about null values or remote server errors are replaced by a hint listing
		/// the configured service addresses. TransactionStatus is left to the callers.
		/// </summary>
		protected override void HandleChargeError(string errorMessage)
		{
			this.StopCancellationTimeout();
			this.State = ProcessingState.Error;

			if (StringUtilities.Contains(errorMessage, "Value cannot be null", StringComparison.OrdinalIgnoreCase) ||
				StringUtilities.Contains(errorMessage, "remote server returned an error", StringComparison.OrdinalIgnoreCase))
			{
				this.ErrorMessage = "Error: Please check configuration setup for " +
					"Authentication Service: " + WebClient.AuthenticationAddress + ", and " +
					"Epayments Service: " + WebClient.BaseAddress;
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
				this.RaisePropertyChanged("MerchantName");
			}
		}
		private string merchantName;

		#region US signature not verified undo
		public ICommand VoidCommand { get; set; }
		void OnVoid(object param)
		{
			PerformUndo();
		}

		bool OnCanVoid(object param)
		{
			return true;
		}

		/// <summary>
		/// Canceling makes late charge and print results be dropped, and it clears IsCompleteUK,
		/// which is raised here. The undo gets a fresh GUID as its DpmsTransactionId and points to
		/// the charge through OriginalDpmsTransactionId.
		/// </summary>
		private void PerformUndo()
		{
			logger.Debug("Signature was rejected. Trying to undo the charge");
			Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
			BackgroundWorker worker = new BackgroundWorker();
			DisplayProgressMessage = "Cancelling payment...";
			this.State = ProcessingState.Canceling;
			RaisePropertyChanged("IsCompleteUK");

			try
			{
				UndoChargeArgument argument = new UndoChargeArgument()
				{
					Request = new PostTransactionRequest()
					{
						DeviceId = (SelectedDevice?.DeviceId) ?? FixedDeviceIds.DefaultDevice,
						TransactionType = EPayments.WebAPI.Contracts.TransactionType.UndoCC,
						TransactionRequestDetail = new TransactionRequestDetail()
						{
							DpmsTransactionId = Guid.NewGuid().ToString(), // CSD requires a transaction ID, little to no chance collisionw within NPM niche
							TransactionAmount = ((decimal)this.ChargeModel.Amount / 100),
							GuarantorName = this.ChargeModel.GuarantorName,
							DpmsGuarantorId = this.ChargeModel.DpmsGuarantorId,
							DpmsTenantId = PaymentsClient.DpmsTenantId,
							DpmsMerchantId = this.ChargeModel.DpmsMerchantId,
							OriginalDpmsTransactionId = this.ChargeModel.DpmsTransactionId,
							PatientName = this.ChargeModel.PatientName,
						}
					},
					Dispatcher = dispatcher,
				};

				worker.DoWork += Worker_DoWorkUndo;
				worker.WorkerSupportsCancellation = false;
				worker.RunWorkerAsync(argument);
			}
			catch (WebException webEx)
			{
				HandleUndoError(ChargeCCResults, TransactionType.ToString(), "Unable to Cancel the transaction. " + webEx.Message);
			}
			catch (Exception ex)
			{
				HandleUndoError(ChargeCCResults, TransactionType.ToString(), "Unable to Cancel the transaction. " + ex.Message);
			}
		}

		/// <summary>
		/// A successful undo returns Cancellation and shows the voided message through
		/// HandleChargeError, so the screen ends in the Error state. A missing transaction ID or
		/// any exception goes to HandleUndoError instead.
		/// </summary>
		void Worker_DoWorkUndo(object sender, DoWorkEventArgs e)
		{
			if (!(e.Argument is UndoChargeArgument argument))
			{
				throw new ArgumentException();
			}
			try
			{
				PostTransactionResult results = WebClient.PostUndoTransaction<PostTransactionResult>(argument.Request, CardPresentRequestTimeout);

				if (!results.LanterixTransactionId.HasValue)
				{
					HandleUndoError(ChargeCCResults, TransactionType.ToString(), "Unable to Cancel the transaction. ");
					return;
				}
				this.TransactionStatus = WebUtils.NativeExitStatus.Cancellation;
				logger.Debug("Undo was successful. Return transaction cancelled to the DPMS.");
				HandleChargeError("Signature Rejected * Sale has been Voided");
			}
			catch (WebException webEx)
			{
				HandleUndoError(ChargeCCResults, TransactionType.ToString(), "Unable to Cancel the transaction. " + webEx.Message);
			}
			catch (Exception ex)
			{
				HandleUndoError(ChargeCCResults, TransactionType.ToString(), "Unable to Cancel the transaction. " + ex.Message);
			}
		}
		#endregion US signature not verified undo

		/// <summary>
		/// The last charge result set by OnChargeCompleted. Undo failures report it.
		/// </summary>
		private ResultsData ChargeCCResults { get; set; }
		/// <summary>
		/// Each argument class carries the request to its worker, plus the dispatcher captured on
		/// the thread that started it.
		/// </summary>
		private class PrintReceiptOnDeviceArgument
		{
			public Dispatcher Dispatcher;
			public PrintReceiptRequest Request { get; set; }
			public int DeviceId { get; set; }
		}
		private class ChargeArgument
		{
			public Dispatcher Dispatcher;
			public PostTransactionRequest Request { get; set; }
		}
		private class UndoChargeArgument
		{
			public Dispatcher Dispatcher;
			public PostTransactionRequest Request { get; set; }
		}

		#region Country
		/// <summary>
		/// IsUK and the region-dependent display properties all derive from this value, so each
		/// one's change is raised.
		/// </summary>
		public string RegionCountry
		{
			get { return this.regionCountry; }
			set
			{
				this.regionCountry = value;
				this.RaisePropertyChanged("RegionCountry");
				this.RaisePropertyChanged("IsUK");
				this.RaisePropertyChanged("ShowSignature");
				this.RaisePropertyChanged("ShowPhonePayment");
				this.RaisePropertyChanged("ShowPaymentOptions");
				this.RaisePropertyChanged("ShowExcludeFromUseLastCard");
			}
		}
		private string regionCountry;

		// UK transactions always use signature capture, even for manual entry
		public bool IsUK
		{
			// An exact, case-sensitive match against the enum name "GB".
			get { return this.RegionCountry == EPayments.WebAPI.Contracts.Region.GB.ToString(); }
		}
		#endregion

		#region Signature
		// When a signature is available SignatureImage is what displays the Image in the UI
		public bool ShowSignature
		{
			// True only for UK charges after OnChargeCompleted has decoded a signature.
			get { return IsUK && SignatureImage != null; }
		}
		public System.Drawing.Image SignatureImage
		{
			get
			{
				return this.signatureImage;
			}
			set
			{
				this.signatureImage = value;
				this.RaisePropertyChanged("SignatureImage");
				this.RaisePropertyChanged("ShowSignature");
			}
		}
		private System.Drawing.Image signatureImage;

		// ViewModel returns merchant's setting for ReturnSurchargeAmount
		public bool ReturnSurchargeAmount
		{
			// Holds the merchant's TotalIncludesSurcharge setting from ConfigureSurcharge. Neither
			// this nor SurchargeEnabled raises change events.
			get
			{
				return returnSurchargeAmount;
			}
			set
			{
				returnSurchargeAmount = value;
			}
		}

		public bool SurchargeEnabled
		{
			get { return surchargeEnabled; }
			set { surchargeEnabled = value; }
		}

		private bool returnSurchargeAmount;
		private bool surchargeEnabled;

		/// <summary>
		/// OnLoad caching reads the whole stream during EndInit, so the image survives disposal of
		/// the stream. Freeze allows the image to be used off the thread that built it, which
		/// matters because this runs on the charge worker.
		/// </summary>
		private static Bitmap Base64ToBitmap(string base64String)
		{
			byte[] bytes = Convert.FromBase64String(base64String);

			BitmapImage image = new BitmapImage();
			using (var stream = new MemoryStream(bytes))
			{
				image.BeginInit();
				image.CacheOption = BitmapCacheOption.OnLoad;
				image.StreamSource = stream;
				image.EndInit();
				image.Freeze();
			}
			return BitmapImage2Bitmap(image);
		}

		/// <summary>
		/// Re-encodes the WPF image as BMP into memory. A GDI+ Bitmap built from a stream needs
		/// that stream kept open, so a copy is returned that does not depend on the disposed
		/// stream.
		/// </summary>
		private static Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
		{
			using (System.IO.MemoryStream outStream = new System.IO.MemoryStream())
			{
				var enc = new BmpBitmapEncoder();
				enc.Frames.Add(BitmapFrame.Create(bitmapImage));
				enc.Save(outStream);
				using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream))
				{
					return new System.Drawing.Bitmap(bitmap);
				}
			}
		}
		#endregion
	}
}
