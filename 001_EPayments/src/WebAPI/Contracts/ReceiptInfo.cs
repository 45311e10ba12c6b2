/*
 * Declares ReceiptInfo with a single integer property.
 */
namespace EPayments.WebAPI.Contracts
{
    public class ReceiptInfo
    {
        public int MyProperty { get; set; }
    }
}
