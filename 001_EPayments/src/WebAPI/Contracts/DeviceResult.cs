/*
 * Describes a device tied to a location and an optional merchant. FixedDeviceIds names reserved
 * device id values.
 */
namespace EPayments.WebAPI.Contracts
{
    public static class FixedDeviceIds
    {
        /// <summary>
        /// These are static readonly rather than const, so they cannot appear in switch case labels
        /// or attribute arguments.
        /// </summary>
        public static readonly int DefaultDevice = 0;
        public static readonly int CardNotPresentDevice = -1;
    }

    public class DeviceResult
    {
        public int DeviceId { get; set; }

        public string ExternalDeviceId { get; set; }

        public int LocationId { get; set; }

        public string Description { get; set; }

        public string DisplayDevice { get; set; }

        public int? MerchantId { get; set; }

        public bool? DeviceInUse { get; set; }
    }
}
