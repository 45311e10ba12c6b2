/*
 * Holds the outcome of posting one transaction: its V3 TransactionType enum value, the response
 * status, code and text, card or account details, tokens, amounts and optional partial-payment and
 * undo details. UndoTransactionInfo records the undo's type, its amount, a tenant id, and both the
 * original and the new transaction ids.
 */
using EPayments.WebAPI.Contracts;
using System;

namespace EPayments.WebAPI.Contracts
{
    public class PostTransactionResult
    {
        public TransactionType TransactionType { get; set; }
        /// <summary>
        /// Nullable, so a result can exist with no identifier assigned; ResultsData carries the
        /// same id as a string instead.
        /// </summary>
        public Guid? LanterixTransactionId { get; set; }
        public string ResponseStatus { get; set; }
        /// <summary>
        /// An int here, while ResultsData keeps ResponseCode as a string.
        /// </summary>
        public int ResponseCode { get; set; }
        public string ResponseText { get; set; }
        public string AuthCode { get; set; }
        public string TransactionId { get; set; }
        public string ExternalTokenId { get; set; }
        public string OrderId { get; set; }
        public string CardHolder { get; set; }
        public string AccountNumber { get; set; }
        public string CardNumber { get; set; }
        public string ExpirationDate { get; set; }
        public string Amount { get; set; }
        public string CardType { get; set; }
        public string DpmsTokenId { get; set; }
        public string CountryCode { get; set; }
        public string Language { get; set; }
        public string Signature { get; set; }
        public string SurchargeAmount { get; set; }
        public PartialPaymentResult PartialPayment { get; set; }
        public UndoTransactionInfo UndoTransactionInfo { get; set; }
    }

    public class UndoTransactionInfo
    {
        public string UndoTransactionType { get; set; }
        /// <summary>
        /// Nullable decimal, unlike the string amount fields, so an absent undo amount is null
        /// rather than empty.
        /// </summary>
        public decimal? UndoAmount { get; set; }
        public string DpmsTenantId { get; set; }
        public string OriginalDpmsTransactionId { get; set; }
        public string DpmsTransactionId { get; set; }
    }
}
