/*
 * Gives an unmanaged COM caller access to a payment-token conversion service. Credit card and ACH
 * token records are staged in a static list and then uploaded as one batch. The other methods
 * query or update job status, file progress, last step, job id, authentication token, converted
 * tokens and merchant info. Each method first points the shared UtilitiesLogger at the caller's
 * log path, and the service-calling methods then block on a new EpaymentServiceCommunicator's task
 * Result. The Add methods must run before TransmitBatchToService, which consumes and clears the
 * list. Every method catches only LoggingPermissionsException, shows it in a message box and
 * returns its own failure value.
 */
using EpaymentsConversionClient;
using EpaymentsConversionClient.ConversionDataStructs;
using EpaymentsConversionClient.DataModels.ConversionServiceDataModels;
using EpaymentsBELSAZOConversionUtilites.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace EpaymentsBELSAZOConversionUtilites
{
    /// <summary>
    /// COM clients reach this class only through EpaymentsBELSAZOConversionInterface, because
    /// ClassInterfaceType.None generates no class interface. The fixed Guid is its CLSID, so
    /// registered callers depend on it not changing.
    /// </summary>
    [ComVisible(true)]
    [Guid("B0CFF1E1-6009-41FF-8C5B-CF667C9A3069")]
    [ClassInterface(ClassInterfaceType.None)]
    public class EpaymentsBELSAZOConversionUtilites : EpaymentsBELSAZOConversionInterface
    {
        #region private data members
        /// <summary>
        /// These are the integer results returned across COM, with FAILURE as 0 and SUCCESS as 1.
        /// Methods whose result means something else use their own sentinels, such as 6, -1 or an
        /// empty string.
        /// </summary>
        private const int FAILURE = 0;
        private const int SUCCESS = 1;
        /// <summary>
        /// One staging list is shared by every instance and every caller in the process. The Add
        /// methods append to it and TransmitBatchToService sends and clears it, so all tokens added
        /// between two transmits form one batch. It stays null until the first Add call creates it.
        /// </summary>
        private static List<TokenStructComModel> conversionTokens;
        #endregion

        #region API definition

        /// <summary>
        /// SizeParamIndex = 1 tells the marshaler that achTokenInfoSize holds the array length. The
        /// array needs at least nine strings in this fixed order: id, account number, routing
        /// number, expiration date, holder name, guarantor id, merchant id, account type and bank
        /// account type. A shorter array throws IndexOutOfRangeException, which the catch below
        /// does not handle.
        /// </summary>
        public int AddAchToken([In] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 1)] string[] achTokenInfo,
                                int achTokenInfoSize, [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath)
        {
            // This must be set before the first log write, because LogMessage writes to whatever
            // path any method set last.
            UtilitiesLogger.LogFilePath = strLogFilePath;
            UtilitiesLogger.LogMessage("AddAchTokens entered");

            int result;
            try
            {
                if (conversionTokens == null)
                {
                    conversionTokens = new List<TokenStructComModel>();
                }

                var ach = new TokenStructComModel
                {
                    DpmsTokenId = achTokenInfo[0],
                    AcountNumber = achTokenInfo[1],
                    RoutingNumber = achTokenInfo[2],
                    ExpirationDate = achTokenInfo[3],
                    AccountHolderName = achTokenInfo[4],
                    DpmsGuarantorId = achTokenInfo[5],
                    MerchantId = achTokenInfo[6],
                    AccountType = achTokenInfo[7],
                    BankAccountType = achTokenInfo[8]
                };

                // The AccountType of the first staged token later decides whether BuildTokensJson
                // emits the whole batch in card or ACH form, so one batch should hold one type.
                conversionTokens.Add(ach);

                result = SUCCESS;
            }
            catch (LoggingPermissionsException ex)
            {
                // A log write failed, so the user sees the message and the COM caller gets
                // FAILURE. The exit log line below is still attempted outside the try, and it can
                // throw the same exception.
                MessageBox.Show(ex.Message);
                result = FAILURE;
            }

            UtilitiesLogger.LogMessage("AddAchTokens exit");
            return result;
        }
        /// <summary>
        /// Takes the same nine-string layout as AddAchToken and appends it to the same shared list.
        /// The record is told apart only by the values the caller supplies, chiefly AccountType.
        /// </summary>
        public int AddCreditCardToken([In] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 1)] string[] ccTokenInfo,
                                      int ccTokenInfoSize, [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath)
        {
            UtilitiesLogger.LogFilePath = strLogFilePath;
            UtilitiesLogger.LogMessage("AddCreditCardToken entered");

            int result;
            try
            {
                if (conversionTokens == null)
                {
                    conversionTokens = new List<TokenStructComModel>();
                }

                var cc = new TokenStructComModel
                {
                    DpmsTokenId = ccTokenInfo[0],
                    AcountNumber = ccTokenInfo[1],
                    RoutingNumber = ccTokenInfo[2],
                    ExpirationDate = ccTokenInfo[3],
                    AccountHolderName = ccTokenInfo[4],
                    DpmsGuarantorId = ccTokenInfo[5],
                    MerchantId = ccTokenInfo[6],
                    AccountType = ccTokenInfo[7],
                    BankAccountType = ccTokenInfo[8]
                };

                conversionTokens.Add(cc);

                result = SUCCESS;
            }
            catch (LoggingPermissionsException ex)
            {
                MessageBox.Show(ex.Message);
                result = FAILURE;
            }

            UtilitiesLogger.LogMessage("AddCreditCardToken exit");
            return result;
        }
        /// <summary>
        /// Sends every staged token as one batch. It asks the service for a blob upload URL, PUTs
        /// the token JSON to that URL, then POSTs the tenant, job and batch id to report the
        /// upload. SUCCESS needs both the PUT and the POST to succeed; every other outcome returns
        /// FAILURE.
        /// </summary>
        public int TransmitBatchToService([MarshalAs(UnmanagedType.LPStr)] string strLogFilePath, [MarshalAs(UnmanagedType.LPStr)] string jobId,
                                          [MarshalAs(UnmanagedType.LPStr)] string dpmsTenantId, [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken,
                                          int batchId)
        {
            UtilitiesLogger.LogFilePath = strLogFilePath;
            UtilitiesLogger.LogMessage("AddCreditCardTokens entered");

            int result = FAILURE;
            try
            {
                var conversionServiceCommunicator = new EpaymentServiceCommunicator();
                // With no staged tokens it returns here, before the Clear at the end would run on
                // a null list.
                if (conversionTokens == null || conversionTokens.Count == 0)
                {
                    UtilitiesLogger.LogMessage("TransmitBatchToService - no tokens to transmit");
                    return FAILURE;
                }
                else
                {
                    UtilitiesLogger.LogMessage("CC TOKEN COUNT: " + conversionTokens.Count);
                }

                // An empty token discards the staged batch, so the caller must add the tokens
                // again before retrying.
                if (string.IsNullOrEmpty(strAuthenticationToken))
                {
                    UtilitiesLogger.LogMessage("AddCreditCardTokens - Authentication Token is Empty");
                    conversionTokens.Clear();
                    return FAILURE;
                }

                var blobUploadUrlModelTask = conversionServiceCommunicator.GetBlobUploadUrlAsync(dpmsTenantId, jobId, batchId, strAuthenticationToken);
                // Reading Result blocks until the URL request finishes. A non-OK status drops the
                // batch, just as a missing token does.
                if (blobUploadUrlModelTask == null || blobUploadUrlModelTask.Result.ResponseCode != System.Net.HttpStatusCode.OK)
                {
                    UtilitiesLogger.LogMessage("GetBlobUploadUrl Failed");
                    conversionTokens.Clear();
                    return FAILURE;
                }
                // BuildTokensJson indexes the first token, so it needs the non-empty list that the
                // count check above guarantees.
                var strTokenJson = ConversionUtilities.BuildTokensJson(conversionTokens);
                var wasTokensUploadSuccessful = conversionServiceCommunicator.PutBlobFileAsync(strTokenJson, blobUploadUrlModelTask.Result.FileUploadUrl).Result;

                if (wasTokensUploadSuccessful)
                {
                    UtilitiesLogger.LogMessage("AddCreditCardTokens Successful");
                    string strBlobJson = ConversionUtilities.BuildBlobJson(dpmsTenantId, jobId, batchId);
                    var wasBlobUpdatedSuccessful = conversionServiceCommunicator.PostBlobUploadSuccessAsync(strBlobJson, strAuthenticationToken).Result;
                    if(wasBlobUpdatedSuccessful)
                    {
                        result = SUCCESS;
                    }
                    else
                    {
                        UtilitiesLogger.LogMessage("AddCreditCardTokens - Failed to upload blob upload status");    
                    }
                }
                else
                {
                    UtilitiesLogger.LogMessage("AddCreditCardTokens Failed");
                }
            }
            catch (LoggingPermissionsException ex)
            {
                MessageBox.Show(ex.Message);
                result = FAILURE;
            }

            // This runs on every normal return past the two early exits, which clear the list on
            // their own. As a result, tokens never carry over into the next batch once a transmit
            // returns.
            conversionTokens.Clear();
            return result;
        }
        /// <summary>
        /// Returns the service's job status number. It returns 6 instead when the token is empty,
        /// when a log write fails, or when the service reports -1; for example -1 becomes 6 and 3
        /// stays 3.
        /// </summary>
        public int GetConversionJobStatus([MarshalAs(UnmanagedType.LPStr)] string strLogFilePath, [MarshalAs(UnmanagedType.LPStr)] string strJobId,
                                      [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken)
        {
            int nStatus = 6;

            try
            {
                UtilitiesLogger.LogFilePath = strLogFilePath;
                UtilitiesLogger.LogMessage("GetConversionJobStatus entered");

                if (string.IsNullOrEmpty(strAuthenticationToken))
                {
                    UtilitiesLogger.LogMessage("GetConversionJobStatus - Authentication Token is Empty");
                    return nStatus;
                }

                var conversionServiceCommunicator = new EpaymentServiceCommunicator();
                nStatus = conversionServiceCommunicator.GetConversionJobStatusAsync(strJobId, strAuthenticationToken).Result;

                if (nStatus == -1) nStatus = 6;
                return nStatus;
            }
            catch (LoggingPermissionsException ex)
            {
                MessageBox.Show(ex.Message);
                return 6;
            }
        }

        /// <summary>
        /// On SUCCESS the three ref counters are overwritten from the service's file status. On
        /// FAILURE they keep the values the caller passed in.
        /// </summary>
        public int GetConversionFileStatus([MarshalAs(UnmanagedType.LPStr)] string strLogFilePath, [MarshalAs(UnmanagedType.LPStr)] string strJobId,
                                      [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken, ref int fileCount, ref int completedCount, ref int tokensCount)
        {
            try
            {
                UtilitiesLogger.LogFilePath = strLogFilePath;
                UtilitiesLogger.LogMessage("GetConversionFileStatus entered");

                if (string.IsNullOrEmpty(strAuthenticationToken))
                {
                    UtilitiesLogger.LogMessage("GetConversionFileStatus - Authentication Token is Empty");
                    return FAILURE;
                }

                var conversionServiceCommunicator = new EpaymentServiceCommunicator();
                var fileStatus = conversionServiceCommunicator.GetConversionFilesStatusAsync(strJobId, strAuthenticationToken).Result;

                if (fileStatus != null)
                {
                    fileCount = fileStatus.fileCount;
                    completedCount = fileStatus.completedCount;
                    tokensCount = fileStatus.tokenCount;
                    return SUCCESS;
                }

                return FAILURE;
            }
            catch (LoggingPermissionsException ex)
            {
                MessageBox.Show(ex.Message);
                return FAILURE;
            }
        }
        /// <summary>
        /// Returns the service's last step for the tenant, or -1 for an empty token or a log write
        /// failure. isV1Conversion is passed unchanged to the service call.
        /// </summary>
        public int GetConversionLastStep(
                [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath,
                [MarshalAs(UnmanagedType.LPStr)] string strDpmsTenantId,
                [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken,
                [MarshalAs(UnmanagedType.VariantBool)] bool isV1Conversion)
        {
            int nLastStep = -1;

            try
            {
                UtilitiesLogger.LogFilePath = strLogFilePath;
                UtilitiesLogger.LogMessage("GetConversionLastStep entered");

                if (string.IsNullOrEmpty(strAuthenticationToken))
                {
                    UtilitiesLogger.LogMessage("GetConversionLastStep - Authentication Token is Empty");
                    return nLastStep;
                }

                var conversionServiceCommunicator = new EpaymentServiceCommunicator();
                nLastStep = conversionServiceCommunicator.GetConversionLastStepAsync(strDpmsTenantId, strAuthenticationToken, isV1Conversion).Result;

                return nLastStep;
            }
            catch (LoggingPermissionsException ex)
            {
                MessageBox.Show(ex.Message);
                return -1;
            }

        }

        /// <summary>
        /// Returns the job id text from the service, or an empty string when the token is empty or
        /// logging fails. The return attribute marshals the result to the caller as an ANSI string.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPStr)]
        public string GetConversionTenantJobId(
                [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath,
                [MarshalAs(UnmanagedType.LPStr)] string strDpmsTenantId,
                [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken)
        {
            string tenantJobId = string.Empty;

            try
            {
                UtilitiesLogger.LogFilePath = strLogFilePath;
                UtilitiesLogger.LogMessage("GetConversionTenantJobId entered");

                if (string.IsNullOrEmpty(strAuthenticationToken))
                {
                    UtilitiesLogger.LogMessage("GetConversionTenantJobId - Authentication Token is Empty");
                    return tenantJobId;
                }

                var conversionServiceCommunicator = new EpaymentServiceCommunicator();
                tenantJobId = conversionServiceCommunicator.GetConversionJobIdAsync(strDpmsTenantId, strAuthenticationToken).Result;
            }
            catch (LoggingPermissionsException ex)
            {
                MessageBox.Show(ex.Message);
                tenantJobId = string.Empty;
            }

            return tenantJobId;
        }

        /// <summary>
        /// For a V1 conversion with no last step yet (-1), a conversion batch is started first, and
        /// a Guid.Empty batch id means that start failed. Right after that start, step 0 succeeds
        /// without a PUT; otherwise only positive steps are PUT. For example: V1 with service -1
        /// and step 0 starts a batch and returns SUCCESS. Non-V1 with step 0 returns FAILURE, as
        /// does V1 with service 2 and step 0. Any mode with step 3 returns SUCCESS if the PUT
        /// succeeds.
        /// </summary>
        public int SetConversionLastStep([MarshalAs(UnmanagedType.LPStr)] string strLogFilePath, [MarshalAs(UnmanagedType.LPStr)] string strDpmsTenantId,
                                         int nLastStep, [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken, 
                                        [MarshalAs(UnmanagedType.VariantBool)] bool isV1Conversion)
        {
            try
            {
                UtilitiesLogger.LogFilePath = strLogFilePath;
                UtilitiesLogger.LogMessage("SetConversionLastStep entered");

                if (string.IsNullOrEmpty(strAuthenticationToken))
                {
                    UtilitiesLogger.LogMessage("SetConversionLastStep - Authentication Token is Empty");
                    return FAILURE;
                }

                var conversionServiceCommunicator = new EpaymentServiceCommunicator();

                if (isV1Conversion)
                {
                    var lastStepInConversion = conversionServiceCommunicator.GetConversionLastStepAsync(strDpmsTenantId, strAuthenticationToken, isV1Conversion).Result;
                    if (lastStepInConversion == -1)
                    {
                        var conversionBatchId = conversionServiceCommunicator.PostConversionBatchStartAsync(
                        strDpmsTenantId, strAuthenticationToken).Result;

                        if (conversionBatchId == Guid.Empty)
                        {
                            UtilitiesLogger.LogMessage("SetConversionLastStep - PutConversionLastStep failed, Step: " + nLastStep);
                            return FAILURE;
                        }
                        if (nLastStep == 0)
                        {
                            return SUCCESS;
                        }
                    }
                }

                if (nLastStep > 0)
                {
                    var wasLastStepSet = conversionServiceCommunicator.PutConversionLastStepAsync(strDpmsTenantId, nLastStep, strAuthenticationToken, isV1Conversion).Result;
                    if (wasLastStepSet)
                        return SUCCESS;
                    else
                    {
                        UtilitiesLogger.LogMessage("SetConversionLastStep - PutConversionLastStep failed, Step: " + nLastStep);
                    }
                }

                return FAILURE;
            }
            catch (LoggingPermissionsException ex)
            {
                MessageBox.Show(ex.Message);
                return FAILURE;
            }
        }

        /// <summary>
        /// Sends the user name and password to the service and returns the token string it gets
        /// back. An empty string means no token was obtained, and the other methods will not call
        /// the service with an empty token.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPStr)]
        public string GetAuthenticationToken([MarshalAs(UnmanagedType.LPStr)] string strUsername, [MarshalAs(UnmanagedType.LPStr)] string strPassword, [MarshalAs(UnmanagedType.LPStr)] string strLogFilePath)
        {
            var response = string.Empty;
            try
            {

                UtilitiesLogger.LogFilePath = strLogFilePath;
                UtilitiesLogger.LogMessage("GetAuthenticationToken entered");

                var conversionServiceCommunicator = new EpaymentServiceCommunicator();
                var authInfo = new AuthenticationInfo();
                authInfo.Password = strPassword;
                authInfo.Username = strUsername;

                response = conversionServiceCommunicator.PostAuthenticationTokenAsync(authInfo).Result;

                if (string.IsNullOrEmpty(response))
                {
                    UtilitiesLogger.LogMessage("GetAuthenticationToken failed for user: " + strUsername);
                }
                
            }
            catch (LoggingPermissionsException ex)
            {
                MessageBox.Show(ex.Message);
                response = string.Empty;
            }
            return response;
        }

        /// <summary>
        /// Copies into tokenArray only the converted tokens whose dpmsTokenId does not parse as a
        /// Guid, storing that id as linkedTransId. The array is sized to the full list, so
        /// tokensCount, not the array length, says how many leading entries are filled; the rest
        /// stay default. For example, three tokens with one Guid-shaped id give an array of length
        /// 3 and tokensCount 2. A null list returns FAILURE and an empty one returns SUCCESS, both
        /// with tokensCount 0.
        /// </summary>
        public int GetConvertedCcTokens([MarshalAs(UnmanagedType.LPStr)] string strLogFilePath, [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken, 
                                       ref ConvertedCcTokensStruct[] tokenArray, ref int tokensCount)
        {
            try
            {
                UtilitiesLogger.LogFilePath = strLogFilePath;

                if (string.IsNullOrEmpty(strAuthenticationToken))
                {
                    UtilitiesLogger.LogMessage("GetConvertedCcTokens - Authentication Token is Empty");
                    tokensCount = 0;
                    return FAILURE;
                }

                var conversionServiceCommunicator = new EpaymentServiceCommunicator();
                var ccTokensList = conversionServiceCommunicator.GetConvertedCcTokensListAsync(strAuthenticationToken).Result;

                if (ccTokensList == null)
                {
                    UtilitiesLogger.LogMessage("GetConvertedCcTokens - null tokens returned from the service");
                    tokensCount = 0;
                }
                else if (ccTokensList.Count == 0)
                {
                    UtilitiesLogger.LogMessage("GetConvertedCcTokens - no tokens returned from the service");
                    tokensCount = 0;
                    return SUCCESS;
                }
                else
                {
                    int i = 0;
                    tokenArray = new ConvertedCcTokensStruct[ccTokensList.Count];

                    foreach (var cc in ccTokensList)
                    {
                        var parsedTokenId = new Guid();
                        if (!Guid.TryParse(cc.dpmsTokenId, out parsedTokenId))
                        {
                            tokenArray[i] = new ConvertedCcTokensStruct();
                            tokenArray[i].linkedTransId = cc.dpmsTokenId;
                            i++;
                        }
                    }
                    tokensCount = i;

                    UtilitiesLogger.LogMessage($"GetConvertedCcTokens - {tokensCount} tokens returned from the service");
                    return SUCCESS;
                }

                return FAILURE;
            }
            catch (LoggingPermissionsException ex)
            {
                MessageBox.Show(ex.Message);
                return FAILURE;
            }
        }

        /// <summary>
        /// Copies every converted ACH token into tokenArray, so tokensCount equals the list length.
        /// An empty list gives a zero-length array, tokensCount 0 and SUCCESS. A null list returns
        /// FAILURE with tokensCount 0 and leaves tokenArray untouched.
        /// </summary>
        public int GetConvertedAchTokens([MarshalAs(UnmanagedType.LPStr)] string strLogFilePath, [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken, 
                                         ref ConvertedAchTokensStruct[] tokenArray, ref int tokensCount)
        {
            try
            {
                UtilitiesLogger.LogFilePath = strLogFilePath;

                if (string.IsNullOrEmpty(strAuthenticationToken))
                {
                    UtilitiesLogger.LogMessage("GetConvertedAchTokens - Authentication Token is Empty");
                    tokensCount = 0;
                    return FAILURE;
                }

                var conversionServiceCommunicator = new EpaymentServiceCommunicator();
                var achTokensList = conversionServiceCommunicator.GetConvertedAchTokensListAsync(strAuthenticationToken).Result;

                if (achTokensList == null)
                {
                    UtilitiesLogger.LogMessage("GetConvertedAchTokens - null tokens returned from the service");
                    tokensCount = 0;
                }
                else 
                {
                    int i = 0;
                    tokenArray = new ConvertedAchTokensStruct[achTokensList.Count];

                    foreach (var ach in achTokensList)
                    {
                        tokenArray[i] = new ConvertedAchTokensStruct
                        {
                            accountHolderName = ach.achAccountName,
                            accountNumber = ach.achAccountNumber,
                            dpmsGuarantorId = ach.dpmsGuarantorId,
                            tokenId = ach.dpmsTokenId
                        };
                        i++;
                    }
                    tokensCount = tokenArray.Count();

                    UtilitiesLogger.LogMessage($"GetConvertedAchTokens - {tokensCount} tokens returned from the service");
                    return SUCCESS;
                }

                return FAILURE;
            }
            catch (LoggingPermissionsException ex)
            {
                MessageBox.Show(ex.Message);
                return FAILURE;
            }
        }

        /// <summary>
        /// Returns FAILURE (0) on an empty token, an empty tenant or merchant id, a null response
        /// or a log write failure. Otherwise it returns the response's MerchantId in place of
        /// SUCCESS, so the caller reads 0 as failure and any other value as the merchant id.
        /// bCheckAchCredientals is passed on to the service call.
        /// </summary>
        public int GetMerchantInfo([MarshalAs(UnmanagedType.LPStr)] string strLogFilePath,
                                   [MarshalAs(UnmanagedType.LPStr)] string strAuthenticationToken, 
                                   [MarshalAs(UnmanagedType.LPStr)] string strDpmsTenantId,
                                   [MarshalAs(UnmanagedType.LPStr)] string strDpmsMerchantId,
                                   [MarshalAs(UnmanagedType.VariantBool)] bool bCheckAchCredientals)
        {
            try
            {
                UtilitiesLogger.LogFilePath = strLogFilePath;

                if (string.IsNullOrEmpty(strAuthenticationToken))
                {
                    UtilitiesLogger.LogMessage("GetMerchantInfo - Authentication Token is Empty");
                    return FAILURE;
                }

                if (string.IsNullOrEmpty(strDpmsTenantId) || string.IsNullOrEmpty(strDpmsMerchantId))
                {
                    UtilitiesLogger.LogMessage("GetMerchantInfo - Authentication Token is Empty");
                    return FAILURE;
                }

                UtilitiesLogger.LogMessage($"\tEpaymentsBELSAZOConversionUtilites::GetMerchantIdInfo - checkAchCredientals - {(bCheckAchCredientals ? "true" : "false")}\n");
                var conversionServiceCommunicator = new EpaymentServiceCommunicator();
                var merchantResponseModel = conversionServiceCommunicator.GetDpmsMerchantInfoAsync(strDpmsMerchantId,
                                                           strDpmsTenantId, strAuthenticationToken, bCheckAchCredientals).Result;

                if (merchantResponseModel == null)
                {
                    UtilitiesLogger.LogMessage("GetMerchantInfo Failed");
                    return FAILURE;
                }

                return merchantResponseModel.MerchantId;
            }
            catch (LoggingPermissionsException ex)
            {
                MessageBox.Show(ex.Message);
                return FAILURE;
            }
        }

        #endregion
    }
}
