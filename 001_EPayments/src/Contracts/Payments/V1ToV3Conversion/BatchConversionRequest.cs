/*
 * Carries one conversion batch: the DPMS tenant as a Guid, the customer, and the job and batch
 * ids.
 */
using System;

namespace EPayments.Contracts.Payments.V1ToV3Conversion
{
    public class BatchConversionRequest
    {
        public Guid DpmsTenantId { get; set; }
        public string CustomerId { get; set; }
        public Guid JobId { get; set; }
        public int BatchId { get; set; }

        /// <summary>
        /// The output shows only JobId and BatchId, for example "[JobId '…' BatchId '7']", leaving
        /// tenant and customer out of logs.
        /// </summary>
        public override string ToString()
        {
            return $"[JobId '{JobId}' BatchId '{BatchId}']";
        }
    }
}
