/*
 * Reports whether text-to-pay is enabled and its SMS number.
 */
namespace EPayments.WebAPI.Contracts
{
    public class TextToPayConfigurationResult
    {
        public bool IsEnabled { get; set; }
        public string SmsNumber { get; set; }
    }
}
