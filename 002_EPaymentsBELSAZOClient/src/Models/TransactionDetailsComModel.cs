/*
 * Carries one transaction to COM callers as a sequential struct of eighteen BSTR strings. The GUID
 * identifies the record type, so arrays of it can cross the interface as SAFEARRAYs of records.
 * Inserting, removing or reordering fields moves every later offset that native callers read.
 */
using System.Runtime.InteropServices;

namespace EPaymentsBELSAZOClient.Models
{
    /// <summary>
    /// One transaction as the transaction details arrays return it; amounts are text. Field order
    /// is the marshalled layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(true), Guid("ABF04983-58CA-4E78-B2F5-4D0C9049C5A2")]
    public struct TransactionDetailsComModel
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string transactionTime;
        [MarshalAs(UnmanagedType.BStr)]
        public string transactionType;
        [MarshalAs(UnmanagedType.BStr)]
        public string transactionStatus;
        [MarshalAs(UnmanagedType.BStr)]
        public string guarantorName;
        [MarshalAs(UnmanagedType.BStr)]
        public string patientName;
        [MarshalAs(UnmanagedType.BStr)]
        public string merchantId;
        [MarshalAs(UnmanagedType.BStr)]
        public string dpmsMerchantName;
        [MarshalAs(UnmanagedType.BStr)]
        public string dpmsTransactionId;
        [MarshalAs(UnmanagedType.BStr)]
        public string authorizationCode;
        [MarshalAs(UnmanagedType.BStr)]
        public string cardNumber;
        [MarshalAs(UnmanagedType.BStr)]
        public string cardHolder;
        [MarshalAs(UnmanagedType.BStr)]
        public string cardExpiration;
        [MarshalAs(UnmanagedType.BStr)]
        public string deviceDescription;
        [MarshalAs(UnmanagedType.BStr)]
        public string vendor;
        [MarshalAs(UnmanagedType.BStr)]
        public string aCHAccontNumber;
        /// <summary>
        /// A null string crosses as a null BSTR, so callers should handle null as well as empty
        /// text in these amount fields.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string transactionAmount;
        [MarshalAs(UnmanagedType.BStr)]
        public string amountAuthorized;
        [MarshalAs(UnmanagedType.BStr)]
        public string partialPaymentBalance;
    }
}
