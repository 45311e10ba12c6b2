/*
 * Carries a client log entry as a message with a free-form level.
 */
namespace EPayments.WebAPI.Contracts
{
    public class ClientLogMessage
    {
        public string Message { get; set; }

        public string Level { get; set; }
    }
}
