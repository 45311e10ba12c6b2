/*
 * Two enums, account kinds and bank account kinds, whose members map to lowercase wire strings
 * such as "cc" and "checking" through EnumMember attributes.
 */
using System.Runtime.Serialization;

namespace EPayments.Contracts.Payments.V1ToV3Conversion
{
    public enum AccountType
    {
        [EnumMember(Value = "cc")] CC,
        [EnumMember(Value = "ach")] ACH
    }

    public enum AchBankAccountType
    {
        [EnumMember(Value = "checking")] Checking,
        [EnumMember(Value = "savings")] Savings
    }
}
