using System;
using System.Linq;

namespace EPayments.WebAPI.Contracts
{
    /// <summary>
    /// Bank account details for an ACH transaction.
    /// </summary>
    public class ACHRequestDetail
    {
        public string AccountType { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string AccountNumber { get; set; }

        public string RoutingNumber { get; set; }

        public string FinancialInstitution { get; set; }

        /// <summary>
        /// True when all five US fields are filled and the region is not CA, or whenever
        /// FinancialInstitution is exactly three characters long. For CA that code is the only way
        /// to return true. For example, CA with "001" gives true, and US with FirstName missing but
        /// "001" also gives true.
        /// </summary>
        public bool IsPopulated(Region region = Region.US)
        {
            return (!string.IsNullOrEmpty(AccountType)
                    && !string.IsNullOrEmpty(FirstName)
                    && !string.IsNullOrEmpty(LastName)
                    && !string.IsNullOrEmpty(AccountNumber)
                    && !string.IsNullOrEmpty(RoutingNumber)
                    && region != Region.CA)
                   || FinancialInstitution?.Length == 3;
        }
    }

    /// <summary>
    /// Contact and delivery settings for a text-to-pay request. LocationDetail carries
    /// location-specific data.
    /// </summary>
    public class PaymentRequestDetail
    {
        /// <summary>
        /// Guarantor email address
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Guarantor phone number
        /// </summary>
        public string MobilePhone { get; set; }

        public string PostalCode { get; set; }

        public string PaymentRequestMessage { get; set; }

        public DateTime? DueDate { get; set; }

        public string CallbackUri { get; set; }

        public LocationDetail LocationDetail { get; set; }
    }

    /// <summary>
    /// Main request body. Region drives the ACH check, and the token or ACH fields select the
    /// payment method.
    /// </summary>
    public class TransactionRequestDetail
    {
        /// <summary>
        /// The US or Canada.
        /// </summary>
        public Region Region { get; set; }

        /// <summary>
        /// "DPMS Transaction Id"
        /// </summary>
        public string DpmsTransactionId { get; set; }

        /// <summary>
        /// "Transaction Amount"
        /// </summary>
        public decimal? TransactionAmount { get; set; }

        public string GuarantorName { get; set; }

        /// <summary>
        /// "DPMS Guarantor Id"
        /// </summary>
        public string DpmsGuarantorId { get; set; }

        /// <summary>
        /// DPMS Tenant Id
        /// </summary>
        public string DpmsTenantId { get; set; }

        /// <summary>
        /// DPMS Merchant Id
        /// </summary>
        public int DpmsMerchantId { get; set; }

        /// <summary>
        /// DPMS Token Id
        /// </summary>
        public string DpmsTokenId { get; set; }

        /// <summary>
        /// DPMS Transaction Id for caputure and refund
        /// </summary>
        public string OriginalDpmsTransactionId { get; set; }

        /// <summary>
        /// External Token
        /// </summary>
        public string ExternalToken { get; set; }

        /// <summary>
        /// Marks ExternalToken as short-lived rather than a stored token.
        /// </summary>
        public bool IsExternalTokenTemporary { get; set; }

        public string PatientName { get; set; }

        /// <summary>
        /// "DPMS Patient Id"
        /// </summary>
        public string DpmsPatientId { get; set; }

        //DPMS Miscellaneous Data
        public bool IsPaymentPlan { get; set; } = false;

        public string InvoiceId { get; set; }

        public string Address { get; set; }

        public string PostalCode { get; set; }

        public string CardholderName { get; set; }

        public ACHRequestDetail ACH { get; set; }

        public PaymentRequestDetail PaymentRequest { get; set; }

        /// <summary>
        /// Partial authorizations are allowed by default, so callers must set this to false to
        /// require the full amount.
        /// </summary>
        public bool AllowPartial { get; set; } = true;

        /// <summary>
        /// The duplicate check is off by default, so a repeated request is not rejected unless the
        /// caller sets this to false.
        /// </summary>
        public bool DisableDuplicateCheck { get; set; } = true;
        
        /// <summary>
        /// Surcharge percentage for Text2Pay transactions
        /// </summary>
        public decimal? SurchargePercent { get; set; }
        
        /// <summary>
        /// Flag to exclude account from use of last card button
        /// </summary>
        public bool ExcludeFromUseLastCard { get; set; } = false;
    }

    /// <summary>
    /// DeviceId may be one of FixedDeviceIds, for example -1 for card-not-present.
    /// </summary>
    public class PostTransactionRequest
    {
        /// <summary>
        /// The type of transaction
        /// </summary>
        public TransactionType TransactionType { get; set; }

        /// <summary>
        /// Identification of the transaction device
        /// </summary>
        public int DeviceId { get; set; }

        /// <summary>
        /// Data package wit the several transaction details.
        /// </summary>
        public TransactionRequestDetail TransactionRequestDetail { get; set; }
    }

    /// <summary>
    /// Changes only the transaction type of the transaction with this DPMS id.
    /// </summary>
    public class PatchTransactionDto
    {
        public TransactionType TransactionType { get; set; }

        public string DpmsTransactionId { get; set; }
    }

    /// <summary>
    /// Location-specific data of a text-to-pay request.
    /// </summary>
    public class LocationDetail
    {
    }
}
