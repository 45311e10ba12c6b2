/*
 * Describes one payment request placed on a service bus, identified by customer, transaction Guid
 * and payment request id, with its text and email statuses.
 */
using System;

namespace EPayments.Contracts.Payments.PaymentsRequests
{
    public class PaymentRequestServiceBusMessage
    {
        public string CustomerId { get; set; }

        public Guid TransactionId { get; set; }

        public int PaymentRequestId { get; set; }

        public int MerchantId { get; set; }

        public int TenantId { get; set; }

        public int LocationId { get; set; }

        public int DeliveryCount { get; set; }

        public string TextStatus { get; set; }

        public string EmailStatus { get; set; }

        /// <summary>
        /// Only the three identifying values appear, so a log line names the request without
        /// showing its statuses, merchant or location.
        /// </summary>
        public override string ToString()
        {
            return $"[CustomerId '{CustomerId}' TransactionId '{TransactionId}' PaymentRequestId '{PaymentRequestId}']";
        }
    }
}
