/*
 * Wraps JSON calls to a web service for subclasses. Each Get, Post, Put and Patch helper hands a
 * lambda to CallWebClient or CallWebClientAsync, which builds a fresh WebClientExtension carrying
 * BaseAddress, a JSON Accept header and, when SecurityAccessToken is set, a Bearer Authorization
 * header. On a 401 or 403 that ShouldAuthenticate accepts, they call the overridable
 * authentication hook, rewrite the header and run the lambda again; a 503 is retried without
 * authenticating. Async callers share one pending authentication task, so a burst of refusals
 * waits on a single sign-in.
 */
using EPayments.Contracts.Payments;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace EPaymentsBELSAZOClient
{
    /// <summary>
    /// Base for service clients: subclasses call the protected helpers and override the
    /// authentication hooks, which do nothing here.
    /// </summary>
    public class PaymentsWebClientBase
    {
        /// <summary>
        /// A callback gets a client that already has the base address and headers; a retry passes
        /// the same instance again, so headers the callback set are still there.
        /// </summary>
        public delegate void WebClientDelegate(WebClientExtension webClient);
        public delegate Task WebClientDelegateAsync(WebClientExtension webClient);

        /// <summary>
        /// Status 422 as an HttpStatusCode value, made by casting the integer.
        /// </summary>
        public const HttpStatusCode UnprocessableEntity = (HttpStatusCode)422;

        /// <summary>
        /// Guards pendingAuthenticateTask so that concurrent async calls refused together start
        /// AuthenticateTask only once; the others await the task already stored.
        /// </summary>
        private object pendingAuthenticationLock = new object();
        private const int MaxTries = 2;
        private Task pendingAuthenticateTask;

        /// <summary>
        /// Read when each client is built and again after authentication, so a new token reaches
        /// the retry only if the authentication override stores it here.
        /// </summary>
        public string SecurityAccessToken { get; set; }
        private string baseAddress;
        /// <summary>
        /// Copied into each new client when a request starts, so a change affects only later
        /// requests.
        /// </summary>
        public string BaseAddress
        {
            get { return baseAddress; }
            set
            {
                if (value != baseAddress)
                {
                    baseAddress = value;
                }
            }
        }

        private string authenticationAddress;
        public string AuthenticationAddress
        {
            get { return authenticationAddress; }
            set
            {
                if (value != authenticationAddress)
                {
                    authenticationAddress = value;
                }
            }
        }

        /// <summary>
        /// While this task is non-null, an async call that gets 401 or 403 awaits it instead of
        /// starting AuthenticateTask.
        /// </summary>
        public Task PendingAuthenticationTask { get => pendingAuthenticateTask; set => pendingAuthenticateTask = value; }

        /// <summary>
        /// Runs the callback on one client, disposed after success or the final error. Only a
        /// WebException with a protocol error and an HttpWebResponse can lead to a retry; any other
        /// exception propagates at once. Trace: a 401 with ShouldAuthenticate true runs
        /// Authenticate, retryCount goes from 2 to 1 and the callback runs again; a second 401
        /// fails the retryCount &gt; 1 test and is rethrown.
        /// </summary>
        private void CallWebClient(WebClientDelegate caller, int httpRequestTimeout = 0)
        {
            using (var client = new WebClientExtension(httpRequestTimeout))
            {
                client.BaseAddress = BaseAddress;
                client.Headers[HttpRequestHeader.Accept] = "application/json";
                if (!string.IsNullOrEmpty(SecurityAccessToken))
                {
                    client.Headers[HttpRequestHeader.Authorization] = $"Bearer {SecurityAccessToken}";
                }
                // With MaxTries at 2, a request is sent at most twice. A 401, 403 or 503 on the
                // last try goes to the caller like any other error.
                var retryCount = MaxTries;
                while (retryCount > 0)
                {
                    try
                    {
                        caller(client);
                        return;
                    }
                    catch (WebException wex)
                    {
                        if (wex.Status == WebExceptionStatus.ProtocolError &&
                            wex.Response is HttpWebResponse response && retryCount > 1)
                        {
                            // A 401 or 403 for which ShouldAuthenticate returns false falls
                            // through to the 503 test and is then rethrown.
                            if ((response.StatusCode == HttpStatusCode.Unauthorized ||
                                 response.StatusCode == HttpStatusCode.Forbidden) &&
                                ShouldAuthenticate())
                            {
                                Authenticate();
                                if (!string.IsNullOrEmpty(SecurityAccessToken))
                                {
                                    client.Headers[HttpRequestHeader.Authorization] = $"Bearer {SecurityAccessToken}";
                                }
                                // Closing the error response releases it before the same client
                                // sends again.
                                response.Close();
                                retryCount--;
                            }
                            else if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                            {
                                response.Close();
                                retryCount--;
                                continue;
                            }
                            else
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same retry rules as CallWebClient, except that authentication goes through the shared
        /// pending task.
        /// </summary>
        private async Task CallWebClientAsync(WebClientDelegateAsync caller, int httpRequestTimeout = 0)
        {
            using (var client = new WebClientExtension(httpRequestTimeout))
            {
                client.BaseAddress = BaseAddress;
                client.Headers[HttpRequestHeader.Accept] = "application/json";
                if (!string.IsNullOrEmpty(SecurityAccessToken))
                {
                    client.Headers[HttpRequestHeader.Authorization] = $"Bearer {SecurityAccessToken}";
                }
                var retryCount = MaxTries;
                while (retryCount > 0)
                {
                    try
                    {
                        await caller(client);
                        return;
                    }
                    catch (WebException wex)
                    {
                        if (wex.Status == WebExceptionStatus.ProtocolError &&
                            wex.Response is HttpWebResponse response && retryCount > 1)
                        {
                            if ((response.StatusCode == HttpStatusCode.Unauthorized ||
                                 response.StatusCode == HttpStatusCode.Forbidden) &&
                                ShouldAuthenticate())
                            {
                                Task authenticateTask;
                                // Checking and storing under the lock gives two calls that fail
                                // together the same task rather than two sign-ins.
                                lock (pendingAuthenticationLock)
                                {
                                    if (pendingAuthenticateTask == null)
                                    {
                                        pendingAuthenticateTask = AuthenticateTask();
                                    }
                                    authenticateTask = pendingAuthenticateTask;
                                }
                                // Awaited outside the lock, because C# does not allow await inside
                                // a lock body; if AuthenticateTask throws, the exception reaches
                                // this caller before the clearing step below.
                                await authenticateTask;
                                if (!string.IsNullOrEmpty(SecurityAccessToken))
                                {
                                    client.Headers[HttpRequestHeader.Authorization] = $"Bearer {SecurityAccessToken}";
                                }
                                response.Close();
                                retryCount--;
                                // The shared task is cleared once it is done, so a later refusal
                                // starts a fresh sign-in; a task started since then is kept.
                                lock (pendingAuthenticationLock)
                                {
                                    if (pendingAuthenticateTask == authenticateTask)
                                    {
                                        pendingAuthenticateTask = null;
                                    }
                                }
                            }
                            else if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                            {
                                // The loop then resends with the token unchanged.
                                response.Close();
                                retryCount--;
                            }
                            else
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Synchronous hook called on a 401 or 403 when ShouldAuthenticate is true; being empty
        /// here, the retry resends whatever token is already set.
        /// </summary>
        public virtual void Authenticate()
        {
        }

        /// <summary>
        /// Async counterpart used by CallWebClientAsync; with no body, the returned task is already
        /// complete.
        /// </summary>
        public virtual async Task AuthenticateTask()
        {
        }

        /// <summary>
        /// Consulted only after a 401 or 403 on a try with a retry still left; returning false
        /// makes that response rethrow.
        /// </summary>
        public virtual bool ShouldAuthenticate()
        {
            // default to always authenticate
            return true;
        }

        /// <summary>
        /// Deserializes the string from GetData into T with Json.NET; HTTP errors surface as the
        /// WebException from the retry loop.
        /// </summary>
        protected T GetData<T>(string path)
        {
            return JsonConvert.DeserializeObject<T>(GetData(path));
        }

        protected async Task<T> GetDataAsync<T>(string path)
        {
            return JsonConvert.DeserializeObject<T>(await GetDataAsync(path));
        }

        /// <summary>
        /// The lambda writes result through the closure, and a retry runs it again and overwrites
        /// it; a failed final try throws, so result is returned only after a success.
        /// </summary>
        protected string GetData(string path)
        {
            string result = null;
            CallWebClient((client) => result = client.DownloadString(path));
            return result;
        }

        /// <summary>
        /// Same closure pattern as GetData, awaited through CallWebClientAsync.
        /// </summary>
        protected async Task<string> GetDataAsync(string path)
        {
            string result = null;
            await CallWebClientAsync(async (client) => result = await client.DownloadStringTaskAsync(path));
            return result;
        }

        /// <summary>
        /// The only helper that passes a request timeout on; the others build their client with 0.
        /// </summary>
        protected string PostData(string path, string data, int httpRequestTimeout = 0)
        {
            string result = null;
            CallWebClient((client) =>
            {
                // Set inside the callback, so the content type is on the client before each send,
                // including the retry.
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                result = client.UploadString(path, data);
            }, httpRequestTimeout: httpRequestTimeout);
            return result;
        }

        /// <summary>
        /// Returns the open response stream, which the caller owns and must dispose to release the
        /// response. A 204 yields Stream.Null, and a status outside 200–299 leaves the result null.
        /// </summary>
        protected Stream PostAndGetReadStream(string path, string requestJson)
        {
            Stream result = null;
            CallWebClient((client) =>
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // SendWebRequest receives a callback that fills in the request. ContentLength
                // comes from the UTF-8 byte count, not the character count: the JSON {"a":"é"} is
                // 9 characters but 10 bytes.
                var response = (HttpWebResponse)client.SendWebRequest(path, (webRequest) =>
                {
                    webRequest.Method = "POST";
                    var buffer = Encoding.UTF8.GetBytes(requestJson);
                    webRequest.ContentLength = buffer.Length;
                    using (var stream = webRequest.GetRequestStream())
                    {
                        stream.Write(buffer, 0, buffer.Length);
                    }
                });

                // Handle success response statuses (200-299)
                if ((int)response.StatusCode >= 200 && (int)response.StatusCode < 300)
                {
                    // Don't try to read content if the response is 204 No Content
                    if (response.StatusCode == HttpStatusCode.NoContent)
                    {
                        response.Close();
                        result = Stream.Null;
                    }
                    else
                    {
                        result = response.GetResponseStream();
                    }
                }
                else
                {
                    // This is important to avoid resource leaks for non-success statuses
                    response.Close();
                }
            });
            return result;
        }

        /// <summary>
        /// Async POST with no timeout argument; errors and retries follow CallWebClientAsync.
        /// </summary>
        protected async Task<string> PostDataAsync(string path, string data)
        {
            string result = null;
            await CallWebClientAsync(async (client) =>
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                result = await client.UploadStringTaskAsync(path, data);
            });
            return result;
        }

        protected string PutData(string path, string data)
        {
            string result = null;
            CallWebClient((client) =>
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // The overload that takes a method name sends the body as PUT instead of
                // WebClient's default POST.
                result = client.UploadString(path, "PUT", data);
            });
            return result;
        }

        /// <summary>
        /// Async PUT; the content type is set inside the callback for each try, as in PutData.
        /// </summary>
        protected async Task<string> PutDataAsync(string path, string data)
        {
            string result = null;
            await CallWebClientAsync(async (client) =>
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                result = await client.UploadStringTaskAsync(path, "PUT", data);
            });
            return result;
        }

        /// <summary>
        /// Same as PutData but with the PATCH method, so the body goes out as a partial update
        /// request.
        /// </summary>
        protected string PatchData(string path, string data)
        {
            string result = null;
            CallWebClient((client) =>
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                result = client.UploadString(path, "PATCH", data);
            });
            return result;
        }

        /// <summary>
        /// Async PATCH, retried and authenticated through CallWebClientAsync like the other async
        /// helpers.
        /// </summary>
        protected async Task<string> PatchDataAsync(string path, string data)
        {
            string result = null;
            await CallWebClientAsync(async (client) =>
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                result = await client.UploadStringTaskAsync(path, "PATCH", data);
            });
            return result;
        }
    }
}
