/*
 * Extends TransactionDetails with device, guarantor, tenant, original transaction, token and a
 * Guid transaction id.
 */
using System;

namespace EPayments.WebAPI.Contracts
{
    public class DpmsTransactionQueryResult : TransactionDetails
    {
        public int DeviceId { get; set; }

        public string DpmsGuarantorId { get; set; }

        public string DpmsTenantId { get; set; }

        public string OriginalDpmsTransactionId { get; set; }

        public string ExternalTokenId { get; set; }

        public Guid CsdTransactionId { get; set; }
    }
}
