/*
 * Declares a single location-to-merchant upsert and a bulk list of tenant-location mappings.
 */
using System.Collections.Generic;

namespace EPayments.WebAPI.Contracts
{
    public class TenantLocationUpsertRequest
    {
        public int LocationId { get; set; }

        public int MerchantId { get; set; }
    }

    public class TenantLocationBulkRequest
    {
        public List<TenantLocation> Mappings { get; set; }
    }
}
