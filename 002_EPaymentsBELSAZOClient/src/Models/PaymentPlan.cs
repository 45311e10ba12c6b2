/*
 * Charges one payment-plan transaction through the payments web client and writes the outcome back
 * into the caller's PaymentPlanData. PerformCharge builds the request and checks that the
 * transaction id is unused. It applies the tenant's surcharge setting, posts the charge and on
 * success converts amounts back to cents and copies the card details. It voids the charge when a
 * partial amount is not allowed. Failures are reported through TransactionStatus codes and the
 * PaymentPlanError event.
 */
using log4net;
using System;
using System.Net;
using System.Threading.Tasks;
using EPaymentsBELSAZOClient.Utilities;
using EPaymentsBELSAZOClient.Native.Data;
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.Models
{
    internal class PaymentPlan
    {
        /// <summary>
        /// The caller's object; the constructor and PerformCharge write into it, so the caller sees
        /// the results in its own instance.
        /// </summary>
        PaymentPlanData _paymentPlanData;

        TransactionType _transactionType;

        public event EventHandler PaymentPlanError;

        private PaymentsWebClient _webClient = PaymentsWebClient.CreateInstance();

        /// <summary>
        /// Stays Failure when the posted result is not a success, because that path sets no status
        /// and raises no event.
        /// </summary>
        public int TransactionStatus { get; set; } = (int)Result.Failure;

        public PaymentPlan(PaymentPlanData model, TransactionType transactionType)
        {
            // Zeroed first so no earlier value survives a charge that fails before a result
            // arrives.
            model.ActualAmountCharged = 0; //Set model actual charges amount to 0;
            _paymentPlanData = model;
            _transactionType = transactionType;
        }

        public int ActualAmountCharged
        {
            get { return _paymentPlanData.ActualAmountCharged; }
        }

        public string AccountNumber
        {
            get { return _paymentPlanData.AccountNumber; }
        }

        public string Vendor
        {
            get { return _paymentPlanData.Vendor; }
        }

        public void PerformCharge()
        {
            try
            {
                var details = new TransactionRequestDetail()
                {
                    DpmsTransactionId = _paymentPlanData.DpmsTransactionId,
                    TransactionAmount = Convert.ToDecimal(_paymentPlanData.Amount) / 100,
                    GuarantorName = _paymentPlanData.GuarantorName,
                    DpmsGuarantorId = _paymentPlanData.DpmsGuarantorId,
                    DpmsTenantId = PaymentsClient.DpmsTenantId,
                    DpmsMerchantId = _paymentPlanData.DpmsMerchantId,
                    OriginalDpmsTransactionId = "",
                    DpmsTokenId = _paymentPlanData.DpmsTokenId,
                    PatientName = _paymentPlanData.PatientName,
                    AllowPartial = _paymentPlanData.AllowPartial,
                    IsPaymentPlan = _paymentPlanData.IsPaymentPlan
                };

                var request = new PostTransactionRequest
                {
                    DeviceId = PaymentsClient.DeviceId,
                    TransactionType = _transactionType,
                    TransactionRequestDetail = details
                };

                // The id is queried and the configuration fetched before the id is checked, so
                // both calls run even for a duplicate id.
                bool isValidId = _webClient.QueryValidDpmsTransactionId(_paymentPlanData.DpmsTransactionId, PaymentsClient.DpmsTenantId);

                // Result blocks the thread, and a failure arrives wrapped in AggregateException,
                // so it reaches the general catch rather than the WebException catch.
                ConfigurationResult configurationResult = _webClient.GetConfigurationAsync(PaymentsClient.DpmsTenantId).Result;
                // A null configuration counts as surcharge disabled.
                bool planSurchargeEnabled = configurationResult != null && configurationResult.SurchargeEnabled;
                bool allowSurchargeForPaymentPlans = configurationResult != null && configurationResult.AllowSurchargeForPaymentPlans;
                // The default surcharge percent is sent only when both surcharge flags are on;
                // otherwise it is 0.
                if (planSurchargeEnabled && allowSurchargeForPaymentPlans)
                {
                    request.TransactionRequestDetail.SurchargePercent = configurationResult.DefaultSurchargePercent;
                }
                else
                {
                    request.TransactionRequestDetail.SurchargePercent = 0.0M;
                }

                // A used id sets status -2, raises the error event and posts nothing.
                if (!isValidId)
                {
                    string message = "Duplicate DPMS Transaction Id. Cannot Process Payment Plan.";
                    TransactionStatus = WebUtils.NativeExitStatus.NoTransaction;
                    OnPaymentPlanError(message);
                    return;
                }

                PostTransactionResult result = _webClient.PostTransaction<PostTransactionResult>(request);
                if (IsSuccess(result))
                {
                    decimal convertedValue = Convert.ToDecimal(result.Amount) * 100;
                    // Converts dollars back to cents; decimal.ToInt32 truncates toward zero, so
                    // 12.345 becomes 1234.
                    _paymentPlanData.ActualAmountCharged = decimal.ToInt32(convertedValue);

                    // && binds tighter than ||, so the surcharge is always added for
                    // PaymentPlanCC, but for PaymentPlanACH only when TotalIncludesSurcharge and
                    // surcharge are both on; an amount of 100.00 with 3.00 surcharge gives 10300.
                    if (_transactionType.Equals(TransactionType.PaymentPlanCC) ||
                       _transactionType.Equals(TransactionType.PaymentPlanACH) && configurationResult?.TotalIncludesSurcharge == true && planSurchargeEnabled)
                    {
                        decimal surchargeAmountValue = Convert.ToDecimal(result.SurchargeAmount) * 100;
                        _paymentPlanData.ActualAmountCharged += decimal.ToInt32(surchargeAmountValue);
                    }

                    _paymentPlanData.AccountNumber = result.AccountNumber;
                    _paymentPlanData.Vendor = result.CardType;
                    _paymentPlanData.CardNumber = result.CardNumber;
                    _paymentPlanData.ExpirationDate = result.ExpirationDate;
                    _paymentPlanData.AuthorizationCode = result.AuthCode;

                    // Compares the charged total, surcharge included, with the requested cents;
                    // for example, 8000 charged against 10000 requested without AllowPartial
                    // triggers the void.
                    if (!_paymentPlanData.AllowPartial && _paymentPlanData.ActualAmountCharged < _paymentPlanData.Amount)
                    {

                        var voidRequest = new TransactionRequestDetail()
                        {
                            DpmsTransactionId = _paymentPlanData.DpmsTransactionId + "VOIDNOPARTIAL",
                            OriginalDpmsTransactionId = _paymentPlanData.DpmsTransactionId,
                            TransactionAmount = 0.0M,
                            GuarantorName = _paymentPlanData.GuarantorName,
                            DpmsGuarantorId = _paymentPlanData.DpmsGuarantorId,
                            DpmsTenantId = PaymentsClient.DpmsTenantId,
                            DpmsMerchantId = _paymentPlanData.DpmsMerchantId,
                            PatientName = _paymentPlanData.PatientName
                        };
                        // Blocks until the void is posted. If the void succeeds,
                        // ActualAmountCharged keeps the partial amount; if it fails, the error
                        // path zeroes it.
                        this.UndoPartialPaymentPlan(voidRequest).Wait();
                        // Set after the void, so it overrides any status the void's error handling
                        // wrote.
                        TransactionStatus = -9;
                    }
                    else
                    {
                        TransactionStatus = (int)Result.Success;
                    }
                }
            }
            catch (WebException ex)
            {
                ProcessWebErrorResponse(ex);
            }
            catch (Exception ex)
            {
                OnPaymentPlanError(ex.Message);
            }
        }
        /// <summary>
        /// Matches case-insensitive substrings, so "Partially Approved" counts as success and
        /// "Declined" does not; a null result throws, and the general catch in PerformCharge
        /// reports it.
        /// </summary>
        public bool IsSuccess(PostTransactionResult result)
        {
            return !string.IsNullOrEmpty(result.ResponseStatus) &&
                (result.ResponseStatus.Contains("Approved", StringComparison.OrdinalIgnoreCase) ||
                result.ResponseStatus.Contains("Created", StringComparison.OrdinalIgnoreCase) ||
                result.ResponseStatus.Contains("Submitted", StringComparison.OrdinalIgnoreCase));
        }

        private void OnPaymentPlanError(string message)
        {
            // Zeroed before the event is raised, so handlers always see 0 charged.
            _paymentPlanData.ActualAmountCharged = 0;
            PaymentPlanError?.Invoke(this, new PaymentPlanErrorEventArgs(message));
        }
        public void ProcessWebErrorResponse(WebException ex)
        {
            string exceptionMessage = "A web exception occurred processing a Payment Plan";
            // Defaults to -6; only an HTTP protocol error with a response is mapped to a native
            // code, and its status description becomes the message.
            TransactionStatus = -6;
            if (ex.Status == WebExceptionStatus.ProtocolError)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    TransactionStatus = NativeAPIUtils.ConvertWebStatusCodeToNativeStatusCode((int)response.StatusCode);
                    exceptionMessage = response.StatusDescription;
                }
            }
            OnPaymentPlanError(exceptionMessage);
        }

        private async Task UndoPartialPaymentPlan(TransactionRequestDetail details)
        {
            try
            {
                // Posts an UndoCC with no DeviceId; the returned result is not inspected, and only
                // exceptions are reported.
                var request = new PostTransactionRequest
                {
                    TransactionType = TransactionType.UndoCC,
                    TransactionRequestDetail = details
                };

                await Task.Run(() =>
                {
                    _webClient.PostTransaction<PostTransactionResult>(request);
                });
            }
            catch (WebException ex)
            {
                ProcessWebErrorResponse(ex);
            }
            catch (Exception ex)
            {
                OnPaymentPlanError(ex.Message);
            }
        }
    }
}
