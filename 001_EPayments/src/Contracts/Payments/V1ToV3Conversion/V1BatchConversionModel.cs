/*
 * Names a conversion batch by DPMS tenant string, job Guid and batch number.
 */
using System;

namespace EPayments.Contracts.Payments.V1ToV3Conversion
{
    public class V1BatchConversionModel
    {
        public string DpmsTenantId { get; set; }
        public Guid JobId { get; set; }
        public int BatchId { get; set; }
    }
}
