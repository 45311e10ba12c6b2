/*
 * Declares the COM contract of the payments client. Setter methods take the tenant, credentials,
 * device and default cardholder and practice details, and the int-returning methods carry status
 * codes in the numbers of Result and InternalError, where 0 is success. Most strings cross as ANSI
 * LPStr; money amounts and merchant ids mostly use 64-bit long. Arrays of the ComVisible model
 * structs come back as SAFEARRAYs of records.
 */
using EPaymentsBELSAZOClient.Models;
using System.Runtime.InteropServices;

namespace EPaymentsBELSAZOClient
{
    /// <summary>
    /// The COM interface of PaymentsClient. IUnknown-only means callers bind through the vtable,
    /// so the methods keep the order of PaymentsClient: new ones go at the end.
    /// </summary>
    [ComVisible(true)]
    [Guid("E39F3A46-5AC8-4536-9721-BE1E1ED9AD4B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface PaymentsInterface
    {
        /// <summary>
        /// The Host example calls the four void setters before making any other call.
        /// </summary>
        void SetDpmsTenantId([MarshalAs(UnmanagedType.LPStr)] string dpmsTenantId);

        void SetCredentials([MarshalAs(UnmanagedType.LPStr)] string userName, [MarshalAs(UnmanagedType.LPStr)] string password);

        void SetDeviceId(int deviceId);

        void SetDefaultCardholderAddress([MarshalAs(UnmanagedType.LPStr)] string defaultStreetAddress,
            [MarshalAs(UnmanagedType.LPStr)] string defaultZipCode, [MarshalAs(UnmanagedType.LPStr)] string defaultCardholderName);

        /// <summary>
        /// Like every int method here, the return value is a status code rather than data; the host
        /// prints it as returned.
        /// </summary>
        int SetReceiptPractice([MarshalAs(UnmanagedType.LPStr)] string practiceName,
            [MarshalAs(UnmanagedType.LPStr)] string address, [MarshalAs(UnmanagedType.LPStr)] string city,
            [MarshalAs(UnmanagedType.LPStr)] string state,
            [MarshalAs(UnmanagedType.LPStr)] string zip, [MarshalAs(UnmanagedType.LPStr)] string phone);

        /// <summary>
        /// Here dpmsMerchantId is a 32-bit int, while the transaction and charge methods below take
        /// it as a 64-bit long, so native callers must match each signature.
        /// </summary>
        int LinkMerchant([MarshalAs(UnmanagedType.LPStr)] string dpmsTenantId,
            [MarshalAs(UnmanagedType.LPStr)] string externalMerchantId, int dpmsMerchantId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsMerchantName);

        int LinkMerchantEx([MarshalAs(UnmanagedType.LPStr)] string dpmsTenantId,
            [MarshalAs(UnmanagedType.LPStr)] string externalMerchantId, int dpmsMerchantId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsMerchantName, int paymentManagerMerchantId);

        int RegisterTenant([MarshalAs(UnmanagedType.LPStr)] string dpmsTenantId, [MarshalAs(UnmanagedType.LPStr)] string description);

        int TransactionDetails([MarshalAs(UnmanagedType.LPStr)] string windowTitle,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId);

        int TransactionDetailsForDateRange([MarshalAs(UnmanagedType.LPStr)] string windowTitle,
            [MarshalAs(UnmanagedType.LPStr)] string startDateString, [MarshalAs(UnmanagedType.LPStr)] string endDateString);

        int PrintReceipt([MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId);

        /// <summary>
        /// These three methods have no MarshalAs, so their strings use the COM default, a BSTR, not
        /// the LPStr of the rest. A caller binding through the vtable must pass countryCode
        /// explicitly; the "US" default is only metadata for callers that apply it.
        /// </summary>
        int PrintPDFReceipt(string dpmsTransactionId, string description, string countryCode = "US");

        int PrintReceiptOnDevice(string dpmsTransactionId);

        int ReprintReceiptOnDevice(string dpmsTransactionId);

        int PrintDailyTransactionReport([MarshalAs(UnmanagedType.LPStr)] string startDateString, [MarshalAs(UnmanagedType.LPStr)] string endDateString, int dpmsMerchantId);

        /// <summary>
        /// C# long is 64 bits, so native callers pass a 64-bit integer for the merchant id and
        /// amount and receive a 64-bit actualAmountCharged.
        /// </summary>
        int CreateCCTransaction(long dpmsMerchantId, [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsGuarantorId, [MarshalAs(UnmanagedType.LPStr)] string guarantorName,
            [MarshalAs(UnmanagedType.LPStr)] string patientName, long amount, out long actualAmountCharged);

        int CreateACHTransaction(long dpmsMerchantId, [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsGuarantorId,
            [MarshalAs(UnmanagedType.LPStr)] string guarantorName,
            [MarshalAs(UnmanagedType.LPStr)] string patientName, long amount, out long actualAmountCharged);

        /// <summary>
        /// An out LPStr string is allocated by the marshaller with CoTaskMemAlloc; the native
        /// caller owns each returned string and frees it with CoTaskMemFree.
        /// </summary>
        int CreateCaptureACH(
            long dpmsMerchantId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsGuarantorId,
            [MarshalAs(UnmanagedType.LPStr)] string gurantorName,
            [MarshalAs(UnmanagedType.LPStr)] string patientName,
            [MarshalAs(UnmanagedType.LPStr)] out string tokenId,
            [MarshalAs(UnmanagedType.LPStr)] out string accountNumber,
            [MarshalAs(UnmanagedType.LPStr)] out string accountType);

        /// <summary>
        /// The two flags are VARIANT_BOOLs, so native callers pass -1 for true and 0 for false.
        /// </summary>
        int ChargeCCPaymentPlan(
            long dpmsMerchantId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsGuarantorId,
            [MarshalAs(UnmanagedType.LPStr)] string guarantorName,
            [MarshalAs(UnmanagedType.LPStr)] string patientName,
            long amount,
            [MarshalAs(UnmanagedType.LPStr)] string tokenId,
            [MarshalAs(UnmanagedType.VariantBool)] bool allowPartial,
            [MarshalAs(UnmanagedType.VariantBool)] bool isPaymentPlan,
            [MarshalAs(UnmanagedType.LPStr)] out string cardNumber,
            [MarshalAs(UnmanagedType.LPStr)] out string authorizationCode,
            [MarshalAs(UnmanagedType.LPStr)] out string expirationDate,
            [MarshalAs(UnmanagedType.LPStr)] out string vendor,
            out long actualAmountCharged);

        int ChargeACHPaymentPlan(
            long dpmsMerchantId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsGuarantorId,
            [MarshalAs(UnmanagedType.LPStr)] string guarantorName,
            [MarshalAs(UnmanagedType.LPStr)] string patientName,
            long amount,
            [MarshalAs(UnmanagedType.LPStr)] string tokenId,
            out long actualAmountCharged,
            [MarshalAs(UnmanagedType.LPStr)] out string accountNumber,
            [MarshalAs(UnmanagedType.LPStr)] out string accountType);

        int CreateCaptureCC(long dpmsMerchantId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsGuarantorId, [MarshalAs(UnmanagedType.LPStr)] string gurantorName,
            [MarshalAs(UnmanagedType.LPStr)] string patientName,
            [MarshalAs(UnmanagedType.LPStr)] out string tokenId,
            [MarshalAs(UnmanagedType.LPStr)] out string cardNumber,
            [MarshalAs(UnmanagedType.LPStr)] out string cardExpiration,
            [MarshalAs(UnmanagedType.LPStr)] out string vendor);

        int UndoCardPayment([MarshalAs(UnmanagedType.LPStr)] string patientName,
            [MarshalAs(UnmanagedType.LPStr)] string originalDpmsTransactionId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId,
            long amount,
            [MarshalAs(UnmanagedType.LPStr)] out string undoAction);

        /// <summary>
        /// Because defaultCardDeviceId is passed by ref, the caller supplies a value and the call
        /// can write a different one back into the same variable.
        /// </summary>
        int Configure(long configTab, [MarshalAs(UnmanagedType.LPStr)] string dpmsTenantId, long dpmsMerchantId, [MarshalAs(UnmanagedType.LPStr)] string machineName, ref long defaultCardDeviceId);

        /// <summary>
        /// With no MarshalAs, an out array of structs crosses as a SAFEARRAY of records, which is
        /// why each model struct carries a GUID.
        /// </summary>
        int GetMerchants(out MerchantComModel[] merchants);

        int GetMerchantsEx(out MerchantExComModel[] merchants);

        /// <summary>
        /// Both the array and the count are passed by ref, so the call can replace the caller's
        /// array and write back the count.
        /// </summary>
        int TransactionDetailsArray(ref TransactionDetailsComModel[] transactions, ref long transactionsCount,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId);

        int ExtendedTransactionDetailsArray(ref ExtendedTransactionDetailsComModel[] transactions,
            ref long transactionsCount,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId);

        int TransactionDetailsForDateRangeArray(
            ref TransactionDetailsComModel[] transactions, ref long transactionsCount,
            [MarshalAs(UnmanagedType.LPStr)] string startDateString,
            [MarshalAs(UnmanagedType.LPStr)] string endDateString);

        /// <summary>
        /// The returned struct's BSTR fields belong to the caller, who frees them once they have
        /// been read.
        /// </summary>
        int GetToken([MarshalAs(UnmanagedType.LPStr)] string tokenId,
            out TokenComModel token);

        int DoCustomerOnboarding();
    }
}
