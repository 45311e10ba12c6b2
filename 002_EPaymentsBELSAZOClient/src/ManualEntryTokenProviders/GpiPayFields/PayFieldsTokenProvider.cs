/*
 * Exposes the card-entry dialog through IManualEntryTokenProvider by passing every argument
 * straight to PayFieldsHost.GetCardInfo, so cancellation, return value and cleanup behave as they
 * do there.
 */
using System.Windows.Threading;

namespace EPaymentsBELSAZOClient.ManualEntryTokenProviders.GpiPayFields
{
    public class PayFieldsTokenProvider : IManualEntryTokenProvider
    {
        public IManualEntryToken GetManualEntryToken(out bool userCancelled,
            Dispatcher currentDispatcher = null,
            string defaultCardholderAddress = "",
            string defaultCardholderPostalCode = "",
            string defaultCardholderName = "")
        {
            return PayFieldsHost.GetCardInfo(out userCancelled, currentDispatcher, defaultCardholderAddress,
                defaultCardholderPostalCode, defaultCardholderName);
        }
    }
}
