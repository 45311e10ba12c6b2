/*
 * Supplies the PayFields environment and API key, along with default cardholder details to
 * prefill.
 */
namespace EPayments.WebAPI.Contracts
{
    public class PayFieldsConfigurationResult
    {
        public string Environment { get; set; }

        public string ApiKey { get; set; }

        public CardHolderInfo DefaultCardholder { get; set; }
    }

    public class CardHolderInfo
    {
        public string Address { get; set; }

        public string PostalCode { get; set; }

        public string CardholderName { get; set; }
    }
}
