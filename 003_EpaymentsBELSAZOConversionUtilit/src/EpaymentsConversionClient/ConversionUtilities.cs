/*
 * Provides static helpers for the conversion client. Two of them read settings from the executing
 * assembly's own .config file: the TLS protocol and the retry count. The other three use
 * Newtonsoft.Json to build request bodies for a staged token batch, a blob upload notice and a
 * create-merchant request. TransmitBatchToService uses BuildTokensJson and BuildBlobJson for its
 * upload and completion calls.
 */
using EpaymentsConversionClient.ConversionDataStructs;
using EpaymentsConversionClient.DataModels.ConversionServiceDataModels;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace EpaymentsConversionClient
{
    public class ConversionUtilities
    {
        const string CC = "Cc";
        const string ACH = "Ach";

        /// <summary>
        /// Sets the process-wide ServicePointManager protocol, which every later connection in the
        /// process uses. The securityProtocolType key must exist, because its Value is read
        /// directly. An empty value keeps Tls12, while any name or number that Enum.TryParse
        /// accepts, such as Tls11, replaces it.
        /// </summary>
        public static void SetTlsVersion()
        {
            var version = SecurityProtocolType.Tls12;
            var tlsConfigSetting = ConfigurationManager.OpenExeConfiguration(
                Assembly.GetExecutingAssembly().Location).AppSettings.Settings["securityProtocolType"].Value;

            if (!String.IsNullOrEmpty(tlsConfigSetting) &&
                Enum.TryParse(tlsConfigSetting, out SecurityProtocolType tlsVersion))
            {
                version = tlsVersion;
            }
            ServicePointManager.SecurityProtocol = version;
        }

        /// <summary>
        /// Returns 3 when maxNumberOfRetries is empty and otherwise its integer value; for example
        /// "5" gives 5. The key must exist, and a non-numeric value makes Convert.ToInt32 throw
        /// FormatException.
        /// </summary>
        public static int GetMaxNumberOfRetries()
        {
            int maxRetries = 3;
            var retrySetting = ConfigurationManager.OpenExeConfiguration(
                Assembly.GetExecutingAssembly().Location).AppSettings.Settings["maxNumberOfRetries"].Value;

            if (!string.IsNullOrEmpty(retrySetting))
            {
                maxRetries = Convert.ToInt32(retrySetting);
            }

            return maxRetries;
        }

        /// <summary>
        /// Builds the conversion CC/ACH token to validate/PUT the converted CC/ACH tokens to the DB
        /// </summary>
        /// <param name="tokensData">list of tokens</param>
        /// <returns>json CC/ACH token string</returns>
        public static string BuildTokensJson(List<TokenStructComModel> tokensData)
        {
            var jsonString = "";

            // The first token's AccountType alone picks the format for the whole list. A value
            // equal to "Cc" gives the card shape and any other value gives the ACH shape. An empty
            // list throws on this index.
            if (tokensData[0].AccountType.CompareTo(CC) == 0)
            {
                var ccTokensJsonList = new CcTokensListJsonData();
                var ccTokenList = new List<CcTokenJsonData>();

                foreach (var token in tokensData)
                {
                    // The card shape leaves out RoutingNumber and BankAccountType, and the ACH
                    // shape below leaves out ExpirationDate.
                    var ccToken = new CcTokenJsonData
                    {
                        cardHolderName = token.AccountHolderName,
                        expirationDate = token.ExpirationDate,
                        accountNumber = token.AcountNumber,
                        dpmsGuarantorId = token.DpmsGuarantorId,
                        dpmsTokenId = token.DpmsTokenId,
                        merchantId = token.MerchantId,
                        accountType = token.AccountType,
                        tokenId = ""
                    };

                    ccTokenList.Add(ccToken);
                }

                ccTokensJsonList.tokens = ccTokenList;
                jsonString = JsonConvert.SerializeObject(ccTokensJsonList);
            }
            else
            {
                var achTokensJsonList = new AchTokensListJsonData();
                var achTokenList = new List<AchTokenJsonData>();

                foreach (var token in tokensData)
                {
                    var achToken = new AchTokenJsonData
                    {
                        achAccountName = token.AccountHolderName,
                        achAccountNumber = token.AcountNumber,
                        achRoutingNumber = token.RoutingNumber,
                        achBankAccountType = token.BankAccountType,
                        dpmsGuarantorId = token.DpmsGuarantorId,
                        dpmsTokenId = token.DpmsTokenId,
                        merchantId = token.MerchantId,
                        accountType = token.AccountType,
                        tokenId = ""
                    };

                    achTokenList.Add(achToken);
                }

                achTokensJsonList.tokens = achTokenList;
                jsonString = JsonConvert.SerializeObject(achTokensJsonList);
            }

            return jsonString;
        }

        /// <summary>
        /// Builds BlobJson
        /// </summary>
        /// <param name="strDpmsTenantId"></param>
        /// <param name="strJobId"></param>
        /// <param name="batchId"></param>
        /// <returns> BlobJson string</returns>
        public static string BuildBlobJson(string strDpmsTenantId, string strJobId, int batchId)
        {
            var blobJson = new BlobUrlJson
            {
                dpmsTenantId = strDpmsTenantId,
                jobId = strJobId,
                batchId = batchId
            };

            return JsonConvert.SerializeObject(blobJson);
        }

        /// <summary>
        /// Builds Create Merchant Json
        /// </summary>
        /// <param name="strDpmsTenantId"></param>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public static string BuildCreateMerchantJson(string strDpmsTenantId, Guid jobId)
        {
            // BatchId is always written as 1, whatever the caller passes in.
            var createMerchantJson = new CreateMerchantJson
            {
                DpmsTenantId = strDpmsTenantId,
                BatchId = 1,
                JobId = jobId
            };

            return JsonConvert.SerializeObject(createMerchantJson);
        }
    }
}
