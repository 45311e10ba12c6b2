/*
 * Response shapes for transaction results. TransactionResponse pairs a source server string with a
 * list of ResultsData. Each ResultsData holds one result's response, card or account, token and
 * amount fields as strings, a success flag and optional partial-payment details.
 * ExtendedTransactionResponse reuses all of that and adds the transaction type.
 */
using EPayments.WebAPI.Contracts;
using System.Collections.Generic;

namespace EPayments.WebAPI.Contracts
{
    public class TransactionResponse
    {
        public string SourceServer { get; set; }
        public List<ResultsData> Responses { get; set; }
    }

    /// <summary>
    /// Inherits every ResultsData field; its type is a plain string, unlike the TransactionType
    /// enum on PostTransactionResult.
    /// </summary>
    public class ExtendedTransactionResponse: ResultsData
    {
        public string TransactionType { get; set; }
    }

    public class PartialPaymentResult
    {
        public string PartialPaymentId { get; set; }
        public string PartialPaymentBalance { get; set; }
        public string AmountAuthorized { get; set; }
    }

    /// <summary>
    /// Every value, the percentage included, is a string, so arithmetic needs parsing first.
    /// </summary>
    public class SurchargeResult
    {
        public string SurchargeId { get; set; }
        public string PercentRequested { get; set; }
        public string AmountRequested { get; set; }
        public string AmountAuthorized { get; set; }
    }
    /// <summary>
    /// IsSuccessful is a bool and defaults to false when a response never sets it.
    /// </summary>
    public class ResultsData
    {
        public string LanterixTransactionId { get; set; }
        public string Response { get; set; }
        public string ResponseText { get; set; }
        public string AuthCode { get; set; }
        public string TransactionId { get; set; }
        public string OrderId { get; set; }
        public string ResponseCode { get; set; }
        public string ExternalToken { get; set; }
        public string CardHolder { get; set; }
        public string AccountNumber { get; set; }
        public string CardNumber { get; set; }
        public string ExpirationDate { get; set; }
        public string Amount { get; set; }
        public string Vendor { get; set; }
        public string DpmsTokenId { get; set; }
        public string CountryCode { get; set; }
        public string Language { get; set; }
        public string Signature { get; set; }
        public bool IsSuccessful { get; set; }
        public string SurchargeAmount { get; set; }
        public PartialPaymentResult PartialPayment { get; set; }
    }
}
