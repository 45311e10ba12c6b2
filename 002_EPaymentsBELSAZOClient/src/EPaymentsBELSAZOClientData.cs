/*
 * Plain data classes carry merchant, guarantor, patient, token, card and account details between
 * callers, with no validation or behaviour of their own. Merchant ids are strings in
 * MultiMerchantData but ints in the capture, charge, config and payment plan classes.
 * NativeAPIUtils is the only class with logic: a static mapping from HTTP status codes to negative
 * native status codes.
 */
using System.Net;

namespace EPaymentsBELSAZOClient
{
    public class MultiMerchantData
    {
        public string MerchantName { get; set; }
        public string DpmsMerchantId { get; set; }
        public string ExternalMerchantId { get; set; }
        public string DpmsTenantId { get; set; }
    }

    public class CaptureACH
    {
        public int DpmsMerchantId { get; set; }
        public string DpmsGuarantorId { get; set; }
        public string GuarantorName { get; set; }
        public string PatientName { get; set; }
        public string TokenId { get; set; }
        public string AccountNumber { get; set; }
    }

    public class CaptureCC
    {
        public int DpmsMerchantId { get; set; }
        public string DpmsGuarantorId { get; set; }
        public string GuarantorName { get; set; }
        public string PatientName { get; set; }
        public string TokenId { get; set; }
        public string CardNumber { get; set; }
        public string CardExpiration { get; set; }
        public string Vendor { get; set; }
        /// <summary>
        /// These three cardholder strings start as empty strings rather than null, so an instance
        /// stays non-null for them until a caller assigns null. Charge and PaymentPlanData follow
        /// the same rule.
        /// </summary>
        public string CardholderAddress { get; set; } = string.Empty;
        public string CardholderPostalCode { get; set; } = string.Empty;
        public string CardholderName { get; set; } = string.Empty;
    }

    public class Charge
    {
        public int DpmsMerchantId { get; set; }
        public string DpmsTransactionId { get; set; }
        public string DpmsGuarantorId { get; set; }
        public string GuarantorName { get; set; }
        public string PatientName { get; set; }
        public int Amount { get; set; }
        public int ActualAmountCharged { get; set; }
        public bool SurchargeEnabled { get; set; }
        public int SurchargePercent { get; set; }
        public int ActualSurchargeAmountCharged { get; set; }
        public string CardholderAddress { get; set; } = string.Empty;
        public string CardholderPostalCode { get; set; } = string.Empty;
        public string CardholderName { get; set; } = string.Empty;
    }

    public class ConfigData
    {
        public int ConfigTab { get; set; }
        public string DpmsTenantId { get; set; }
        public int DpmsMerchantId { get; set; }
        public string MachineName { get; set; }
        public int DefaultCardDeviceId { get; set; }
        public int DefaultReceiptDeviceId { get; set; }
    }

    public class NativeAPIUtils
    {
        /// <summary>
        /// Maps an HTTP status code to a negative native code by exact match. For example, 409
        /// gives -4, 401 gives -5, 410 gives -3, and 400, 403, 404 or 406 give -2; any other value,
        /// such as 200 or 500, gives -6.
        /// </summary>
        public static int ConvertWebStatusCodeToNativeStatusCode(int webStatusCode)
        {
            // -6 is the fallback for every code not named below, success codes included, so a
            // caller cannot tell success from an unlisted error by this result alone.
            int nativeStatusCode = -6;
            switch (webStatusCode)
            {
                case (int)HttpStatusCode.Conflict: nativeStatusCode = -4; break;
                case (int)HttpStatusCode.Unauthorized: nativeStatusCode = -5; break;
                case (int)HttpStatusCode.Gone: nativeStatusCode = -3; break;
                // These four cases fall through to one assignment, so 400, 403, 404 and 406 all
                // yield -2.
                case (int)HttpStatusCode.BadRequest:
                case (int)HttpStatusCode.Forbidden:
                case (int)HttpStatusCode.NotFound:
                case (int)HttpStatusCode.NotAcceptable: nativeStatusCode = -2; break;
            }
            return nativeStatusCode;
        }
    }

    public class PaymentPlanData
    {
        public int DpmsMerchantId { get; set; }
        public string DpmsTransactionId { get; set; }
        public string DpmsGuarantorId { get; set; }
        public string GuarantorName { get; set; }
        public string PatientName { get; set; }
        public int Amount { get; set; }
        public int ActualAmountCharged { get; set; }
        public string DpmsTokenId { get; set; }
        public string AccountNumber { get; set; }
        public string CardNumber { get; set; }
        public string AuthorizationCode { get; set; }
        public string ExpirationDate { get; set; }
        public string Vendor { get; set; }
        /// <summary>
        /// Both flags default to true, so a new instance counts as a partial-allowed payment plan
        /// unless the caller clears them.
        /// </summary>
        public bool AllowPartial { get; set; } = true;
        public bool IsPaymentPlan { get; set; } = true;
        public string CardholderAddress { get; set; } = string.Empty;
        public string CardholderPostalCode { get; set; } = string.Empty;
        public string CardholderName { get; set; } = string.Empty;
    }

    public class UndoChargePayment
    {
        public string PatientName { get; set; }
        public string OriginalDpmsTransactionId { get; set; }
        public string DpmsTransactionId { get; set; }
        public int Amount { get; set; }
        /// <summary>
        /// The undo action is a free-form string that no code here checks against a fixed set of
        /// values.
        /// </summary>
        public string UndoAction { get; set; }
    }

}
