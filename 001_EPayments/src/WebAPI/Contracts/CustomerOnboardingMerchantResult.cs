/*
 * Lists a merchant available for onboarding, with its location and region.
 */
namespace EPayments.WebAPI.Contracts
{
    public class CustomerOnboardingMerchantResult
    {
        public int MerchantId { get; set; }
        public string Description { get; set; } //DpmsMerchantName
        public string ExternalMerchantId { get; set; }
        public int LocationId { get; set; }
        public int RegionId { get; set; }
        /// <summary>
        /// Being nullable, this has three states: in use, not in use, or unknown.
        /// </summary>
        public bool? MerchantInUse { get; set; }
    }
}
