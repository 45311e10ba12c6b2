using System.Runtime.InteropServices;

namespace EPaymentsBELSAZOClient.Models
{
    /// <summary>
    /// One merchant of the tenant as GetMerchantsEx returns it, with the payment manager's merchant id.
    /// Field order is the marshalled layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(true), Guid("004110DF-3CE8-4204-9B13-19B3A2943636")]
    public struct MerchantExComModel
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string dpmsTenantId;
        [MarshalAs(UnmanagedType.BStr)]
        public string dpmsMerchantId;
        [MarshalAs(UnmanagedType.BStr)]
        public string dpmsMerchantName;
        [MarshalAs(UnmanagedType.BStr)]
        public string externalMerchantId;
        [MarshalAs(UnmanagedType.BStr)]
        public string paymentManagerMerchantId;
    }
}
