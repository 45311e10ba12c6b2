/*
 * log4net appender that sends each non-empty log message, trimmed and tagged with its level name,
 * to the payments web service through PostLogMessage. A message is sent only when PaymentsClient's
 * UserName or Password is non-empty. A new web client is created for every event, and any failure
 * while sending is written as Fatal to a separate logger named "WebServicLogAppender".
 */
using EPayments.WebAPI.Contracts;
using log4net;
using log4net.Appender;
using log4net.Core;
using Microsoft.IdentityModel.Tokens;
using System;

namespace EPaymentsBELSAZOClient.Utilities
{
    public class WebServicLogAppender : AppenderSkeleton
    {
        private static readonly ILog logger = LogManager.GetLogger("WebServicLogAppender");
        protected override void Append(LoggingEvent loggingEvent)
        {

            PaymentsWebClient client = PaymentsWebClient.CreateInstance();

            try
            {
                var message = loggingEvent.RenderedMessage;
                if (!string.IsNullOrEmpty(message))
                {
                    if (!PaymentsClient.UserName.IsNullOrEmpty() || !PaymentsClient.Password.IsNullOrEmpty())
                    {
                        message = message.Trim();
                        var msg = new ClientLogMessage();
                        msg.Message = message;
                        msg.Level = loggingEvent.Level.Name;
                        client.PostLogMessage(msg);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Fatal(ex);
            }
        }
    }
}
