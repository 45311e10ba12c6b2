/*
 * Pairs a DPMS merchant and DPMS tenant with a provisioned SMS phone number.
 */
namespace EPayments.Contracts.Payments
{
    public class ProvisionNumberResponse
    {
        public int    DpmsMerchantId { get; set; }
        public string DpmsTenantId   { get; set; }
        public string SmsPhoneNumber { get; set; }
    }
}
