/*
 * Pairs an integer tenant key with its DPMS tenant string.
 */
namespace EPayments.WebAPI.Contracts
{
    public class Tenant
    {
        public int TenantId { get; set; }

        public string DpmsTenantId { get; set; }

        public string Description { get; set; }
    }
}
