namespace EPaymentsBELSAZOClient.TransactionManager
{
    /// <summary>
    /// Status codes of the receipt and details dialogs; ReceiptSuccess is the 0 of success.
    /// </summary>
    public enum TransactionStatus
    {
        ReceiptSuccess = 0
    }
}
