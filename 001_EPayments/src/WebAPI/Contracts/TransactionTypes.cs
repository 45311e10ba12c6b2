/*
 * Classifies transaction type strings by exact, case-sensitive membership in fixed arrays built
 * from TransactionType and EpaymentUndoType member names. Callers pass the name, so "SaleCC"
 * matches but "salecc" or a number does not. Private arrays back the Is* predicates; public arrays
 * expose some of them plus the combined SaleTypes, UndoTypes and SaleAndUndoTypes. Static
 * initializers run in textual order, so the combined arrays must stay below the arrays they read.
 */
using System.Linq;

namespace EPayments.WebAPI.Contracts
{
    public static class TransactionTypes
    {
        /// <summary>
        /// Mixes names from both enums; only names are compared, so UndoCC and VoidCC match alike.
        /// </summary>
        private static readonly string[] _undoTransactionTypes = new[]
        {
            TransactionType.UndoCC.ToString(),
            TransactionType.UndoACH.ToString(),
            TransactionType.UndoCCRejectSignature.ToString(),
            EpaymentUndoType.VoidCC.ToString(),
            EpaymentUndoType.RefundCC.ToString(),
            EpaymentUndoType.RefundCCToVault.ToString(),
            EpaymentUndoType.VoidCCRejectSignature.ToString()
        };

        private static readonly string[] _paymentPlanTransactionTypes = new[]
        {
            TransactionType.PaymentPlanCC.ToString(),
            TransactionType.PaymentPlanCCNoPartial.ToString(),
            TransactionType.PaymentPlanACH.ToString()
        };

        private static readonly string[] _paymentPlanOrQuietTransactionTypes = new[]
        {
            TransactionType.PaymentPlanCC.ToString(),
            TransactionType.PaymentPlanCCNoPartial.ToString(),
            TransactionType.SaleCCQuiet.ToString(),
            TransactionType.PaymentPlanACH.ToString()
        };

        private static readonly string[] _cardTransactionTypes = new[]
        {
            TransactionType.SaleCC.ToString(),
            TransactionType.SaleUseLastCC.ToString(),
            TransactionType.SaleCCQuiet.ToString(),
            TransactionType.SaleManualCC.ToString()
        };

        /// <summary>
        /// CaptureCC is also in the capture set, so it counts as both card-present and capture.
        /// </summary>
        private static readonly string[] _cardPresentTransactionTypes = new[]
        {
            TransactionType.SaleCC.ToString(),
            TransactionType.CaptureCC.ToString()
        };

        /// <summary>
        /// Not only cards: PaymentPlanACH counts as tokenized, and PaymentRequestCC is the sole
        /// text-to-pay name.
        /// </summary>
        private static readonly string[] _tokenizedTransactionTypes = new[]
        {
            TransactionType.SaleUseLastCC.ToString(),
            TransactionType.PaymentPlanCC.ToString(),
            TransactionType.PaymentPlanCCNoPartial.ToString(),
            TransactionType.SaleCCQuiet.ToString(),
            TransactionType.PaymentPlanACH.ToString(),
            TransactionType.PaymentRequestCC.ToString(),
            
        };

        private static readonly string[] _captureTransactionTypes = new[]
        {
            TransactionType.CaptureCC.ToString(),
            TransactionType.CaptureCCManually.ToString(),
            TransactionType.CaptureCCHistory.ToString(),
            TransactionType.CaptureACHManually.ToString()
        };

        /// <summary>
        /// Wider than the public AchTransactionTypes; this set decides IsAchTransactionType and
        /// IsCardNotPresentTransactionType.
        /// </summary>
        private static readonly string[] _achTransactionTypes = new[]
        {
            TransactionType.SaleManualACH.ToString(),
            TransactionType.PaymentPlanACH.ToString(),
            TransactionType.SaleAchHistory.ToString(),
            TransactionType.UndoACH.ToString(),
            TransactionType.CaptureACHManually.ToString()
        };

        private static readonly string[] _textToPayTransactionTypes = new[]
        {
            TransactionType.PaymentRequestCC.ToString()
        };

        private static readonly string[] _printSaleReceiptTransactionTypes = new[]
{
            TransactionType.SaleCC.ToString(),
            TransactionType.SaleManualCC.ToString()
        };

        private static readonly string[] _printRefundReceiptTransactionTypes = new[]
        {
            EpaymentUndoType.RefundCC.ToString(),
        };

        private static readonly string[] _printVoidReceiptTransactionTypes = new[]
        {
            EpaymentUndoType.VoidCC.ToString(),
            EpaymentUndoType.VoidCCRejectSignature.ToString(),
        };

