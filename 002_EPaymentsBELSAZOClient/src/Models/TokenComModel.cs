using System.Runtime.InteropServices;

namespace EPaymentsBELSAZOClient.Models
{
    /// <summary>
    /// A stored token as GetToken returns it. Field order is the marshalled layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(true), Guid("3D50A542-8072-47EE-A7A0-6C8BE4F91524")]
    public struct TokenComModel
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string tokenId;
        [MarshalAs(UnmanagedType.BStr)]
        public string dpmsGuarantorId;
        [MarshalAs(UnmanagedType.BStr)]
        public string cardholderName;
        [MarshalAs(UnmanagedType.BStr)]
        public string lastFourAccount;
        [MarshalAs(UnmanagedType.BStr)]
        public string expirationDate;
        [MarshalAs(UnmanagedType.BStr)]
        public string vendor;
    }
}
