/*
 * Maps a tenant's DPMS location to a local location and merchant.
 */
namespace EPayments.WebAPI.Contracts
{
    public class TenantLocation
    {
        public int TenantId { get; set; }

        public string DpmsLocationId { get; set; }

        public int LocationId { get; set; }

        public int MerchantId { get; set; }

        public int DpmsMerchantId { get; set; }
    }
}
