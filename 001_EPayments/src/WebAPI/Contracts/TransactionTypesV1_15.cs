/*
 * Names V1 history sale and undo kinds; sale values are fixed at 0 to 4, undo values default to 0
 * to 2.
 */
namespace EPayments.WebAPI.Contracts
{
    public enum EpaymentsV1SaleType
    {
        SaleCCHistory = 0,
        SaleAchHistory = 1,
        CaptureACHHistory = 2,
        CaptureCCHistory = 3,
        PaymentPlanHistory = 4
    }

    public enum EpaymentsV1UndoType
    {
        RefundCCHistory,
        ReversalCCHistory,
        VoidCCHistory
    }
}
