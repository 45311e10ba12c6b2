/*
 * Reports a guarantor's last card, including its external token and billing details, and whether
 * it may be reused.
 */
namespace EPayments.WebAPI.Contracts
{
    public class DpmsGuarantorLastCardUsedQueryResult
    {
        public string DpmsGuarantorId { get; set; }

        public string CardNumber { get; set; }

        public string Vendor { get; set; }

        public string ExternalToken { get; set; }

        public string Address { get; set; }

        public string PostalCode { get; set; }

        public bool UseLastCard { get; set; }
    }
}
