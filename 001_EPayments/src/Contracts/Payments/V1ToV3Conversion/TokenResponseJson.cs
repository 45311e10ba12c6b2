/*
 * Shapes a card token returned by an API, with an integer tokenId next to string DPMS ids, the
 * masked account and the billing details.
 */
namespace EPayments.Contracts.Payments.V1ToV3Conversion
{
    // Credit Card class assume the API Reponse will return tokenId for referencing
    public class TokenResponseJson
    {
        /// <summary>
        /// This is an int here, while AchTokenData.tokenId and TokenResult.TokenId are strings.
        /// </summary>
        public int    tokenId         { get; set; }
        public string externalToken   { get; set; }
        public string dpmsGuarantorId { get; set; }
        public string cardholderName  { get; set; }
        public string lastFourAccount { get; set; }
        public string expirationDate  { get; set; }
        public string dpmsTokenId     { get; set; }
        public string address         { get; set; }
        public string postalCode      { get; set; }
        public string cardType        { get; set; }
    }
}
