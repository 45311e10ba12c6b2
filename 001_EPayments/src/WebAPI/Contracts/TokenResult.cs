/*
 * Describes a stored payment token with its masked card details and vendor.
 */
namespace EPayments.WebAPI.Contracts
{
    public class TokenResult
    {
        public string TokenId { get; set; }

        public string DpmsGuarantorId { get; set; }

        public string CardholderName { get; set; }

        public string LastFourAccount { get; set; }

        public string ExpirationDate { get; set; }

        public string Vendor { get; set; }
    }
}
