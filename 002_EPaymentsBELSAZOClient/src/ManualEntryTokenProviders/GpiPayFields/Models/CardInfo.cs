/*
 * Models for the card tokenization result posted back by the payment page. Response, CardInfo and
 * AddressVerification mirror the nested JSON, and TokenResult flattens them into the flat members
 * of IManualEntryToken that the rest of the client reads.
 */
namespace EPaymentsBELSAZOClient.ManualEntryTokenProviders.GpiPayFields.Models
{
    public sealed class CardInfo
    {
        public string Type { get; set; }
        public string MaskedCardNumber { get; set; }
        public string ExpiryMonth { get; set; }
        public string ExpiryYear { get; set; }
    }

    public sealed class AddressVerification
    {
        public string Address { get; set; }
        public string PostalCode { get; set; }
    }

    public sealed class Response
    {
        public string TemporaryToken { get; set; }
        public CardInfo Card { get; set; }
    }

    public sealed class TokenResult: IManualEntryToken
    {
        public Response Response { get; set; }
        public AddressVerification Avs { get; set; }
        public string CardholderName { get; set; }
        /// <summary>
        /// These getters dereference Response, Response.Card or Avs on every read, so a payload
        /// that lacks one of those objects throws NullReferenceException when the member is read,
        /// not when the JSON is deserialized.
        /// </summary>
        public string Type { get { return Response.Card.Type; } }
        public string MaskedCardNumber { get { return Response.Card.MaskedCardNumber; } }
        public string ExpiryMonth { get { return Response.Card.ExpiryMonth; } }
        public string ExpiryYear { get { return Response.Card.ExpiryYear; } }
        public string ManualEntryToken { get { return Response.TemporaryToken; } }
        public string Address { get { return Avs.Address; } }
        public string PostalCode { get { return Avs.PostalCode; } }
    }
}
