namespace EPayments.WebAPI.Contracts
{
    /// <summary>
    /// Per-tenant client settings for logging, receipts, report grouping and surcharges.
    /// </summary>
    public class ConfigurationResult
    {
        public bool LogErrors { get; set; }

        public bool PrintReceipt { get; set; }

        /// <summary>
        /// A byte, so the copy count is limited to 0 through 255.
        /// </summary>
        public byte ReceiptCopies { get; set; }

        public byte ReceiptTypeId { get; set; }

        public string MachineName { get; set; }

        public string DpmsTenantId { get; set; }

        public bool GroupReportByDevice { get; set; }

        /// <summary>
        /// Indicates whether surcharge is enabled for this tenant
        /// </summary>
        public bool SurchargeEnabled { get; set; }

        /// <summary>
        /// Default surcharge percentage for Text2Pay transactions
        /// </summary>
        public decimal DefaultSurchargePercent { get; set; }

        /// <summary>
        /// Maximum allowed surcharge percentage
        /// </summary>
        public decimal MaxSurchargePercent { get; set; }

        /// <summary>
        /// When true, the transaction total already contains the surcharge, so it must not be added
        /// again.
        /// </summary>
        public bool TotalIncludesSurcharge { get; set; }

        public bool AllowSurchargeForPaymentPlans { get; set; }
    }
}
