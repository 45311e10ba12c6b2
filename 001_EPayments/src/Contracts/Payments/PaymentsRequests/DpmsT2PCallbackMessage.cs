/*
 * Describes the callback for a DPMS T2P transaction: which customer and DPMS tenant it belongs to,
 * the DPMS transaction id, and a status string.
 */
namespace EPayments.Contracts.Payments.PaymentsRequests
{
    public class DpmsT2PCallbackMessage
    {
        public string CustomerId { get; set; }
        public string DpmsTenantId { get; set; }
        public string DpmsTranactionId { get; set; }
        public string Status { get; set; }
    }
}
