using System.Net;
using System.Net.Http;

namespace EpaymentsBELSAZOConversionUtilites.ExtensionMethods
{
    /// <summary>
    /// This class has some extension methods for the <see cref="HttpResponseMessage"/> class
    /// </summary>
    public static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// This method checks if the response indicates a failure which is valid to be returned,
        /// and in that case there is no need to retry the connection.
        /// Those failures are:
        /// 1. Conflict
        /// 2. Internal Server error
        /// 3. Bad Request
        /// 4. Not found
        /// In any of the above cases this method returns true
        /// </summary>
        /// <param name="responseMessage"></param>
        /// <returns></returns>
        public static bool IsValidErrorResponse(this HttpResponseMessage responseMessage)
        {
            // Only these four codes stop retries; any other failure status, such as a gateway
            // timeout or service unavailable, makes RetryHandler try again.
            if (responseMessage.StatusCode == HttpStatusCode.Conflict
                || responseMessage.StatusCode == HttpStatusCode.InternalServerError
                || responseMessage.StatusCode == HttpStatusCode.BadRequest
                || responseMessage.StatusCode == HttpStatusCode.NotFound
                )
            {
                return true;
            }

            // False is also returned for success codes; the caller checks success separately
            // before calling this.
            return false;
        }
    }
}
