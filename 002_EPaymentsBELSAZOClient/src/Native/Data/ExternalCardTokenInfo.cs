/*
 * Card token details used for a charge. It has factories for a manually entered token, which is
 * marked temporary, and for a stored last-used card. There are also two sentinels, Error with
 * every field null and None with every field empty, so callers can tell them apart by null versus
 * empty.
 */
using EPaymentsBELSAZOClient.ManualEntryTokenProviders;
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.Native.Data
{
    class ExternalCardTokenInfo
    {
        public string Token { get; set; }
        public bool IsTokenTemporary { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string CardholderName { get; set; }

        public static ExternalCardTokenInfo FromIManualEntryToken(IManualEntryToken tokenResult)
        {
            return new ExternalCardTokenInfo
            {
                Token = tokenResult.ManualEntryToken,
                IsTokenTemporary = true,
                Address = tokenResult.Address,
                PostalCode = tokenResult.PostalCode,
                CardholderName = tokenResult.CardholderName
            };
        }

        /// <summary>
        /// ExternalToken is read without ?., so a null argument throws before the ?. on Address and
        /// PostalCode takes effect; the cardholder name is always empty here.
        /// </summary>
        public static ExternalCardTokenInfo FromUseLastCardInfo(DpmsGuarantorLastCardUsedQueryResult lastCardInfo)
        {
            return new ExternalCardTokenInfo
            {
                Token = lastCardInfo.ExternalToken,
                IsTokenTemporary = false,
                Address = lastCardInfo?.Address,
                PostalCode = lastCardInfo?.PostalCode,
                CardholderName = string.Empty
            };
        }

        public static ExternalCardTokenInfo Error()
        {
            return new ExternalCardTokenInfo
            {
                Token = null,
                IsTokenTemporary = false,
                Address = null,
                PostalCode = null,
                CardholderName = null
            };
        }
        public static ExternalCardTokenInfo None()
        {
            return new ExternalCardTokenInfo
            {
                Token = string.Empty,
                IsTokenTemporary = false,
                Address = string.Empty,
                PostalCode = string.Empty,
                CardholderName = string.Empty
            };
        }
    }
}
