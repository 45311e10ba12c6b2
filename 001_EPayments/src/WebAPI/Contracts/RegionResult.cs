/*
 * Describes a region by its display name, country, currency and language codes.
 */
namespace EPayments.WebAPI.Contracts
{
    public class RegionResult
    {
        public int RegionId { get; set; }

        public string DisplayName { get; set; }

        public string CountryCode { get; set; }

        public string CurrencyCode { get; set; }

        public string Language { get; set; }
    }
}
