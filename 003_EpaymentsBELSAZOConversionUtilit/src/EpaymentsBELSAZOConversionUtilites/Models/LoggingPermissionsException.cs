using System;

namespace EpaymentsBELSAZOConversionUtilites.Models
{
    /// <summary>
    /// Its own type, so callers can catch it apart from other errors.
    /// </summary>
    public class LoggingPermissionsException : Exception
    {
        public LoggingPermissionsException() { }
        public LoggingPermissionsException(string s) : base(s) { }
        /// <summary>
        /// Keeps the underlying failure as InnerException.
        /// </summary>
        public LoggingPermissionsException(string message, Exception inner) : base(message, inner) { }
    }
}
