namespace EPaymentsBELSAZOClient.ManualEntryTokenProviders.GpiPayFields.Models
{
    /// <summary>
    /// The action of a message from the card-entry page, sent by name.
    /// </summary>
    public enum MessageType
    {
        Ready,
        Success
    }
}
