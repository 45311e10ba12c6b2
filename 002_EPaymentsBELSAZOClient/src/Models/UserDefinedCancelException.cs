using System;

namespace EPaymentsBELSAZOClient.Models
{
    public class UserDefinedCancelException : Exception
    {
        public UserDefinedCancelException(string s) : base(s)
        {
        }
    }
}
