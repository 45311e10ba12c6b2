namespace EPayments.WebAPI.Contracts
{
    /// <summary>
    /// A receipt to print, as a PDF or on a device; the practice fields head the receipt.
    /// </summary>
    public class PrintReceiptRequest
    {
        public string DpmsTransactionId { get; set; }

        public string DpmsTenantId { get; set; }

        public string PracticeName { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string Phone { get; set; }

        public string TimezoneId { get; set; }

        public string CountryCode { get; set; }

        public string Language { get; set; }
    }
}
