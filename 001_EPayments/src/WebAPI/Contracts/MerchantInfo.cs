/*
 * Pairs a DPMS merchant id with the merchant's name.
 */
namespace EPayments.WebAPI.Contracts
{
    public class MerchantInfo
    {
        public int DpmsMerchantId { get; set; }

        public string MerchantName { get; set; }
    }
}
