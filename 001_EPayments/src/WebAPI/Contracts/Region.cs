/*
 * Region codes where US is 0, CA is 1 and GB is set to 4.
 */
namespace EPayments.WebAPI.Contracts
{
    public enum Region
    {
        US,
        CA,
        GB = 4,
    }
}
