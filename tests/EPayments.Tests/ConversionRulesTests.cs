/*
 * Checks, with no server, how ConversionUtilities.BuildTokensJson lays out a batch of tokens, and
 * which HTTP statuses IsValidErrorResponse counts as final. Card and bank-account tokens are
 * written with different field names.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using EpaymentsBELSAZOConversionUtilites.ExtensionMethods;
using EpaymentsConversionClient;
using EpaymentsConversionClient.ConversionDataStructs;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EPayments.Tests
{
    public class ConversionRulesTests
    {
        [Fact]
        public void CardBatchIsWrittenInTheCardShape()
        {
            var json = JObject.Parse(ConversionUtilities.BuildTokensJson(new List<TokenStructComModel>
            {
                new TokenStructComModel { DpmsTokenId = "T1", AcountNumber = "4111", ExpirationDate = "1229", AccountHolderName = "Ann Lee", DpmsGuarantorId = "G1", MerchantId = "M1", AccountType = "Cc" },
                new TokenStructComModel { DpmsTokenId = "T2", AcountNumber = "5454", AccountType = "Ach" }
            }));

            // T1's AccountHolderName, ExpirationDate and AcountNumber are expected under the card
            // names cardHolderName, expirationDate and accountNumber.
            var tokens = (JArray)json["tokens"];
            Assert.Equal(2, tokens.Count);
            Assert.Equal("Ann Lee", (string)tokens[0]["cardHolderName"]);
            Assert.Equal("1229", (string)tokens[0]["expirationDate"]);
            Assert.Equal("4111", (string)tokens[0]["accountNumber"]);
            // tokenId is written as an empty string, not as DpmsTokenId "T1".
            Assert.Equal("", (string)tokens[0]["tokenId"]);
            // The first token decides the shape of the whole batch.
            Assert.Equal("5454", (string)tokens[1]["accountNumber"]);
            // T2 is an Ach token, but in the card shape it gets accountNumber and no
            // achRoutingNumber key at all.
            Assert.Null(tokens[1]["achRoutingNumber"]);
        }

        [Fact]
        public void BankAccountBatchIsWrittenInTheAchShape()
        {
            var json = JObject.Parse(ConversionUtilities.BuildTokensJson(new List<TokenStructComModel>
            {
                new TokenStructComModel { DpmsTokenId = "T3", AcountNumber = "000123", RoutingNumber = "021000021", AccountHolderName = "Bo Ray", DpmsGuarantorId = "G2", MerchantId = "M1", AccountType = "Ach", BankAccountType = "Savings" }
            }));

            var token = json["tokens"][0];
            // In the ACH shape, AccountHolderName, AcountNumber, RoutingNumber and BankAccountType
            // go to achAccountName, achAccountNumber, achRoutingNumber and achBankAccountType.
            Assert.Equal("Bo Ray", (string)token["achAccountName"]);
            Assert.Equal("000123", (string)token["achAccountNumber"]);
            Assert.Equal("021000021", (string)token["achRoutingNumber"]);
            Assert.Equal("Savings", (string)token["achBankAccountType"]);
            // No card field appears in an ACH batch.
            Assert.Null(token["cardHolderName"]);
        }

        [Theory]
        [InlineData(HttpStatusCode.Conflict, true)]
        [InlineData(HttpStatusCode.Unauthorized, false)]
        public void OnlyFinalErrorsStopTheRetries(HttpStatusCode status, bool final)
        {
            // A 409 Conflict counts as final, so retrying stops. A 401 does not count as final, so
            // the retries go on.
            Assert.Equal(final, new HttpResponseMessage(status).IsValidErrorResponse());
        }
    }
}