        /// <summary>
        /// These reuse the private array instances, so writing an element through a public field
        /// also changes the matching predicate; readonly guards only the reference.
        /// </summary>
        public static readonly string[] CardTransactionTypes = _cardTransactionTypes;
        public static readonly string[] PaymentPlanTransactionTypes = _paymentPlanTransactionTypes;
        public static readonly string[] TextToPayTransactionTypes = _textToPayTransactionTypes;

        /// <summary>
        /// Holds only SaleManualACH and PaymentPlanACH, so SaleAchHistory, UndoACH and
        /// CaptureACHManually stay out of SaleTypes.
        /// </summary>
        public static readonly string[] AchTransactionTypes =
        {
            TransactionType.SaleManualACH.ToString(),
            TransactionType.PaymentPlanACH.ToString()
        };

        /// <summary>
        /// Concatenates 4 card, 2 ACH, 3 payment-plan and 1 text-to-pay names, 10 in all;
        /// PaymentPlanACH appears twice, so Distinct leaves 9. Placed above its sources, it would
        /// read null arrays and Concat would throw during type initialization.
        /// </summary>
        public static readonly string[] SaleTypes = CardTransactionTypes
            .Concat(AchTransactionTypes)
            .Concat(PaymentPlanTransactionTypes)
            .Concat(TextToPayTransactionTypes)
            .Distinct()
            .ToArray();
        /// <summary>
        /// Only VoidCC and RefundCC, narrower than the set behind IsUndoTransactionType.
        /// </summary>
        public static readonly string[] UndoTypes =
        {
            EpaymentUndoType.VoidCC.ToString(),
            EpaymentUndoType.RefundCC.ToString()
        };

        /// <summary>
        /// 9 sale names plus 2 undo names give 11; none overlap, so no Distinct is needed.
        /// </summary>
        public static readonly string[] SaleAndUndoTypes = SaleTypes.Concat(UndoTypes).ToArray();

        /// <summary>
        /// Membership predicates like these return false for null or unmatched input.
        /// </summary>
        public static bool IsCardTransactionType(string transactionType) => _cardTransactionTypes.Any(t => t == transactionType);
        public static bool IsCaptureTransactionType(string transactionType) => _captureTransactionTypes.Any(t => t == transactionType);
        public static bool IsUndoTransactionType(string transactionType) => _undoTransactionTypes.Any(t => t == transactionType);

        /// <summary>
        /// Defined by exclusion: anything outside the undo and capture sets counts, so "Unknown",
        /// "GetCCToken", "SaleAchHistory" and null all return true.
        /// </summary>
        public static bool IsSaleTransactionType(string transactionType) => !IsUndoTransactionType(transactionType) && !IsCaptureTransactionType(transactionType);
        public static bool IsAchTransactionType(string transactionType) => _achTransactionTypes.Any(t => t == transactionType);
        public static bool IsPaymentPlan(string transactionType) => _paymentPlanTransactionTypes.Any(t => t == transactionType);
        public static bool IsPaymentPlanOrQuiet(string transactionType) => _paymentPlanOrQuietTransactionTypes.Any(t => t == transactionType);
        /// <summary>
        /// PaymentPlanCC returns false here although IsPaymentPlan returns true.
        /// </summary>
        public static bool IsPaymentPlanNoPartial(string transactionType) => transactionType == TransactionType.PaymentPlanCCNoPartial.ToString();
        public static bool IsCardPresentTransactionType(string transactionType) => _cardPresentTransactionTypes.Any(t => t == transactionType);
        /// <summary>
        /// Also by exclusion: "SaleManualCC" and null return true, while "SaleCC" and "UndoACH"
        /// return false.
        /// </summary>
        public static bool IsCardNotPresentTransactionType(string transactionType) => !_cardPresentTransactionTypes.Any(t => t == transactionType) && !_achTransactionTypes.Any(t => t == transactionType);
        public static bool IsTokenizedTransactionType(string transactionType) => _tokenizedTransactionTypes.Any(t => t == transactionType);

        public static bool IsPrintSaleReceiptTransactionType(string transactionType) => _printSaleReceiptTransactionTypes.Any(t => t == transactionType);
        /// <summary>
        /// Matches EpaymentUndoType names; RefundCCToVault returns false, only RefundCC returns
        /// true.
        /// </summary>
        public static bool IsPrintRefundReceiptTransactionType(string undoType) => _printRefundReceiptTransactionTypes.Any(t => t == undoType);
        public static bool IsPrintVoidReceiptTransactionType(string undoType) => _printVoidReceiptTransactionTypes.Any(t => t == undoType);
        public static bool IsTextToPayTransactionType(string transactionType) => _textToPayTransactionTypes.Any(t => t == transactionType);
    }
}
