/*
 * Payment request outcomes; Unknown is zero, so it is the default value.
 */
namespace EPayments.WebAPI.Contracts
{
    public enum PaymentRequestStatus
    {
        Unknown,
        Pending,
        Completed,
        Partial,
        Declined,
        OptOut,
        DpmsCancelled,
        LinkExpired
    }
}
