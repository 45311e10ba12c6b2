namespace EPayments.WebAPI.Contracts
{
    /// <summary>
    /// MerchantId is the local key and DpmsMerchantId belongs to the AR system, so the two must not
    /// be swapped.
    /// </summary>
    public class MerchantResult
    {
        public int MerchantId { get; set; }

        /// <summary>
        /// Encrypted mechant token used for gateway authorization
        /// </summary>
        public string AccountCredentials { get; set; }

        /// <summary>
        /// Tenant id for the associated AR system tenant
        /// </summary>
        public string DpmsTenantId { get; set; }

        /// <summary>
        /// Id for the AR system merchant entry
        /// </summary>
        public int DpmsMerchantId { get; set; }

        /// <summary>
        /// Name for the AR system merchant entry
        /// </summary>
        public string DpmsMerchantName { get; set; }

        /// <summary>
        /// Merchant id for the credit card processing gateway
        /// </summary>
        public string ExternalMerchantId { get; set; }

        /// <summary>
        /// Id of the location
        /// </summary>
        public int LocationId { get; set; }
        
        /// <summary>
        /// Signals whether the merchant is still available
        /// </summary>
        public bool MerchantInUse { get; set; }
    }
}
