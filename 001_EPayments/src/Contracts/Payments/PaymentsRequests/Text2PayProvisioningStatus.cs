/*
 * Reports whether text-to-pay is provisioned and which SMS number it uses.
 */
namespace EPayments.Contracts.Payments.PaymentsRequests
{
    public class Text2PayProvisioningStatus
    {
        public bool IsProvisioned { get; set; }

        public string SmsPhoneNumber { get; set; }
    }
}
