using Newtonsoft.Json;

namespace EPayments.WebAPI.Contracts
{
    /// <summary>
    /// Page of devices as returned by the Clover API, with its own Href.
    /// </summary>
    public class CloverDevices
    {
        /// <summary>
        /// Array of devices
        /// </summary>
        public CloverDevice[] Elements { get; set; }

        /// <summary>
        /// The corresponding url
        /// </summary>
        public string Href { get; set; }
    }

    /// <summary>
    /// PascalCase properties rely on case-insensitive name matching when read from Clover JSON.
    /// Merchant is mapped by its name explicitly.
    /// </summary>
    public class CloverDevice
    {
        /// <summary>
        /// Corresponding url
        /// </summary>
        public string Href { get; set; }

        /// <summary>
        /// Clover Device Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Clover hardware model
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Contains referenced merchant Id
        /// </summary>
        [JsonProperty( "Merchant" )]
        public CloverMerchant Merchant { get; set; }

        /// <summary>
        /// Terminal ID
        /// </summary>
        public int TerminalPrefix { get; set; }

        /// <summary>
        /// Clover hardware seral number
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// Secure device code
        /// </summary>
        public string SecureId { get; set; }

        /// <summary>
        /// Development stage of device software
        /// </summary>
        public string BuildType { get; set; }

        /// <summary>
        /// Clover device type
        /// </summary>
        public string DeviceTypeName { get; set; }

        /// <summary>
        /// Clover device brand
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Prevent pin entry for debit cards
        /// </summary>
        public bool PinDisabled { get; set; }

        /// <summary>
        /// States if device can process offline payments
        /// </summary>
        public bool OfflinePayments { get; set; }

        /// <summary>
        /// States if device can process offline payments for all payment methods
        /// </summary>
        public bool OfflinePaymentsAll { get; set; }
    }

    /// <summary>
    /// Only the merchant id is read from the nested merchant object.
    /// </summary>
    public class CloverMerchant
    {
        /// <summary>
        /// Id of associated Clover merchant
        /// </summary>
        public string Id { get; set; }
    }
}
