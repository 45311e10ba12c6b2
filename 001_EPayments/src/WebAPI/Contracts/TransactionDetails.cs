using System;

namespace EPayments.WebAPI.Contracts
{
    /// <summary>
    /// Fields shown on a receipt. Amounts are nullable so a missing value differs from zero.
    /// </summary>
    public class TransactionDetails
    {
        public DateTime TransactionTime { get; set; }

        public string TransactionType { get; set; }

        public string TransactionStatus { get; set; }

        public decimal? TransactionAmount { get; set; }

        /// <summary>
        /// Display: patient name on the receipt
        /// </summary>
        public string GuarantorName { get; set; }

        /// <summary>
        /// Display: service recipient on the receipt
        /// </summary>
        public string PatientName { get; set; }

        public string MerchantId { get; set; }

        public string DpmsMerchantName { get; set; }

        public string DpmsTransactionId { get; set; }

        public string DeviceDescription { get; set; }

        public string AuthorizationCode { get; set; }

        public string CardNumber { get; set; }

        public string CardHolder { get; set; }

        public string CardExpiration { get; set; }

        public string Vendor { get; set; }

        /// <summary>
        /// The property name ACHAccontNumber is spelled as it stands and is part of the serialized
        /// contract.
        /// </summary>
        public string ACHAccontNumber { get; set; }

        /// <summary>
        /// Display: Balance on the receipt
        /// </summary>
        public decimal? AmountAuthorized { get; set; }

        /// <summary>
        /// Display: remaining balance not authorized on a partial
        /// </summary>
        public decimal? PartialPaymentBalance { get; set; }

        /// <summary>
        /// "DPMS Merchant Id"
        /// </summary>
        public int DpmsMerchantId { get; set; }

        /// <summary>
        /// Free text as stored, not an enum.
        /// </summary>
        public string ChargeType { get; set; }

        public string AuthResponse { get; set; }

        /// <summary>
        /// Value returned by gateways, i.e., Heartland (Global Payments Exchange) and Elavon (Converge),
        /// for re-authorizations, captures, and refunds.
        /// </summary>
        public string ExternalTransactionId { get; set; }

        /// <summary>
        /// Indicates that a payment request is fulfilled by a card-present transaction
        /// </summary>
        public bool IsCardPresent { get; set; }

        /// <summary>
        /// Indicates the transactions is a payment plan transaction
        /// </summary>
        public bool IsPaymentPlan { get; set; }

        /// <summary>
        /// Actual surcharge amount authorized by the gateway
        /// </summary>
        public decimal? SurchargeAmountAuthorized { get; set; }

        /// <summary>
        /// Surcharge amount requested by the client
        /// </summary>
        public decimal? SurchargeAmountRequested { get; set; }

        /// <summary>
        /// Surcharge percentage applied to the transaction
        /// </summary>
        public decimal? SurchargePercent { get; set; }
    }
}
