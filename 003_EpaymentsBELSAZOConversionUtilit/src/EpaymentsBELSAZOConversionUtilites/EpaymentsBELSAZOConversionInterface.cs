/*
 * Declares a COM-visible, IUnknown-based interface through which native callers reach the
 * conversion operations. Every method takes a log file path, and most also take an authentication
 * token, all marshaled as ANSI string pointers. Token data goes in as counted string arrays.
 * Status counts and converted tokens come back through ref parameters, and two methods return ANSI
 * strings.
 */
using EpaymentsConversionClient.ConversionDataStructs;
using System;
using System.Runtime.InteropServices;

namespace EpaymentsBELSAZOConversionUtilites
{
    /// <summary>
    /// Because the interface derives only from IUnknown, native callers bind to methods by vtable
    /// slot in declaration order, so inserting, removing or reordering members breaks existing
    /// callers.
    /// </summary>
    [ComVisible(true)]
    [Guid("13EE9B26-0291-4767-9C9E-4F133BE62856")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface EpaymentsBELSAZOConversionInterface
    {
        /// <summary>
        /// SizeParamIndex = 1 tells the marshaler to read the array length from the zero-based
        /// second parameter, achArrayCount; passing 3 with a three-element native array yields a
        /// three-element string[].
        /// </summary>
        int AddAchToken
        (
            [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 1)] string[] achTokenInfo,
            int achArrayCount,
            [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath
        );

        /// <summary>
        /// As with the ACH variant, ccArrayCount at index 1 sets how many ANSI strings are
        /// marshaled from the native array.
        /// </summary>
        int AddCreditCardToken
        (
            [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 1)] string[] ccTokenInfo,
            int ccArrayCount,
            [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath
        );

        int TransmitBatchToService
        (
            [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath,
            [MarshalAs(UnmanagedType.LPStr)] string jobId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsTenantId,
            [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken,
            int batchId
        );
        int GetConversionJobStatus
        (
            [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath,
            [MarshalAs(UnmanagedType.LPStr)] string strJobId,
            [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken
        );

        /// <summary>
        /// The three ref ints are in/out: values the implementation assigns are copied back into
        /// the caller's variables when the call returns.
        /// </summary>
        int GetConversionFileStatus
       (

            [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath,
           [MarshalAs(UnmanagedType.LPStr)] string strJobId,
           [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken,
           ref int fileCount,
           ref int completedCount,
           ref int tokensCount
       );

        /// <summary>
        /// VariantBool marshals the flag as a 16-bit VARIANT_BOOL, where true is -1 and false is 0.
        /// </summary>
        int GetConversionLastStep
        (
            [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath,
            [MarshalAs(UnmanagedType.LPStr)] string strDpmsTenantId,
            [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken,
            [MarshalAs(UnmanagedType.VariantBool)] Boolean isV1Conversion
        );

        int SetConversionLastStep
        (

            [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath,
            [MarshalAs(UnmanagedType.LPStr)] string strDpmsTenantId,
            int nLastStep,
            [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken,
            [MarshalAs(UnmanagedType.VariantBool)] Boolean isV1Conversion
        );


        /// <summary>
        /// With no MarshalAs on the ref array, COM interop passes it as a SAFEARRAY of
        /// ConvertedCcTokensStruct by default; tokensCount is a separate in/out count.
        /// </summary>
        int GetConvertedCcTokens
       (
            [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath,
           [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken,
           ref ConvertedCcTokensStruct[] tokenArray,
           ref int tokensCount
       );

        int GetConvertedAchTokens
        (
            [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath,
            [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken,
            ref ConvertedAchTokensStruct[] tokenArray,
            ref int tokensCount
        );


        int GetMerchantInfo
        (
            [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath,
            [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken,
            [MarshalAs(UnmanagedType.LPStr)] string strDpmsTenantId,
            [MarshalAs(UnmanagedType.LPStr)] string strDpmsMerchantId,
            [MarshalAs(UnmanagedType.VariantBool)] Boolean bCheckAchCredientals
        );


        /// <summary>
        /// The returned ANSI string is allocated by the marshaler with CoTaskMemAlloc and becomes
        /// the native caller's to free.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPStr)]
        string GetAuthenticationToken
        (
            [MarshalAs(UnmanagedType.LPStr)] string strUsername,
            [MarshalAs(UnmanagedType.LPStr)] string strPassword,
            [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath
        );

        [return: MarshalAs(UnmanagedType.LPStr)]
        string GetConversionTenantJobId
        (
            [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath,
            [MarshalAs(UnmanagedType.LPStr)] string strDpmsTenantId,
            [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken
        );

    }
}
