/*
 * Holds plain property-bag models for requests to and replies from the conversion service, with no
 * behavior of their own. Several reply models pair an HttpStatusCode ResponseCode with their
 * payload, so a caller can check the status and the data from one object. Job identifiers appear
 * as Guid in some models and as string in others, so values moving between them need conversion.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace EpaymentsConversionClient.DataModels.ConversionServiceDataModels
{
    public class V1ConversionJobModel
    {
        /// <summary>
        /// Left unset, ResponseCode holds 0, which matches no named HttpStatusCode member.
        /// </summary>
        public HttpStatusCode ResponseCode { get; set; }
        public int LastStep { get; set; }
        public string DpmsTenantId { get; set; }
        public int BatchId { get; set; }
        public Guid JobId { get; set; }
    }


    public class ConversionJobStatusJson
    {
        public System.Net.HttpStatusCode ResponseCode { get; set; }

        public Guid jobId { get; set; }

        public int status { get; set; }

        /// <summary>
        /// With no initializer, tokens is null until assigned, so check it before iterating.
        /// </summary>
        public IList<ConversionJobJson> tokens { get; set; }

    }

    /// <summary>
    /// Its three counts line up with the fileCount, completedCount and tokensCount ref parameters
    /// of GetConversionFileStatus, though here the last one is named ccTokensCount.
    /// </summary>
    public class ConversionFileStatusJson
    {
        public System.Net.HttpStatusCode ResponseCode { get; set; }

        public int fileCount { get; set; }

        public int completedCount { get; set; }

        public int ccTokensCount { get; set; }
    }



    public class ConversionJobJson
    {
        public int lastStep { get; set; }

        public int ccount { get; set; }
    }


    public class TenantLastStepModel
    {
        public HttpStatusCode ResponseCode { get; set; }

        public int LastStep { get; set; }
    }

    public class BlobUrlJson
    {
        public HttpStatusCode ResponseCode { get; set; }

        /// <summary>
        /// jobId is a string here, while V1ConversionJobModel and CreateMerchantJson use Guid.
        /// </summary>
        public string jobId { get; set; }
        public int batchId { get; set; }
        public string dpmsTenantId { get; set; }
    }

    public class BlobUrlModel
    {
        public HttpStatusCode ResponseCode { get; set; }

        public string FileUploadUrl { get; set; }
        public string JobId { get; set; }
        public string fileName { get; set; }
    }

    public class CreateMerchantJson
    {
        public string DpmsTenantId { get; set; }
        public int BatchId { get; set; }
        public Guid JobId { get; set; }
    }

    public class CcTokensListJsonData
    {
        /// <summary>
        /// As with ConversionJobStatusJson.tokens, this list defaults to null.
        /// </summary>
        public IList<CcTokenJsonData> tokens { get; set; }

    }

    public class AchTokensListJsonData
    {
        public IList<AchTokenJsonData> tokens { get; set; }

    }

    public class CcTokenJsonData
    {
        public string accountNumber { get; set; }
        public string expirationDate { get; set; }
        public string cardHolderName { get; set; }
        public string dpmsGuarantorId { get; set; }
        public string dpmsTokenId { get; set; }
        public string merchantId { get; set; }
        public string accountType { get; set; }
        public string tokenId { get; set; }
    }

    public class AchTokenJsonData
    {
        public string dpmsGuarantorId { get; set; }
        public string dpmsTokenId { get; set; }
        public string merchantId { get; set; }
        public string accountType { get; set; }
        public string achRoutingNumber { get; set; }
        public string achBankAccountType { get; set; }
        public string achAccountName { get; set; }
        public string achAccountNumber { get; set; }
        public string tokenId { get; set; }
    }


    /// <summary>
    /// Unlike the token request models above, this class uses PascalCase property names.
    /// </summary>
    public class TokenResponseJson
    {
        public string TokenId { get; set; }
        public string ExternalToken { get; set; }
        public string DpmsGuarantorId { get; set; }
        public string CardholderName { get; set; }
        public string LastFourAccount { get; set; }
        public string ExpirationDate { get; set; }
        public string DpmsTokenId { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string CardType { get; set; }
    }

    public class ConvertedCcTokenData
    {
        public string dpmsTokenId { get; set; }
    }

    /// <summary>
    /// Holds the same three counts as ConversionFileStatusJson, but without ResponseCode and with
    /// the token count named tokenCount.
    /// </summary>
    public class ConversionFileStatusData
    {
        public int fileCount { get; set; }

        public int completedCount { get; set; }

        public int tokenCount { get; set; }
    }
}
