/*
 * Carries one extended transaction record to COM callers as a sequential struct: one VARIANT_BOOL
 * followed by nineteen BSTR strings. The GUID names the record type, which the marshaller needs
 * when an array of these crosses as a SAFEARRAY. The field order differs from
 * TransactionDetailsComModel's, so native code cannot read both structs with one layout.
 * Inserting, removing or reordering a field shifts every later offset the caller reads.
 */
using System.Runtime.InteropServices;

namespace EPaymentsBELSAZOClient.Models
{
    /// <summary>
    /// One transaction as ExtendedTransactionDetailsArray returns it, with only the last four digits
    /// of card and account numbers. Field order is the marshalled layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(true), Guid("1C15F366-76C9-44FE-89AD-27569D38DA1F")]
    public struct ExtendedTransactionDetailsComModel
    {
        /// <summary>
        /// A VARIANT_BOOL is two bytes, -1 for true and 0 for false, so native code should test for
        /// nonzero rather than compare with 1.
        /// </summary>
        [MarshalAs(UnmanagedType.VariantBool)]
        public bool isCardPresent;
        [MarshalAs(UnmanagedType.BStr)]
        public string achAccontNumberLast4;
        [MarshalAs(UnmanagedType.BStr)]
        public string authorizationCode;
        [MarshalAs(UnmanagedType.BStr)]
        public string cardExpiration;
        [MarshalAs(UnmanagedType.BStr)]
        public string cardHolder;
        [MarshalAs(UnmanagedType.BStr)]
        public string cardNumberLast4;
        [MarshalAs(UnmanagedType.BStr)]
        public string chargeType;
        [MarshalAs(UnmanagedType.BStr)]
        public string deviceDescription;
        [MarshalAs(UnmanagedType.BStr)]
        public string dpmsMerchantName;
        [MarshalAs(UnmanagedType.BStr)]
        public string dpmsTransactionId;
        [MarshalAs(UnmanagedType.BStr)]
        public string guarantorName;
        [MarshalAs(UnmanagedType.BStr)]
        public string merchantId;
        [MarshalAs(UnmanagedType.BStr)]
        public string patientName;
        [MarshalAs(UnmanagedType.BStr)]
        public string transactionStatus;
        [MarshalAs(UnmanagedType.BStr)]
        public string transactionTime;
        [MarshalAs(UnmanagedType.BStr)]
        public string transactionType;
        [MarshalAs(UnmanagedType.BStr)]
        public string vendor;
        /// <summary>
        /// The three amount fields cross as text, so the native side parses them; nothing here
        /// fixes their format.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string transactionAmount;
        [MarshalAs(UnmanagedType.BStr)]
        public string amountAuthorized;
        [MarshalAs(UnmanagedType.BStr)]
        public string partialPaymentBalance;
    }
}
