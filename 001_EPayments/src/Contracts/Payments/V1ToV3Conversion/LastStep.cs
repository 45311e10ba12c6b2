/*
 * Names the stages a conversion can record; members take default values from zero in declared
 * order.
 */
namespace EPayments.Contracts.Payments.V1ToV3Conversion
{
    public enum LastStep
    {
        Started,
        MerchantSetupCompleted,
        UrlGenerated,
        FileUploaded,
        ConversionInProgress,
        ConversionCompleted,
        ConversionErrorsOccurred,
        ConversionPartiallyCompleted
    }
}
