// Stand-in, not the real service. It stands in, on this machine, for the servers that the toolkit
// calls and that cannot be had here: the sign-in service, the token-conversion service with the blob
// storage it hands out (ConversionRoutes.cs), and the payments web API (PaymentsRoutes.cs). State is
// kept in memory and every answer is made from what it was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EPaymentsStandIn
{
    public partial class StandInServer : IDisposable
    {
        public const string DefaultPrefix = "http://localhost:5055/";

        private readonly HttpListener listener = new HttpListener();
        private readonly string prefix;
        private readonly string username;
        private readonly string password;
        private readonly object sync = new object();
        private string issuedToken;

        /// <summary>
        /// The merchants that the payments web API holds (MerchantResult JSON as it was sent); the
        /// conversion service answers its merchant info from them.
        /// </summary>
        private readonly List<JObject> merchants = new List<JObject>();

        public StandInServer(string prefix, string username, string password)
        {
            this.prefix = prefix;
            this.username = username;
            this.password = password;
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var path = request.Url.AbsolutePath.TrimStart('/');
            var method = request.HttpMethod;
            Reply reply;
            try
            {
                lock (sync)
                {
                    if (method == "POST" && path.Equals("v1.0/api/authentication", StringComparison.OrdinalIgnoreCase))
                    {
                        reply = SignIn(body);
                    }
                    else if (IsBlobUpload(path))
                    {
                        reply = HandleBlob(method, path, body);
                    }
                    else if (request.Headers["Authorization"] != "Bearer " + issuedToken || issuedToken == null)
                    {
                        reply = new Reply(401, null);
                    }
                    else
                    {
                        reply = HandleConversion(method, path, request, body)
                            ?? HandlePayments(method, path, request, body)
                            ?? new Reply(404, null);
                    }
                }
            }
            catch (Exception ex)
            {
                reply = new Reply(500, ex.Message);
            }
            Send(context.Response, reply);
        }

        private Reply SignIn(string body)
        {
            var credentials = JObject.Parse(body);
            var user = (string)credentials.GetValue("username", StringComparison.OrdinalIgnoreCase);
            var pass = (string)credentials.GetValue("password", StringComparison.OrdinalIgnoreCase);
            if (user != username || pass != password)
            {
                return new Reply(401, null);
            }
            issuedToken = issuedToken ?? Guid.NewGuid().ToString("N");
            return Reply.Json(new { Token = issuedToken });
        }

        private static void Send(HttpListenerResponse response, Reply reply)
        {
            response.StatusCode = reply.Status;
            if (reply.Body != null)
            {
                response.ContentType = reply.ContentType;
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            }
            response.Close();
        }

        /// <summary>
        /// A status with an optional body.
        /// </summary>
        private class Reply
        {
            public int Status;
            public byte[] Body;
            public string ContentType = "application/json";

            public Reply(int status, string text)
            {
                Status = status;
                Body = text == null ? null : Encoding.UTF8.GetBytes(text);
            }

            public static Reply Json(object value)
            {
                return new Reply(200, JsonConvert.SerializeObject(value));
            }
        }
    }
}
