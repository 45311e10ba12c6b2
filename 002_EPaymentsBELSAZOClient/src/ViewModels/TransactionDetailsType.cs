namespace EPaymentsBELSAZOClient.ViewModels
{
    /// <summary>
    /// What a transaction details query is looked up by.
    /// </summary>
    public enum TransactionDetailsType
    {
        ByDpmsTransactionId,
        ByDateRange,
        ByGuarantorId
    }
}
