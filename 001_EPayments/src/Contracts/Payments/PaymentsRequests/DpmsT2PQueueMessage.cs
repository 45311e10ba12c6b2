/*
 * Extends the callback message with a delivery count and a callback URI.
 */
namespace EPayments.Contracts.Payments.PaymentsRequests
{
    public class DpmsT2PQueueMessage : DpmsT2PCallbackMessage
    {
        public int DeliveryCount { get; set; }

        public string CallbackUri { get; set; }
    }
}
