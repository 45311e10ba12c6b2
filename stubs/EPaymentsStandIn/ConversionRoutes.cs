// Stand-in, not the real service: the token-conversion service's routes (see StandInServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace EPaymentsStandIn
{
    public partial class StandInServer
    {
        private const string ConversionRoot = "v1.0/api/conversion/";

        /// <summary>
        /// A conversion job: per batch, the blob handed out for it and, after its upload-success
        /// POST, the number of tokens converted from it.
        /// </summary>
        private class ConversionJob
        {
            public readonly Dictionary<int, string> Blobs = new Dictionary<int, string>();
            public readonly Dictionary<int, int> Converted = new Dictionary<int, int>();
        }

        private readonly Dictionary<string, string> blobs = new Dictionary<string, string>();
        private readonly Dictionary<string, ConversionJob> conversionJobs = new Dictionary<string, ConversionJob>(StringComparer.OrdinalIgnoreCase);
        // "v1/{tenant}" or "v2/{tenant}" -> {DpmsTenantId, LastStep, BatchId, JobId}
        private readonly Dictionary<string, JObject> conversionInfo = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        private readonly List<JObject> convertedCcTokens = new List<JObject>();
        private readonly List<JObject> convertedAchTokens = new List<JObject>();

        private static bool IsBlobUpload(string path)
        {
            return path.StartsWith("blob/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Blob storage: a PUT to a blob URL that the service handed out stores the body.
        /// </summary>
        private Reply HandleBlob(string method, string path, string body)
        {
            if (method != "PUT" || !blobs.ContainsKey(path))
            {
                return new Reply(404, null);
            }
            blobs[path] = body;
            return new Reply(201, null);
        }

        private Reply HandleConversion(string method, string path, HttpListenerRequest request, string body)
        {
            if (!path.StartsWith(ConversionRoot, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var s = path.Substring(ConversionRoot.Length).Split('/');
            string[] v;
            if (method == "GET" && (v = Match(s, "bloburl/dpmsTenantId/*/batchId/*/jobId/*")) != null)
            {
                var job = Job(v[2]) ?? (conversionJobs[v[2]] = new ConversionJob());
                var name = "blob/" + Guid.NewGuid().ToString("N") + ".json";
                blobs[name] = null;
                job.Blobs[int.Parse(v[1])] = name;
                return Reply.Json(new { FileUploadUrl = prefix + name, JobId = v[2], fileName = name.Substring(5) });
            }
            if (method == "POST" && Match(s, "bloburl/uploadsuccess") != null)
            {
                return UploadSuccess(JObject.Parse(body));
            }
            if (method == "GET" && (v = Match(s, "*/info/dpmsTenantId/*")) != null)
            {
                return Reply.Json(conversionInfo.TryGetValue(v[0] + "/" + v[1], out var info) ? new[] { info } : new JObject[0]);
            }
            if (method == "POST" && (v = Match(s, "v1/start/dpmsTenantId/*")) != null)
            {
                return Reply.Json(StartConversion("v1", v[0]));
            }
            if (method == "PUT" && (v = Match(s, "*/laststep/dpmsTenantId/*/*")) != null)
            {
                var info = conversionInfo.TryGetValue(v[0] + "/" + v[1], out var known) ? known : StartConversion(v[0], v[1]);
                info["LastStep"] = int.Parse(v[2]);
                return Reply.Json(new { });
            }
            if (method == "GET" && (v = Match(s, "jobs/*/status")) != null && Job(v[0]) != null)
            {
                var job = Job(v[0]);
                // 0: no file yet, 1: files still to convert, 2: every file converted.
                var status = job.Blobs.Count == 0 ? 0 : job.Converted.Count < job.Blobs.Count ? 1 : 2;
                return Reply.Json(new { jobId = v[0], status, tokens = job.Converted.Values.Select(n => new { ccount = n }) });
            }
            if (method == "GET" && (v = Match(s, "jobs/*/filestatus")) != null && Job(v[0]) != null)
            {
                var job = Job(v[0]);
                return Reply.Json(new { fileCount = job.Blobs.Count, completedCount = job.Converted.Count, ccTokensCount = job.Converted.Values.Sum() });
            }
            if (method == "GET" && (v = Match(s, "tokens/*")) != null)
            {
                // The route names no tenant, so it answers every tenant's converted tokens.
                return Reply.Json(v[0].Equals("ach", StringComparison.OrdinalIgnoreCase) ? convertedAchTokens : convertedCcTokens);
            }
            if (method == "GET" && (v = Match(s, "merchants/dpmsMerchantId/*/dpmsTenantId/*/*")) != null)
            {
                var merchant = merchants.FirstOrDefault(m => (string)m.GetValue("DpmsMerchantId", StringComparison.OrdinalIgnoreCase) == v[0]
                    && (string)m.GetValue("DpmsTenantId", StringComparison.OrdinalIgnoreCase) == v[1]);
                return merchant == null ? new Reply(404, null) : Reply.Json(merchant);
            }
            return new Reply(404, null);
        }

        /// <summary>
        /// The batch's blob has been uploaded: its tokens become converted tokens with new ids.
        /// </summary>
        private Reply UploadSuccess(JObject blob)
        {
            var job = Job((string)blob["jobId"]);
            var batchId = (int)blob["batchId"];
            if (job == null || !job.Blobs.TryGetValue(batchId, out var name) || blobs[name] == null)
            {
                return new Reply(404, null);
            }
            if (job.Converted.ContainsKey(batchId))
            {
                return new Reply(409, null);
            }
            var tokens = (JArray)JObject.Parse(blobs[name])["tokens"];
            foreach (JObject token in tokens)
            {
                var ach = token.ContainsKey("achAccountNumber");
                var account = (string)token[ach ? "achAccountNumber" : "accountNumber"] ?? "";
                (ach ? convertedAchTokens : convertedCcTokens).Add(new JObject
                {
                    ["TokenId"] = Guid.NewGuid().ToString(),
                    ["ExternalToken"] = Guid.NewGuid().ToString("N"),
                    ["DpmsGuarantorId"] = token["dpmsGuarantorId"],
                    ["CardholderName"] = token[ach ? "achAccountName" : "cardHolderName"],
                    ["LastFourAccount"] = account.Substring(Math.Max(0, account.Length - 4)),
                    ["ExpirationDate"] = token["expirationDate"],
                    ["DpmsTokenId"] = token["dpmsTokenId"]
                });
            }
            job.Converted[batchId] = tokens.Count;
            return Reply.Json(new { });
        }

        /// <summary>
        /// Starts the tenant's conversion: a new job at step 0.
        /// </summary>
        private JObject StartConversion(string version, string tenantId)
        {
            var jobId = Guid.NewGuid().ToString();
            conversionJobs[jobId] = new ConversionJob();
            return conversionInfo[version + "/" + tenantId] = new JObject
            {
                ["DpmsTenantId"] = tenantId, ["LastStep"] = 0, ["BatchId"] = 0, ["JobId"] = jobId
            };
        }

        private ConversionJob Job(string jobId)
        {
            return jobId != null && conversionJobs.TryGetValue(jobId, out var job) ? job : null;
        }

        /// <summary>
        /// The values of the pattern's "*" segments when the path's segments fit it, else null.
        /// </summary>
        private static string[] Match(string[] segments, string pattern)
        {
            var parts = pattern.Split('/');
            if (parts.Length != segments.Length)
            {
                return null;
            }
            var values = new List<string>();
            for (var i = 0; i < parts.Length; i++)
            {
                if (parts[i] == "*")
                {
                    values.Add(Uri.UnescapeDataString(segments[i]));
                }
                else if (!parts[i].Equals(segments[i], StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }
            return values.ToArray();
        }
    }
}
