namespace EPayments.WebAPI.Contracts
{
    /// <summary>
    /// Merchant row used during conversion. MerchantId is this service's key and DpmsMerchantId is
    /// the AR system's key.
    /// </summary>
    public class MerchantConversion
    {
        /// <summary>
        /// DPMS Merchant Id
        /// </summary>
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
        /// Name of the associated tenant; not stored in Merchants table but used in CsdAdmin application
        /// </summary>
        public string DpmsTenantDescription { get; set; }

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
        /// Defaults to the tenant setting, fixed values for Credit Card, ACH.
        /// </summary>
        public bool PrintReceipt { get; set; }

        /// <summary>
        /// Name of the machine bound to the merchant.
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// Signals whether the merchant is still available
        /// </summary>
        public bool MerchantInUse { get; set; }
    }
}
