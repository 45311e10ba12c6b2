// Stand-in, not the real service: the payments web API's routes (see StandInServer.cs), the ones that
// PaymentsWebClient (002) calls. Everything is held in memory and answered from what was sent: tenants,
// locations, devices, configuration and merchants are stored and read back (a new one gets the next
// free id); a transaction posted is stored and approved for the amount asked, with the card or account
// details the request carries (or the stored token it names), and a capture or a non-temporary external
// token saves a token; an undo is stored too and marks the original voided (full amount) or refunded;
// regions come from the merchant's stored RegionId (none: US); receipts and reports are small PDFs
// made from the stored transactions; a device print answers from the device's stored state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EPaymentsStandIn
{
    public partial class StandInServer
    {
        private const string PaymentsRoot = "/api/epayments/";

        /// <summary>
        /// The contracts' TransactionType (001, TransactionTypesV3.cs) in its order: the client sends it
        /// as a number, and a stored transaction names it.
        /// </summary>
        private static readonly string[] TransactionTypeNames =
        {
            "Unknown", "SaleCC", "SaleCCQuiet", "UndoCC", "SaleUseLastCC", "SaleManualCC", "SaleManualACH",
            "UndoACH", "CaptureCC", "CaptureCCManually", "CaptureACHManually", "PaymentPlanCC",
            "PaymentPlanCCNoPartial", "PaymentPlanACH", "SaleCCHistory", "SaleAchHistory", "RefundCCHistory",
            "ReversalCCHistory", "VoidCCHistory", "CaptureCCHistory", "PaymentPlanHistory", "GetCCToken",
            "GetCCInfo", "GetACHToken", "UndoCCRejectSignature", "PaymentRequestCC"
        };

        /// <summary>
        /// The contracts' Region ids (US 0, CA 1, GB 4): DisplayName, CountryCode, CurrencyCode, Language.
        /// </summary>
        private static readonly Dictionary<int, string[]> Regions = new Dictionary<int, string[]>
        {
            [0] = new[] { "United States", "US", "USD", "en-US" },
            [1] = new[] { "Canada", "CA", "CAD", "en-CA" },
            [4] = new[] { "United Kingdom", "GB", "GBP", "en-GB" }
        };

        private static readonly JsonMergeSettings Replace = new JsonMergeSettings
        {
            MergeArrayHandling = MergeArrayHandling.Replace,
            MergeNullValueHandling = MergeNullValueHandling.Merge
        };

        private readonly List<JObject> tenants = new List<JObject>();
        private readonly List<JObject> locations = new List<JObject>();
        private readonly List<JObject> devices = new List<JObject>();
        private readonly List<JObject> configurations = new List<JObject>();
        // DpmsTransactionQueryResult JSON.
        private readonly List<JObject> transactions = new List<JObject>();
        // TokenResult JSON with the ExternalToken, Address, PostalCode, DpmsTenantId, IsAch and
        // ExcludeFromUseLastCard it was saved with.
        private readonly List<JObject> savedTokens = new List<JObject>();

        private Reply HandlePayments(string method, string path, HttpListenerRequest request, string body)
        {
            if (path.IndexOf(PaymentsRoot, StringComparison.OrdinalIgnoreCase) != 4 ||
                !(path.StartsWith("v1.0/") || path.StartsWith("v2.0/")))
            {
                return null;
            }
            var s = path.Substring(4 + PaymentsRoot.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var sent = method == "GET" || string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
            bool get = method == "GET", post = method == "POST", put = method == "PUT";
            string[] v;

            // Tenants
            if (get && Match(s, "tenants") != null) return Reply.Json(tenants);
            if (get && (v = Match(s, "tenants/*")) != null) return Found(Find(tenants, "TenantId", v[0]));
            if ((post || put) && Match(s, "tenants") != null) return Reply.Json(Save(tenants, null, New(sent, "TenantId"), "TenantId"));
            if (put && (v = Match(s, "tenants/*")) != null) return Reply.Json(Save(tenants, Find(tenants, "TenantId", v[0]), Id(sent, "TenantId", v[0]), "TenantId"));

            // Locations
            if (get && Match(s, "locations") != null) return Reply.Json(locations);
            if (post && Match(s, "locations") != null) return Reply.Json(Save(locations, null, New(sent, "LocationId"), "LocationId"));
            if (put && (v = Match(s, "locations/*")) != null) return Reply.Json(Save(locations, Find(locations, "LocationId", v[0]), Id(sent, "LocationId", v[0]), "LocationId"));

            // Devices
            if (get && Match(s, "devices") != null) return Reply.Json(devices);
            if (get && (v = Match(s, "devices/tenant/*/merchant/*")) != null) return Reply.Json(MerchantDevices(v[1], v[0]));
            if (get && (v = Match(s, "devices/location/*")) != null) return Reply.Json(devices.Where(d => Is(d, "LocationId", v[0])));
            if (get && (v = Match(s, "devices/location/*/tenant/*/merchant/*")) != null) return Reply.Json(MerchantDevices(v[2], v[1]).Where(d => Is(d, "LocationId", v[0])));
            if (post && Match(s, "devices/customeronboarding") != null) return Reply.Json(devices.Where(d => Is(d, "MerchantId", request.QueryString["merchantId"])));
            if (put && (v = Match(s, "devices/*")) != null) return Reply.Json(Save(devices, Find(devices, "DeviceId", v[0]), Id(sent, "DeviceId", v[0]), "DeviceId"));
            if (get && (v = Match(s, "devices/*")) != null)
            {
                var all = !"False".Equals(request.QueryString["allDevices"], StringComparison.OrdinalIgnoreCase);
                return Reply.Json(devices.Where(d => all || Is(d, "DeviceId", v[0])));
            }

            // Merchants (the list the conversion routes answer from too)
            if ((v = Match(s, "merchants/dpmsMerchantId/*/dpmsTenantId/*")) != null && (get || put))
            {
                if (get) return Found(FindMerchant(v[0], v[1]));
                sent["DpmsMerchantId"] = int.Parse(v[0]);
                sent["DpmsTenantId"] = v[1];
                // A PUT that finds a stored record, by the MerchantId it names or else by DPMS merchant and
                // tenant, sets only its DPMS merchant, tenant, name and external id, so it keeps its location,
                // credentials and region.
                var stored = Find(merchants, "MerchantId", (string)sent["MerchantId"]) ?? FindMerchant(v[0], v[1]);
                if (stored != null)
                {
                    sent = new JObject(sent.Properties().Where(p => new[] { "DpmsMerchantId", "DpmsTenantId", "DpmsMerchantName", "ExternalMerchantId" }.Contains(p.Name)));
                }
                return Reply.Json(Save(merchants, stored, sent, "MerchantId"));
            }
            if (get && Match(s, "merchants/customeronboarding") != null)
            {
                var id = request.QueryString["merchantId"];
                return Reply.Json(merchants.Where(m => id == null || Is(m, "MerchantId", id)).Select(OnboardingMerchant));
            }
            if (post && Match(s, "merchants/customeronboarding") != null) return Reply.Json(OnboardingMerchant(Save(merchants, null, FromOnboarding(New(sent, "MerchantId")), "MerchantId")));
            if (put && (v = Match(s, "merchants/customeronboarding/*")) != null) return Reply.Json(OnboardingMerchant(Save(merchants, Find(merchants, "MerchantId", v[0]), FromOnboarding(Id(sent, "MerchantId", v[0])), "MerchantId")));
            if (get && Match(s, "merchants") != null) return Reply.Json(merchants);
            if (get && (v = Match(s, "merchants/*")) != null) return Reply.Json(merchants.Where(m => Is(m, "DpmsTenantId", v[0])));

            // Configuration
            if (get && (v = Match(s, "configuration/tenant/*")) != null) return Found(Find(configurations, "DpmsTenantId", v[0]));
            if (get && Match(s, "configuration/payFields") != null) return Reply.Json(new { Environment = "standin", ApiKey = "standin" });
            if ((post || put) && Match(s, "configuration") != null)
            {
                var stored = Find(configurations, "DpmsTenantId", (string)sent["DpmsTenantId"]);
                if (stored == null)
                {
                    configurations.Add(stored = new JObject());
                }
                stored.Merge(sent, Replace);
                return Reply.Json(stored);
            }

            // Regions
            if (get && Match(s, "region") != null) return Reply.Json(Regions.Keys.Select(RegionResult));
            if (get && (v = Match(s, "region/dpmsMerchantId/*/dpmsTenantId/*")) != null)
            {
                var merchant = FindMerchant(v[0], v[1]);
                return merchant == null ? new Reply(404, null) : Reply.Json(RegionResult(RegionOf(merchant)));
            }

            // Transactions
            if (post && Match(s, "transactions") != null) return PostTransaction(sent, false);
            if (post && Match(s, "transactions/undo") != null) return PostTransaction(sent, true);
            if (get && (v = Match(s, "transactions/single/dpmsTransactionId/*/dpmsTenantId/*/*")) != null)
            {
                // An id never posted answers an empty body, which the client reads as null: unused.
                var stored = FindTransaction(v[0], v[1]);
                return stored == null ? new Reply(200, "") : Reply.Json(new[] { stored });
            }
            if (get && (v = Match(s, "transactions/dpmsTransactionId/*/dpmsTenantId/*")) != null)
            {
                var stored = FindTransaction(v[0], v[1]);
                return stored == null ? new Reply(200, "") : Reply.Json(stored);
            }
            if (get && (v = Match(s, "transactions/originalTransactionGuarantorId/*/dpmsTenantId/*")) != null)
            {
                return Reply.Json(transactions.Where(t => Is(t, "DpmsGuarantorId", v[0]) && Is(t, "DpmsTenantId", v[1])));
            }
            if (get && (v = Match(s, "transactions/dpmsGuarantorId/*/dpmsTenantId/*")) != null) return LastCardUsed(v[0], v[1]);
            // The time zone id closes the path and may hold a '/' of its own.
            if (get && s.Length >= 9 && s[7].Equals("timezoneId", StringComparison.OrdinalIgnoreCase) &&
                (v = Match(s.Take(7).ToArray(), "transactions/dpmsTenantId/*/startDate/*/endDate/*")) != null)
            {
                var start = DateTime.ParseExact(v[1], "MM-dd-yyyy", CultureInfo.InvariantCulture);
                var end = DateTime.ParseExact(v[2], "MM-dd-yyyy", CultureInfo.InvariantCulture);
                return Reply.Json(TransactionsIn(v[0], 0, start, end));
            }

            // Receipts and reports
            if (post && Match(s, "receipts") != null)
            {
                var stored = FindTransaction((string)sent["DpmsTransactionId"], (string)sent["DpmsTenantId"]);
                return stored == null ? new Reply(204, null) : Pdf(ReceiptLines(sent, stored));
            }
            if (post && (v = Match(s, "receipts/deviceId/*")) != null) return PrintOnDevice(v[0], sent);
            if (get && (v = Match(s, "receipts/dpmsTenantId/*/dpmsTransactionId/*/region")) != null)
            {
                var stored = FindTransaction(v[1], v[0]);
                if (stored == null) return new Reply(404, null);
                var region = RegionResult(RegionOf(FindMerchant((string)stored["DpmsMerchantId"], v[0])));
                return Reply.Json(new { TransactionId = v[1], MerchantId = (int)stored["DpmsMerchantId"], CountryCode = region["CountryCode"], Language = region["Language"] });
            }
            if (post && Match(s, "reports/dailytransactionreport") != null)
            {
                var tenant = (string)sent["DpmsTenantId"];
                var start = (DateTime)sent["StartDate"];
                var end = (DateTime)sent["EndDate"];
                var found = TransactionsIn(tenant, (int?)sent["DpmsMerchantId"] ?? 0, start, end).ToList();
                return found.Count == 0 ? new Reply(204, null) : Pdf(ReportLines(tenant, start, end, found));
            }

            // Tokens, client logging, versions, customer onboarding
            if (get && (v = Match(s, "tokens/*")) != null)
            {
                var token = Find(savedTokens, "TokenId", v[0]);
                return token == null ? new Reply(404, null) : Reply.Json(new JObject(token.Properties().Where(p =>
                    new[] { "TokenId", "DpmsGuarantorId", "CardholderName", "LastFourAccount", "ExpirationDate", "Vendor" }.Contains(p.Name))));
            }
            if (post && Match(s, "clientlogging") != null)
            {
                Console.WriteLine("Client log " + sent["Level"] + ": " + sent["Message"]);
                return new Reply(200, "");
            }
            if (put && Match(s, "versions") != null)
            {
                // The version sent is the current one: no update is offered.
                return Reply.Json(new
                {
                    UpdateAvailable = false, VersionNumber = (string)sent["VersionNumber"], VersionDescription = "", IsOptional = false,
                    DownloadUri = "", ReadmeFileUri = "", UpdateDeadline = DateTime.MaxValue.ToString("yyyy-MM-dd"), UpdateMessage = ""
                });
            }
            if (get && Match(s, "customeronboarding/instructions") != null)
            {
                return Reply.Json(new { Text = "Stand-in payments web API: add a location and a merchant, authorize the merchant, then refresh its devices." });
            }
            if (get && (v = Match(s, "customeronboarding/clover/*")) != null)
            {
                return Reply.Json(new { Url = prefix + "customeronboarding/clover/" + v[0] + request.Url.Query, Jwt = Guid.NewGuid().ToString("N") });
            }
            if (get && (v = Match(s, "customeronboarding/*")) != null) return Reply.Json(new { Url = prefix + "customeronboarding/" + v[0] });
            return new Reply(404, null);
        }

        /// <summary>
        /// Stores a transaction and answers it approved for the amount asked; an undo also marks its
        /// original.
        /// </summary>
        private Reply PostTransaction(JObject sent, bool undo)
        {
            var detail = sent["TransactionRequestDetail"] as JObject ?? new JObject();
            var id = (string)detail["DpmsTransactionId"];
            var tenant = (string)detail["DpmsTenantId"];
            var typeSent = sent["TransactionType"];
            var type = typeSent?.Type == JTokenType.Integer && (int)typeSent >= 0 && (int)typeSent < TransactionTypeNames.Length
                ? TransactionTypeNames[(int)typeSent] : (string)typeSent;
            // A capture only saves a token: the client sends it without a transaction id.
            var capture = (type ?? "").StartsWith("Capture");
            if (string.IsNullOrEmpty(id) && !capture)
            {
                return new Reply(400, "DpmsTransactionId is missing.");
            }
            if (!capture && FindTransaction(id, tenant) != null)
            {
                return new Reply(409, "DpmsTransactionId " + id + " is used already.");
            }
            var amount = (decimal?)detail["TransactionAmount"] ?? 0m;
            var deviceId = (int?)sent["DeviceId"] ?? 0;
            // An undo type posted with its original is an undo on this route too.
            undo |= (type ?? "").StartsWith("Undo") && !string.IsNullOrEmpty((string)detail["OriginalDpmsTransactionId"]);
            var merchant = FindMerchant((string)detail["DpmsMerchantId"], tenant);
            var csdTransactionId = Guid.NewGuid();
            var authCode = csdTransactionId.ToString("N").Substring(0, 6).ToUpperInvariant();

            JObject original = null, token = null;
            if (undo)
            {
                original = FindTransaction((string)detail["OriginalDpmsTransactionId"], tenant);
                if (original == null)
                {
                    return new Reply(404, "Original transaction not found.");
                }
                var originalAmount = (decimal?)original["AmountAuthorized"] ?? 0m;
                var full = amount == 0m || amount >= originalAmount;
                amount = full ? originalAmount : amount;
                type = (string)original["ChargeType"] == "ACH" ? "UndoACH" : full ? "VoidCC" : "RefundCC";
                original["TransactionStatus"] = full ? "Voided" : "Refunded";
            }
            else if (!string.IsNullOrEmpty((string)detail["DpmsTokenId"]))
            {
                token = Find(savedTokens, "TokenId", (string)detail["DpmsTokenId"]);
                if (token == null)
                {
                    return new Reply(404, "Token " + detail["DpmsTokenId"] + " not found.");
                }
            }
            else
            {
                token = Find(savedTokens, "ExternalToken", (string)detail["ExternalToken"]);
            }

            var ach = detail["ACH"] as JObject;
            var account = (string)ach?["AccountNumber"];
            var isAch = token != null ? (bool)token["IsAch"] : account != null || (type ?? "").IndexOf("ACH", StringComparison.OrdinalIgnoreCase) >= 0;
            var holder = (string)token?["CardholderName"] ?? (string)detail["CardholderName"]
                ?? (ach != null ? ((string)ach["FirstName"] + " " + (string)ach["LastName"]).Trim() : (string)detail["GuarantorName"]);
            var lastFour = (string)token?["LastFourAccount"] ?? (account == null ? null : account.Substring(Math.Max(0, account.Length - 4)));
            var externalToken = (string)token?["ExternalToken"] ?? (string)detail["ExternalToken"];
            if (!undo && token == null && ((type ?? "").StartsWith("Capture") ||
                !string.IsNullOrEmpty(externalToken) && (bool?)detail["IsExternalTokenTemporary"] != true))
            {
                savedTokens.Add(token = new JObject
                {
                    ["TokenId"] = (savedTokens.Count + 1).ToString(CultureInfo.InvariantCulture),
                    ["DpmsGuarantorId"] = detail["DpmsGuarantorId"],
                    ["CardholderName"] = holder,
                    ["LastFourAccount"] = lastFour,
                    ["ExpirationDate"] = null,
                    ["Vendor"] = null,
                    ["ExternalToken"] = externalToken,
                    ["Address"] = detail["Address"],
                    ["PostalCode"] = detail["PostalCode"],
                    ["DpmsTenantId"] = tenant,
                    ["IsAch"] = isAch,
                    ["ExcludeFromUseLastCard"] = (bool?)detail["ExcludeFromUseLastCard"] ?? false
                });
            }

            var surchargePercent = (decimal?)detail["SurchargePercent"];
            var surcharge = surchargePercent > 0m ? Math.Round(amount * surchargePercent.Value / 100m, 2) : (decimal?)null;
            var record = new JObject
            {
                ["TransactionTime"] = DateTime.Now,
                ["TransactionType"] = type,
                ["TransactionStatus"] = "Approved",
                ["TransactionAmount"] = amount,
                ["GuarantorName"] = detail["GuarantorName"],
                ["PatientName"] = detail["PatientName"],
                ["MerchantId"] = (string)merchant?["MerchantId"],
                ["DpmsMerchantName"] = merchant?["DpmsMerchantName"],
                ["DpmsTransactionId"] = id,
                ["DeviceDescription"] = Find(devices, "DeviceId", deviceId.ToString(CultureInfo.InvariantCulture))?["Description"],
                ["AuthorizationCode"] = authCode,
                ["CardNumber"] = isAch ? null : lastFour,
                ["CardHolder"] = holder,
                ["CardExpiration"] = token?["ExpirationDate"],
                ["Vendor"] = token?["Vendor"],
                ["ACHAccontNumber"] = isAch ? lastFour : null,
                ["AmountAuthorized"] = amount,
                ["PartialPaymentBalance"] = null,
                ["DpmsMerchantId"] = (int?)detail["DpmsMerchantId"] ?? 0,
                ["ChargeType"] = isAch ? "ACH" : "CC",
                ["AuthResponse"] = "Approved",
                ["ExternalTransactionId"] = csdTransactionId.ToString("N"),
                ["IsCardPresent"] = deviceId > 0,
                ["IsPaymentPlan"] = (bool?)detail["IsPaymentPlan"] ?? false,
                ["SurchargeAmountAuthorized"] = surcharge,
                ["SurchargeAmountRequested"] = surcharge,
                ["SurchargePercent"] = surchargePercent,
                ["DeviceId"] = deviceId,
                ["DpmsGuarantorId"] = detail["DpmsGuarantorId"],
                ["DpmsTenantId"] = tenant,
                ["OriginalDpmsTransactionId"] = detail["OriginalDpmsTransactionId"],
                ["ExternalTokenId"] = externalToken,
                ["CsdTransactionId"] = csdTransactionId
            };
            if (undo)
            {
                // An undo pays back to the card or account of its original.
                foreach (var name in new[] { "CardNumber", "CardHolder", "CardExpiration", "Vendor", "ACHAccontNumber", "ChargeType", "ExternalTokenId" })
                {
                    record[name] = original[name];
                }
            }
            transactions.Add(record);

            var region = RegionResult(RegionOf(merchant));
            return Reply.Json(new JObject
            {
                ["TransactionType"] = typeSent,
                ["LanterixTransactionId"] = csdTransactionId,
                ["ResponseStatus"] = "Approved",
                ["ResponseCode"] = 100,
                ["ResponseText"] = "Approved",
                ["AuthCode"] = authCode,
                ["TransactionId"] = record["ExternalTransactionId"],
                ["ExternalTokenId"] = record["ExternalTokenId"],
                ["OrderId"] = id,
                ["CardHolder"] = record["CardHolder"],
                ["AccountNumber"] = record["ACHAccontNumber"],
                ["CardNumber"] = record["CardNumber"],
                ["ExpirationDate"] = record["CardExpiration"],
                ["Amount"] = amount.ToString("0.00", CultureInfo.InvariantCulture),
                ["CardType"] = record["Vendor"],
                ["DpmsTokenId"] = token?["TokenId"],
                ["CountryCode"] = region["CountryCode"],
                ["Language"] = region["Language"],
                ["SurchargeAmount"] = surcharge?.ToString("0.00", CultureInfo.InvariantCulture),
                ["UndoTransactionInfo"] = !undo ? null : new JObject
                {
                    ["UndoTransactionType"] = type,
                    ["UndoAmount"] = amount,
                    ["DpmsTenantId"] = tenant,
                    ["OriginalDpmsTransactionId"] = original["DpmsTransactionId"],
                    ["DpmsTransactionId"] = id
                }
            });
        }

        /// <summary>
        /// The guarantor's last card token saved in the tenant with an external token, unless it was
        /// excluded from reuse.
        /// </summary>
        private Reply LastCardUsed(string guarantorId, string tenantId)
        {
            var token = savedTokens.LastOrDefault(t => Is(t, "DpmsGuarantorId", guarantorId) && Is(t, "DpmsTenantId", tenantId)
                && (string)t["ExternalToken"] != null && !(bool)t["IsAch"] && !(bool)t["ExcludeFromUseLastCard"]);
            return Reply.Json(new
            {
                DpmsGuarantorId = guarantorId,
                CardNumber = (string)token?["LastFourAccount"],
                Vendor = (string)token?["Vendor"],
                ExternalToken = (string)token?["ExternalToken"],
                Address = (string)token?["Address"],
                PostalCode = (string)token?["PostalCode"],
                UseLastCard = token != null
            });
        }

        /// <summary>
        /// A receipt printed on a device: answered from the device's stored state.
        /// </summary>
        private Reply PrintOnDevice(string deviceId, JObject sent)
        {
            var device = Find(devices, "DeviceId", deviceId);
            var transactionId = (string)sent["DpmsTransactionId"];
            string status, message;
            if (device == null)
            {
                status = "NOT_FOUND";
                message = "Device " + deviceId + " is not known.";
            }
            else if ((bool?)device["DeviceInUse"] == false)
            {
                status = "ERROR";
                message = "Device " + device["Description"] + " is not in use.";
            }
            else if (FindTransaction(transactionId, (string)sent["DpmsTenantId"]) == null)
            {
                status = "NO_RECEIPT";
                message = "Transaction " + transactionId + " is not known.";
            }
            else
            {
                status = "DONE";
                message = "Receipt printed on " + device["Description"] + ".";
            }
            return Reply.Json(new { Status = status, Message = message, IsSuccessful = status == "DONE", DpmsTransactionId = transactionId });
        }

        private IEnumerable<JObject> TransactionsIn(string tenantId, int dpmsMerchantId, DateTime start, DateTime end)
        {
            return transactions.Where(t => Is(t, "DpmsTenantId", tenantId)
                && (dpmsMerchantId == 0 || (int)t["DpmsMerchantId"] == dpmsMerchantId)
                && ((DateTime)t["TransactionTime"]).Date >= start.Date && ((DateTime)t["TransactionTime"]).Date <= end.Date);
        }

        private IEnumerable<JObject> MerchantDevices(string dpmsMerchantId, string tenantId)
        {
            var merchant = FindMerchant(dpmsMerchantId, tenantId);
            return devices.Where(d => merchant != null && Is(d, "MerchantId", (string)merchant["MerchantId"]));
        }

        private JObject FindMerchant(string dpmsMerchantId, string tenantId)
        {
            return Find(merchants, "DpmsMerchantId", dpmsMerchantId, "DpmsTenantId", tenantId);
        }

        private JObject FindTransaction(string dpmsTransactionId, string tenantId)
        {
            return Find(transactions, "DpmsTransactionId", dpmsTransactionId, "DpmsTenantId", tenantId);
        }

        private static JObject Find(IEnumerable<JObject> list, string name, string value, string name2 = null, string value2 = null)
        {
            return list.FirstOrDefault(o => Is(o, name, value) && (name2 == null || Is(o, name2, value2)));
        }

        private static bool Is(JObject item, string name, string value)
        {
            return value != null && string.Equals((string)item[name], value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Merges what was sent into the stored item, or adds it: with the id it names, else the next
        /// free one.
        /// </summary>
        private static JObject Save(List<JObject> list, JObject stored, JObject sent, string idName)
        {
            if (((int?)sent[idName] ?? 0) <= 0)
            {
                sent.Remove(idName);
            }
            if (stored == null)
            {
                stored = new JObject { [idName] = list.Select(o => (int?)o[idName] ?? 0).DefaultIfEmpty(0).Max() + 1 };
                list.Add(stored);
            }
            stored.Merge(sent, Replace);
            return stored;
        }

        /// <summary>
        /// What was sent for a new item: any id it names is dropped.
        /// </summary>
        private static JObject New(JObject sent, string idName)
        {
            sent.Remove(idName);
            return sent;
        }

        /// <summary>
        /// What was sent for the item that the route names.
        /// </summary>
        private static JObject Id(JObject sent, string idName, string id)
        {
            sent[idName] = int.Parse(id, CultureInfo.InvariantCulture);
            return sent;
        }

        /// <summary>
        /// A CustomerOnboardingMerchantResult as sent, as the MerchantResult it is stored as: a null
        /// MerchantInUse (unknown) is neither stored nor merged over a stored one.
        /// </summary>
        private static JObject FromOnboarding(JObject sent)
        {
            if (sent["MerchantInUse"]?.Type == JTokenType.Null)
            {
                sent.Remove("MerchantInUse");
            }
            if (sent.ContainsKey("Description"))
            {
                sent["DpmsMerchantName"] = sent["Description"];
                sent.Remove("Description");
            }
            return sent;
        }

        private static JObject OnboardingMerchant(JObject merchant)
        {
            return new JObject
            {
                ["MerchantId"] = merchant["MerchantId"],
                ["Description"] = merchant["DpmsMerchantName"],
                ["ExternalMerchantId"] = merchant["ExternalMerchantId"],
                ["LocationId"] = merchant["LocationId"] ?? 0,
                ["RegionId"] = RegionOf(merchant),
                ["MerchantInUse"] = merchant["MerchantInUse"]
            };
        }

        private static int RegionOf(JObject merchant)
        {
            return (int?)merchant?["RegionId"] ?? 0;
        }

        private static JObject RegionResult(int regionId)
        {
            Regions.TryGetValue(regionId, out var region);
            return new JObject
            {
                ["RegionId"] = regionId,
                ["DisplayName"] = region?[0],
                ["CountryCode"] = region?[1],
                ["CurrencyCode"] = region?[2],
                ["Language"] = region?[3]
            };
        }

        private static Reply Found(JObject item)
        {
            return item == null ? new Reply(404, null) : Reply.Json(item);
        }

        private static IEnumerable<string> ReceiptLines(JObject sent, JObject t)
        {
            yield return "Receipt";
            foreach (var name in new[] { "PracticeName", "Address" })
            {
                yield return (string)sent[name] ?? "";
            }
            yield return ((string)sent["City"] + " " + (string)sent["State"] + " " + (string)sent["Zip"]).Trim();
            yield return (string)sent["Phone"] ?? "";
            yield return "Merchant: " + t["DpmsMerchantName"];
            yield return "Transaction: " + t["DpmsTransactionId"];
            yield return "Date: " + ((DateTime)t["TransactionTime"]).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            yield return "Type: " + t["TransactionType"] + "  Status: " + t["TransactionStatus"];
            yield return "Amount: " + Amount(t["AmountAuthorized"]);
            yield return (string)t["ChargeType"] == "ACH" ? "Account: *" + t["ACHAccontNumber"] : "Card: " + t["Vendor"] + " *" + t["CardNumber"];
            yield return "Card holder: " + t["CardHolder"];
            yield return "Authorization: " + t["AuthorizationCode"];
        }

        private static IEnumerable<string> ReportLines(string tenantId, DateTime start, DateTime end, List<JObject> found)
        {
            yield return "Daily transaction report, tenant " + tenantId;
            yield return start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " to " + end.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            foreach (var t in found)
            {
                yield return ((DateTime)t["TransactionTime"]).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + "  " + t["DpmsTransactionId"]
                    + "  " + t["TransactionType"] + "  " + t["TransactionStatus"] + "  " + Amount(t["AmountAuthorized"]);
            }
            yield return "Transactions: " + found.Count;
        }

        private static string Amount(JToken amount)
        {
            return ((decimal?)amount ?? 0m).ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A single-page PDF that shows the lines.
        /// </summary>
        private static Reply Pdf(IEnumerable<string> lines)
        {
            var text = new StringBuilder("BT /F1 11 Tf 14 TL 50 760 Td");
            foreach (var line in lines)
            {
                text.Append(" (");
                foreach (var c in line)
                {
                    text.Append(c == '(' || c == ')' || c == '\\' ? "\\" + c : c < ' ' || c > '~' ? "?" : c.ToString());
                }
                text.Append(") '");
            }
            text.Append(" ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return new Reply(200, null) { Body = Encoding.ASCII.GetBytes(pdf.ToString()), ContentType = "application/pdf" };
        }
    }
}
