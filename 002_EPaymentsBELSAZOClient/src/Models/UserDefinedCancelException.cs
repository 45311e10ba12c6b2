/*
 * Exception that only carries a caller-supplied message to its base Exception.
 */
using System;

namespace EPaymentsBELSAZOClient.Models
{
    public class UserDefinedCancelException : Exception
    {
        public UserDefinedCancelException(string message) : base(message)
        {
        }
    }
}
