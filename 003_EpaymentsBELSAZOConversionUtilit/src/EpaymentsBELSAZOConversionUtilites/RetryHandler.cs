using EpaymentsConversionClient;
using EpaymentsBELSAZOConversionUtilites.ExtensionMethods;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace EpaymentsBELSAZOConversionUtilites
{
    public class RetryHandler : DelegatingHandler
    {
        public RetryHandler(HttpMessageHandler innerHandler)
            : base(innerHandler)
        {

        }

        protected async override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // this will read the number of retries from the App.Config
            var maxRetries = ConversionUtilities.GetMaxNumberOfRetries();
            UtilitiesLogger.LogMessage("Number of Retries: " + maxRetries.ToString());
            // this will keep the response message that is returned from the server
            HttpResponseMessage response = null;
            try
            {
                // If maxRetries is zero or less, the loop never runs and null is returned to the
                // caller.
                for (int i = 0; i < maxRetries; i++)
                {
                    response?.Dispose();
                    response = await base.SendAsync(request, cancellationToken);
                    // Success or one of the non-retryable error codes ends the loop at once; any
                    // other status is retried.
                    if (response.IsSuccessStatusCode || response.IsValidErrorResponse())
                    {
                        return response;
                    }

                    UtilitiesLogger.LogMessage("retrying connection to URL: " + request.RequestUri.ToString());
                    await Task.Delay(1000);
                }
            }
            catch (HttpRequestException ex)
            {
                UtilitiesLogger.LogMessage(string.Format("HttpRequestException - {0}\n Inner Exception - {1}", ex.Message, ex.InnerException?.Message));
                // The exception is logged and rethrown, so a network failure ends all attempts
                // instead of being retried.
                throw;
            }
            // Reached only when every attempt got a retryable status; the last failed response is
            // returned rather than thrown.
            return response;
        }
    }
}
