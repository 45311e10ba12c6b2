/*
 * Event data carrying an error message, which only the constructor can set.
 */
using System;

namespace EPaymentsBELSAZOClient.Models
{
    class PaymentPlanErrorEventArgs : EventArgs
    {
        public string Message { get; private set; }
        public PaymentPlanErrorEventArgs(string message)
        {
            Message = message;
        }
    }
}
