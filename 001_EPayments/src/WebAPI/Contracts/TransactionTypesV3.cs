/*
 * Defines the V3 transaction and undo kinds whose member names TransactionTypes compares as
 * strings, so renaming a member changes which strings its predicates accept.
 */
namespace EPayments.WebAPI.Contracts
{
    public enum TransactionType
    {
        Unknown,
        SaleCC,
        SaleCCQuiet,
        UndoCC,
        SaleUseLastCC,
        SaleManualCC,
        SaleManualACH,
        UndoACH,
        CaptureCC,
        CaptureCCManually,
        CaptureACHManually,
        PaymentPlanCC,
        PaymentPlanCCNoPartial,
        PaymentPlanACH,
        SaleCCHistory,
        SaleAchHistory,
        RefundCCHistory,
        ReversalCCHistory,
        VoidCCHistory,
        CaptureCCHistory,
        PaymentPlanHistory,
        GetCCToken,
        GetCCInfo,
        GetACHToken,
        UndoCCRejectSignature,
        PaymentRequestCC
    }

    public enum EpaymentUndoType
    {
        /// <summary>
        /// Starts at 1, so default(EpaymentUndoType) is 0, which names no member.
        /// </summary>
        VoidCC = 1,
        RefundCC,
        RefundCCToVault,
        VoidCCRejectSignature
    }
}
