/*
 * Lists result codes where zero means success and each failure is a distinct negative value, with
 * no member at -7 or between -9 and -20.
 */
namespace EpaymentsConversionClient.DataModels
{
    internal enum Result
    {
        Success = 0,
        Failure = -1,
        InvalidParameter = -2,
        ErrorContactingService = -3,
        DuplicateItem = -4,
        AuthenticationError = -5,
        WebError = -6,
        NoDeviceAvailable = -8,
        PartialNotAllowed = -9,
        TransactionDeclined = -20,
        Cancel = -99
    };
}
