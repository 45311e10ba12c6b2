/*
 * Plain property-only models passed between the conversion client and its web service: last-step
 * records, HTTP status results, login credentials and replies, and merchant details. They carry
 * data only and hold no logic.
 */
using Newtonsoft.Json;
using System;
using System.Net;

namespace EpaymentsConversionClient.DataModels.ConversionServiceDataModels
{
    public class LastStepDataModel
    {
        public string DpmsTenantId { get; set; }
        public int LastStep { get; set; }
        public int BatchId { get; set; }
        public Guid JobId { get; set; }
    }

    public class ServiceResponse
    {
        public HttpStatusCode statusCode { get; set; }
    }

    public class AuthenticationInfo
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// GetMerchantInfo checks this model only for null, not by ResponseCode, and returns its
    /// MerchantId as the method's result.
    /// </summary>
    public class MerchantResponseModel
    {
        public Int32 MerchantId { get; set; }
        public string AccountCredentials { get; set; }
        public string DpmsTenantId { get; set; }
        public string DpmsTenantDescription { get; set; }
        public string DpmsMerchantId { get; set; }
        public string DpmsMerchantName { get; set; }
        public string ExternalMerchantId { get; set; }
        public string LocationId { get; set; }
        public HttpStatusCode ResponseCode { get; set; }
    }

    public class AuthenticationDataJson
    {
        public string username { get; set; }
        public string password { get; set; }
        public string sender { get; set; }
    }

    public class AuthenticationResponse
    {
        public string Token { get; set; }
    }
}
