/*
 * Helpers that turn a WebException into a message for the user and a native status code, plus the
 * exit status constants given to the host.
 */
using log4net;
using System.Net;

namespace EPaymentsBELSAZOClient.Native.Data
{
    class WebUtils
    {
        /// <summary>
        /// The transaction statuses that the charge dialog gives the host.
        /// </summary>
        public static class NativeExitStatus
        {
            public const int Success = 0;
            /// <summary>
            /// No transaction was made, e.g. the transaction id is already used.
            /// </summary>
            public const int NoTransaction = -2;
            public const int Cancellation = -99;
        }

        /// <summary>
        /// For an HTTP protocol error below 500 the response body is returned with surrounding
        /// quotes trimmed, so "\"Invalid token\"" becomes Invalid token. For 5xx, non-protocol
        /// errors or an unreadable body, ex.Message is returned. An empty body yields an empty
        /// string, because ReadToEnd never returns null.
        /// </summary>
        public string WebErrorResponseMessage(WebException ex)
        {
            if (ex.Status == WebExceptionStatus.ProtocolError)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null && (int)response.StatusCode < 500)
                {
                    try
                    {
                        WebResponseError error = null;
                        using (var reader = new System.IO.StreamReader(ex.Response.GetResponseStream()))
                        {
                            string text = reader.ReadToEnd();
                            error = new WebResponseError { Message = text.Trim('"') };
                        }

                        if (error != null && error.Message != null)
                            return error.Message;

                    }
                    catch
                    {
                        // Current ignore as we won't have a good body content
                    }
                }
            }

            return ex.Message;
        }

        /// <summary>
        /// Defaults to -6 and maps the HTTP status code only for a protocol error with a response,
        /// matching PaymentPlan.ProcessWebErrorResponse.
        /// </summary>
        public int GetNativeStatusFromWebErrorResponse(WebException ex)
        {
            int nativeStatusCode = -6;
            if (ex.Status == WebExceptionStatus.ProtocolError)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    nativeStatusCode = NativeAPIUtils.ConvertWebStatusCodeToNativeStatusCode((int)response.StatusCode);
                }
            }
            return nativeStatusCode;
        }
        private class WebResponseError
        {
            public string Message { get; set; }
        }
    }
}
