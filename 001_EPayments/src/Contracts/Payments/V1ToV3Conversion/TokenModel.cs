/*
 * Holds a list of tokens, each either a credit card or an ACH account. TokenRecord keeps both sets
 * of fields, and AccountType decides which set is meaningful.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace EPayments.Contracts.Payments.V1ToV3Conversion
{
    public class TokenModel
    {
        public IList<TokenRecord> Tokens { get; set; }
    }

    public class TokenRecord
    {
        public AccountType AccountType { get; set; }

        public string DpmsGuarantorId { get; set; }

        public string DpmsTokenId { get; set; }

        public string MerchantId { get; set; }

        // Credit Card values
        public string AccountNumber { get; set; }
        public string ExpirationDate { get; set; }
        public string CardHolderName { get; set; }

        // ACH values
        public string AchAccountName { get; set; }
        public string AchRoutingNumber { get; set; }
        public string AchAccountNumber { get; set; }
        public AchBankAccountType AchBankAccountType { get; set; }

        public override string ToString()
        {
            // Any AccountType other than the enum's default value takes the ACH branch, and the
            // default value takes the card branch.
            if ( AccountType != default( AccountType ) )
                return $"[Name '{AchAccountName}' LastFour '{AchAccountNumber.Substring( AchAccountNumber.Length - 4 )}' "
                     + $"BankAccountType '{AchBankAccountType}' MerchantId '{MerchantId}']";

            // The card branch masks AccountNumber the same way and also prints the expiration
            // date.
            return $"[Name '{CardHolderName}' LastFour '{AccountNumber.Substring( AccountNumber.Length - 4 )}' Exp '{ExpirationDate}' MerchantId '{MerchantId}']";
        }
    }
}
