namespace EPaymentsBELSAZOClient.ViewModels
{
    /// <summary>
    /// The bank account types offered for an ACH payment; sent by name.
    /// </summary>
    public enum AccountType
    {
        Checking,
        Savings
    }
}
