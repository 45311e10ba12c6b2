namespace EPayments.Contracts.Payments
{
    /// <summary>
    /// Carries the regional settings used to format output for one transaction.
    /// </summary>
    public class TransactionMerchantRegion
    {
        /// <summary>
        /// DPMS Transaction Id
        /// </summary>
        public string TransactionId { get; set; }

        /// <summary>
        /// DPMS Merchant Id
        /// </summary>
        public int MerchantId { get; set; }

        /// <summary>
        /// Country code based on tenant location; i.e., US, CA, etc.
        /// </summary>
        public string CountryCode { get; set; }

        /// <summary>
        /// Language based on tenant location; i.e., en-US, etc.
        /// </summary>
        public string Language { get; set; }
    }
}
