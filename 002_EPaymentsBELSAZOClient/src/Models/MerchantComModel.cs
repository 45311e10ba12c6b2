using System.Runtime.InteropServices;

namespace EPaymentsBELSAZOClient.Models
{
    /// <summary>
    /// One merchant of the tenant as GetMerchants returns it. Field order is the marshalled layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(true), Guid("EACD29EC-D562-4C3B-BAA8-BFE5AB5CB914")]
    public struct MerchantComModel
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
        public string accountCredentials;
    }
}
