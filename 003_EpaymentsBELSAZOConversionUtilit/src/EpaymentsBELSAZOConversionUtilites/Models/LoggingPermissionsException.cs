/*
 * Custom exception type whose three constructors pass an optional message and inner exception
 * straight to Exception.
 */
using System;

namespace EpaymentsBELSAZOConversionUtilites.Models
{
    public class LoggingPermissionsException : Exception
    {
        public LoggingPermissionsException() { }
        public LoggingPermissionsException(string message) : base(message) { }
        public LoggingPermissionsException(string message, Exception inner) : base(message, inner) { }
    }
}
