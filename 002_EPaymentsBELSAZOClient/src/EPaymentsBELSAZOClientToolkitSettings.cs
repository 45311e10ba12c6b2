/*
 * Holds toolkit state: the toolkit version result and the last used device id.
 */
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient
{
    public class EPaymentsBELSAZOClientToolkitSettings
    {

        public ToolkitVersionResult ToolkitVersionResult { get; set; }

        //
        // Last used DeviceId
        //
        public int LastUsedDeviceId { get; set; }

    }
}
