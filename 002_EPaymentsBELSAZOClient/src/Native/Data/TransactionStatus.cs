namespace EPaymentsBELSAZOClient.Native.Data
{
    /// <summary>
    /// Status codes of the undo dialog; TransactionError is the -2 the other dialogs give a
    /// transaction id already used.
    /// </summary>
    public enum TransactionStatus
    {
        OK = 0,
        TransactionError = -2
    }
}
