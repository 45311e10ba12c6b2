/*
 * Defines the COM-visible structs that carry token records across the interop boundary. Sequential
 * layout keeps fields in declaration order in native memory, so field order is part of the native
 * contract.
 */
using System.Runtime.InteropServices;

namespace EpaymentsConversionClient.ConversionDataStructs
{
    #region Exported DataStructs

    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(true), Guid("89222426-1A83-4B9F-A77E-D671E2A0AC2B")]
    public struct TokenStructComModel
    {
        /// <summary>
        /// Every field in this struct is an ANSI char pointer, unlike the BStr fields of the
        /// converted-token structs below.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string DpmsTokenId;
        [MarshalAs(UnmanagedType.LPStr)]
        public string AcountNumber;
        [MarshalAs(UnmanagedType.LPStr)]
        public string RoutingNumber;
        [MarshalAs(UnmanagedType.LPStr)]
        public string ExpirationDate;
        [MarshalAs(UnmanagedType.LPStr)]
        public string AccountHolderName;
        [MarshalAs(UnmanagedType.LPStr)]
        public string DpmsGuarantorId;
        [MarshalAs(UnmanagedType.LPStr)]
        public string MerchantId;
        [MarshalAs(UnmanagedType.LPStr)]
        public string AccountType;
        [MarshalAs(UnmanagedType.LPStr)]
        public string BankAccountType;
    }


    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(true), Guid("3FB4F34D-05C4-424A-AAF0-AC44CD7CC721")]
    public struct ConvertedCcTokensStruct
    {
        /// <summary>
        /// BStr fields cross as length-prefixed COM BSTRs rather than as ANSI char pointers.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string linkedTransId;
    }


    /// <summary>
    /// These four BStr fields, in this order, form the native layout that each array element must
    /// match.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(true), Guid("9598DEE6-53CA-4EB0-8711-C631F8541DA1")]
    public struct ConvertedAchTokensStruct
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string accountHolderName;
        [MarshalAs(UnmanagedType.BStr)]
        public string accountNumber;
        [MarshalAs(UnmanagedType.BStr)]
        public string dpmsGuarantorId;
        [MarshalAs(UnmanagedType.BStr)]
        public string tokenId;
    }

    #endregion
}
