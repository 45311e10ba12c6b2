namespace EPaymentsBELSAZOClient.ManualEntryTokenProviders
{
    /// <summary>
    /// A card entered by hand: the temporary token and the cardholder's address check fields.
    /// </summary>
    public interface IManualEntryToken
    {
        string ManualEntryToken { get; }
        string Address { get; }
        string PostalCode { get; }
        string CardholderName { get; }
    }
}
