namespace EPaymentsBELSAZOClient.ViewModels
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using EPayments.WebAPI.Contracts;

    using EPaymentsBELSAZOClient.Native.Data;

    /// <summary>
    /// The Single Trans. Details View Model
    /// </summary>
    /// <seealso cref="EPaymentsBELSAZOClient.ViewModels.EPaymentsViewModelBase" />
    class SingleTransactionDetailsViewModel : EPaymentsViewModelBase
    {
        /// <summary>
        /// Never changed in this class, so InitAsync always runs the id lookup, even for the
        /// constructor that is given a transaction.
        /// </summary>
        private TransactionDetailsType TransactionDetailsType = TransactionDetailsType.ByDpmsTransactionId;
        private TransactionDetails _PaymentTransactionInfo;
        private string DpmsTransactionId;

        private Region TransactionRegion;
        /// <summary>
        /// Null until the region query succeeds; formatting with a null culture uses the current
        /// thread culture.
        /// </summary>
        private CultureInfo RegionCulture;

        private string errorMessage;
        private bool isExpirationToBeRendered = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleTransactionDetailsViewModel" /> class.
        /// </summary>
        /// <param name="dpmsTransactionId">The dpms transaction identifier.</param>
        public SingleTransactionDetailsViewModel(string dpmsTransactionId)
        {
            this.DpmsTransactionId = dpmsTransactionId;
            this.State = ProcessingState.Processing;
            // Not awaited; failures are reported through HandleError and the Error state.
            this.InitAsync();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleTransactionDetailsViewModel" /> class.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        public SingleTransactionDetailsViewModel(TransactionDetails transaction)
        {
            // Uses the given details directly with no region query, so the amounts use the current
            // culture.
            this.PaymentTransactionInfo = transaction;
            this.DpmsTransactionId = transaction.DpmsTransactionId;
            this.State = ProcessingState.Complete;
        }

        private async Task InitAsync()
        {
            try
            {
                this.DisplayProgressMessage = @"Processing...";

                if (this.TransactionDetailsType == TransactionDetailsType.ByDpmsTransactionId)
                {
                    await this.QueryTransactionInfoByDpmsTransactionId();
                }

                // Region errors are caught inside, so the view still becomes Complete with default
                // formatting.
                await this.QueryRegionForTransactionAsync();

                this.State = ProcessingState.Complete;
                // Success here sets the receipt-success status code even though this view only
                // displays details.
                this.TransactionStatus = (int)TransactionManager.TransactionStatus.ReceiptSuccess;
            }
            catch (System.Net.WebException webEx)
            {
                var webUtils = new WebUtils();

                String message = webUtils.WebErrorResponseMessage(webEx);
                this.TransactionStatus = webUtils.GetNativeStatusFromWebErrorResponse(webEx);

                HandleError(message);
            }
            catch (Exception ex)
            {

                HandleError(ex.Message);
                Console.WriteLine(@"Error occurred: " + ex.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the payment transition information.
        /// </summary>
        /// <value>
        /// The payment transition information.
        /// </value>
        public TransactionDetails PaymentTransactionInfo
        {
            get
            {
                return _PaymentTransactionInfo;
            }
            set
            {
                // Only a different instance raises change events, so changes made inside the same
                // object are not shown.
                if (this._PaymentTransactionInfo != value)
                {
                    this._PaymentTransactionInfo = value;
                    this.RaisePropertyChanged(nameof(this.PaymentTransactionInfo));
                    this.RaisePropertyChanged(nameof(this.AccountNumber));
                    this.RaisePropertyChanged(nameof(this.Amount));
                    this.RaisePropertyChanged(nameof(this.AuthorizedAmount));
                    this.RaisePropertyChanged(nameof(this.IsSwipe));
                    this.RaisePropertyChanged(nameof(this.IsPaymentPlan));
                    this.RaisePropertyChanged(nameof(this.Expiration));
                    this.RaisePropertyChanged(nameof(this.LocalTransactionTime));
                    this.RaisePropertyChanged(nameof(this.IsSurchargeToBeRendered));
                    this.RaisePropertyChanged(nameof(this.SurchargeAmount));
                }
            }
        }

        /// <summary>
        /// Gets the account number.
        /// </summary>
        /// <value>
        /// The account number.
        /// </value>
        public string AccountNumber
        {
            get
            {
                if (this._PaymentTransactionInfo != null)
                {
                    // Shows the card number, or the ACH account number when there is no card
                    // number.
                    return string.IsNullOrEmpty(_PaymentTransactionInfo.CardNumber)
                        ? _PaymentTransactionInfo.ACHAccontNumber : _PaymentTransactionInfo.CardNumber;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the amount.
        /// </summary>
        /// <value>
        /// The amount.
        /// </value>
        public string Amount
        {
            get
            {
                if (this._PaymentTransactionInfo != null)
                {
                    if (this._PaymentTransactionInfo.TransactionAmount.HasValue)
                    {
                        return this._PaymentTransactionInfo.TransactionAmount.Value.ToString(@"C", this.RegionCulture);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the authorized amount.
        /// </summary>
        /// <value>
        /// The authorized amount.
        /// </value>
        public string AuthorizedAmount
        {
            get
            {
                if (this._PaymentTransactionInfo != null && (this._PaymentTransactionInfo.AmountAuthorized.HasValue || this._PaymentTransactionInfo.TransactionAmount.HasValue))
                {
                    decimal totalAmount = this._PaymentTransactionInfo.AmountAuthorized.HasValue
                        ? this._PaymentTransactionInfo.AmountAuthorized.Value
                        : this._PaymentTransactionInfo.TransactionAmount.Value;

                    if (this._PaymentTransactionInfo.SurchargeAmountAuthorized.HasValue)
                    {
                        // The authorized surcharge is added in, e.g. 100.00 + 3.00 gives 103.00.
                        totalAmount += this._PaymentTransactionInfo.SurchargeAmountAuthorized.Value;
                    }
                    return totalAmount.ToString(@"C", this.RegionCulture);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the surcharge amount.
        /// </summary>
        /// <value>
        /// The surcharge amount.
        /// </value>
        public string SurchargeAmount
        {
            get
            {
                if (this._PaymentTransactionInfo != null)
                {
                    if (this._PaymentTransactionInfo.SurchargeAmountAuthorized.HasValue)
                    {
                        return this._PaymentTransactionInfo.SurchargeAmountAuthorized.Value.ToString(@"C", this.RegionCulture);
                    }
                }

                // Returns an empty string, not null, when there is no surcharge, unlike Amount.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the is surcharge to be rendered.
        /// </summary>
        /// <value>
        /// The is surcharge to be rendered.
        /// </value>
        public bool IsSurchargeToBeRendered
        {
            get
            {
                if (this._PaymentTransactionInfo != null)
                {
                    return this._PaymentTransactionInfo.SurchargeAmountAuthorized.HasValue;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets the is expiration to be rendered.
        /// </summary>
        /// <value>
        /// The is expiration to be rendered.
        /// </value>
        public bool IsExpirationToBeRendered
        {
            get
            {
                return isExpirationToBeRendered;
            }
            set
            {
                isExpirationToBeRendered = value;
                RaisePropertyChanged(nameof(IsExpirationToBeRendered));
            }
        }

        /// <summary>
        /// Gets the is swipe.
        /// </summary>
        /// <value>
        /// The is swipe.
        /// </value>
        public string IsSwipe
        {
            get
            {
                return (this._PaymentTransactionInfo != null && this._PaymentTransactionInfo.IsCardPresent) ? "Yes" : "No";
            }
        }

        /// <summary>
        /// Gets the is payment plan.
        /// </summary>
        /// <value>
        /// The is payment plan.
        /// </value>
        public string IsPaymentPlan
        {
            get
            {
                return (this._PaymentTransactionInfo != null && this._PaymentTransactionInfo.IsPaymentPlan) ? "Yes" : "No";
            }
        }

        /// <summary>
        /// Gets the expiration.
        /// </summary>
        /// <value>
        /// The expiration.
        /// </value>
        public string Expiration
        {
            get
            {
                var expiration = this._PaymentTransactionInfo?.CardExpiration;
                if (string.IsNullOrEmpty(expiration))
                {
                    return null;
                }
                // The first four characters are split as MMYY, e.g. "0526" becomes "05/26";
                // anything after them is dropped.
                if (expiration.Length >= 4)
                {
                    return string.Format("{0}/{1}", expiration.Substring(0, 2), expiration.Substring(2, 2));
                }
                // Values shorter than four characters are shown unchanged.
                return expiration;
            }
        }

        /// <summary>
        /// Gets the transaction local time.
        /// </summary>
        /// <value>
        /// The transaction local time.
        /// </value>
        public string LocalTransactionTime
        {
            get
            {
                DateTime? time = this._PaymentTransactionInfo?.TransactionTime;
                // Converted to local time and shown in the region's date and time format.
                return time?.ToLocalTime().ToString(this.RegionCulture);
            }
        }

        private async Task QueryTransactionInfoByDpmsTransactionId()
        {
            await Task.Run(() =>
            {
                var results = this.WebClient.GetSingleTransaction(this.DpmsTransactionId, PaymentsClient.DpmsTenantId.ToString(), false);
                if (results != null && results.Count() > 0)
                {
                    // Set from a pool thread; the only the first result is used if there are
                    // several.
                    this.PaymentTransactionInfo = results.First();
                    // Changes a property on the object already set, so this does not raise change
                    // events.
                    this.PaymentTransactionInfo.CardHolder = string.IsNullOrEmpty(this.PaymentTransactionInfo.CardHolder) ? "Not Available" : this.PaymentTransactionInfo.CardHolder;
                }
                else
                {
                    throw new Exception("Error: Unable to find transaction " + this.DpmsTransactionId);
                }
            });
        }

        private async Task QueryRegionForTransactionAsync()
        {
            try
            {
                // Uses the client's tenant id, not one taken from the transaction.
                var regionResult = await this.WebClient.GetRegionByDpmsMerchantIdAndTenantIdAsync(this.PaymentTransactionInfo.DpmsMerchantId, PaymentsClient.DpmsTenantId);
                this.TransactionRegion = (Region)regionResult.RegionId;
                // An unknown language throws CultureNotFoundException; the general catch logs it
                // and RegionCulture stays null.
                this.RegionCulture = new CultureInfo(regionResult.Language);

                if (TransactionRegion == Region.GB)
                {
                    IsExpirationToBeRendered = false;
                }

                this.RaisePropertyChanged(nameof(this.Amount));
                this.RaisePropertyChanged(nameof(this.AuthorizedAmount));
                this.RaisePropertyChanged(nameof(this.SurchargeAmount));
                this.RaisePropertyChanged(nameof(this.LocalTransactionTime));
            }
            catch (System.Net.WebException ex)
            {
                // A not-found region is treated as normal and not logged; the check looks for
                // "404" in the message text.
                if (!ex.Message.Contains(@"404"))
                {
                    Console.WriteLine(@"Error occurred: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"Error occurred: " + ex.ToString());
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is processing.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is processing; otherwise, <c>false</c>.
        /// </value>
        public bool IsProcessing
        {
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

        private void HandleError(string errorMessage)
        {
            // State is set before the message, the same as in the reprint view.
            this.State = ProcessingState.Error;
            this.ErrorMessage = errorMessage;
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
                if (this.errorMessage != value)
                {
                    this.errorMessage = value;
                    this.RaisePropertyChanged(nameof(this.ErrorMessage));
                }
            }
        }
    }
}
