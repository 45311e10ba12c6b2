using System;

namespace EPayments.WebAPI.Contracts
{
    /// <summary>
    /// The daily transaction report of a tenant's merchant between two dates.
    /// </summary>
    public class PrintTransactionReportRequest
    {
        public string DpmsTenantId { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public string TimeZoneId { get; set; }

        public int DpmsMerchantId { get; set; }
    }
}
