/*
 * Groups the read models for a text-to-pay transaction. PaymentsRequestTransactionResult is the
 * root. It holds the DPMS and local ids, amount, authorization and people, and nests the payment
 * request, partial payment, surcharge, card and merchant results. PaymentRequestCallbackResult
 * records one provider callback against a payment request id. The amount and the ids are carried
 * as strings, and the local tenant, merchant, location and device keys as ints.
 */
using System;

using EPayments.WebAPI.Contracts;

namespace EPayments.Contracts.Payments.PaymentsRequests
{
    public class PaymentsRequestTransactionResult
    {
        public string TransactionType { get; set; }

        /// <summary>
        /// This is a string, while PaymentRequestServiceBusMessage carries its TransactionId as a
        /// Guid, so the two must be converted when matched.
        /// </summary>
        public string TransactionId { get; set; }

        public string DpmsTransactionId { get; set; }

        public string DpmsTenantId { get; set; }

        /// <summary>
        /// The amount is kept as text, so arithmetic or comparison needs a parse into a numeric
        /// type first.
        /// </summary>
        public string Amount { get; set; }

        public string AuthorizationCode { get; set; }

        public string ExternalTransactionId { get; set; }

        public string DpmsGuarantorId { get; set; }

        public string GuarantorName { get; set; }

        public string DpmsPatientId { get; set; }

        public string PatientName { get; set; }

        public int TenantId { get; set; }

        public int MerchantId { get; set; }

        public int LocationId { get; set; }

        public int DeviceId { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime? DateModified { get; set; }

        /// <summary>
        /// This is a separate timestamp beside DateCreated and DateModified, so a reader can
        /// compare the record's times with a current UTC time taken alongside them.
        /// </summary>
        public DateTime DateUtcNow { get; set; }

        public PaymentRequestResult PaymentRequest { get; set; }

        public PartialPaymentResult PartialPayment { get; set; }

        public SurchargeResult Surcharge { get; set; }

        public CardInfoResult CardInfo { get; set; }

        public MerchantInformationResult MerchantInformation { get; set; }
    }

    public class PaymentRequestResult
    {
        public int PaymentRequestId { get; set; }

        public string EmailAddress { get; set; }

        public string MobilePhone { get; set; }

        public string PaymentRequestMessage { get; set; }

        public DateTime? DueDate { get; set; }

        public string Status { get; set; }

        public string ReferenceId { get; set; }

        public string PostalCode { get; set; }

        /// <summary>
        /// These link timestamps are nullable, so each stays empty until its event has a value,
        /// while LinkValidatedCount defaults to 0.
        /// </summary>
        public DateTime? LinkLastSentTimeStamp { get; set; }

        public DateTime? LinkLastAccessedTimeStamp { get; set; }

        public DateTime? LinkLastValidatedTimeStamp { get; set; }

        public int LinkValidatedCount { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime? DateModified { get; set; }
    }

    public class CardInfoResult
    {
        public string CardholderName { get; set; }

        public string LastFourAccount { get; set; }

        public string ExpirationDate { get; set; }

        public string CardType { get; set; }

        public string Address { get; set; }

        public string PostalCode { get; set; }
    }

    /// <summary>
    /// One row per provider callback, linked to its payment request through PaymentRequestId. It
    /// keeps both the response text and the raw JSON.
    /// </summary>
    public class PaymentRequestCallbackResult
    {
        public int CallbackId { get; set; }

        public int PaymentRequestId { get; set; }

        public string MessageStatus { get; set; }

        public string Provider { get; set; }

        public string MessageType { get; set; }

        public string CallbackResponseText { get; set; }

        public string ResponseJson { get; set; }

        public DateTime CallbackTimeStamp { get; set; }
    }

    /// <summary>
    /// The merchant that took the text-to-pay transaction.
    /// </summary>
    public class MerchantInformationResult
    {
    }
}
