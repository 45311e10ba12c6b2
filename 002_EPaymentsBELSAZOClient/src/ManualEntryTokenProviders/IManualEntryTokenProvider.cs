using System.Windows.Threading;

namespace EPaymentsBELSAZOClient.ManualEntryTokenProviders
{
    /// <summary>
    /// Shows a card-entry form and returns its token, or null when the user cancelled.
    /// </summary>
    public interface IManualEntryTokenProvider
    {
        IManualEntryToken GetManualEntryToken(out bool userCancelled,
            Dispatcher currentDispatcher = null,
            string defaultCardholderAddress = "",
            string defaultCardholderPostalCode = "",
            string defaultCardholderName = "");
    }
}
