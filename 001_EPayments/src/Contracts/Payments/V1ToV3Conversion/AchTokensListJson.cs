/*
 * Models ACH tokens read from a JSON list. AchTokensListJsonData wraps the tokens array, and each
 * entry is an AchTokenData whose lower-case names mirror the JSON keys.
 */
using System.Collections.Generic;

namespace EPayments.Contracts.Payments.V1ToV3Conversion
{
    public class AchTokenData
    {
        public string dpmsGuarantorId      { get; set; }
        public string dpmsTokenId          { get; set; }
        public string merchantId           { get; set; }
        public string accountType          { get; set; }
        public string achRoutingNumber     { get; set; }
        /// <summary>
        /// This is plain text here, whereas TokenRecord holds the bank account type as an
        /// AchBankAccountType enum, so a conversion step must map between them.
        /// </summary>
        public string achBankAccountType   { get; set; }
        public string achAccountName       { get; set; }
        public string achAccountNumber     { get; set; }
        public string tokenId              { get; set; }
    }

    public class AchTokensListJsonData
    {
        public IList<AchTokenData> tokens { get; set; }
    }
}
