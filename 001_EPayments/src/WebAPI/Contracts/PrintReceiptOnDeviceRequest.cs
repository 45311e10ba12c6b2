/*
 * Requests a receipt print on a device. CountryCode and Language default to "US" and "en-US" when
 * unset.
 */
namespace EPayments.WebAPI.Contracts
{
    public class PrintReceiptOnDeviceRequest
    {
        public string DpmsTransactionId { get; set; }

        public string DpmsTenantId { get; set; }

        public int    DeviceId      { get; set; }
        
        public string CountryCode { get; set; } = "US";
        
        public string Language { get; set; } = "en-US";

        /// <summary>
        /// No default is given, so the value is null unless the caller sets it.
        /// </summary>
        public string TimezoneId { get; set; }
    }
}
