/*
 * Declares TransactionInfo, a class with no members.
 */
namespace EPayments.WebAPI.Contracts
{
    public class TransactionInfo
    {
    }
}
