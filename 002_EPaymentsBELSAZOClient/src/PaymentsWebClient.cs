/*
 * Wraps a REST payments service behind one shared PaymentsWebClient. CreateInstance builds it
 * once, reading the service and authentication base addresses from the assembly's configuration
 * file and fixing the JSON settings that every request body is serialized with. Each public method
 * turns its arguments into a relative route, serializes any body with those HTML-escaping
 * settings, passes the request to the inherited GetData, PostData, PutData or PostAndGetReadStream
 * helpers, and deserializes the JSON text they return. Authenticate and AuthenticateTask fetch a
 * token using PaymentsClient's user name and password and store it on the client, and
 * DeleteSecurityToken clears it. WebClientExtension is a WebClient that adds a toolkit-version
 * header, applies a caller-chosen timeout only when it is at least fifteen seconds, and resolves
 * relative routes against its BaseAddress.
 */
using EPayments.Contracts.Payments;
using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient.Security;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Configuration;

namespace EPaymentsBELSAZOClient
{
    /// <summary>
    /// Single shared client for the payments API. Get it through CreateInstance, because that call
    /// sets the addresses and the JSON settings that the other members read.
    /// </summary>
    public class PaymentsWebClient : PaymentsWebClientBase
    {
        /// <summary>
        /// Per-object lock taken only by Authenticate, so two blocking authentications on the same
        /// client run one after the other. AuthenticateTask does not take it.
        /// </summary>
        private readonly object authenticationLock = new object();

        private static readonly ILog logger = LogManager.GetLogger("PaymentsWebClient");
        /// <summary>
        /// Shared instance created by CreateInstance. Authenticate reads its AuthenticationAddress
        /// and DeleteSecurityToken clears its token, so both depend on CreateInstance having run
        /// first.
        /// </summary>
        public static PaymentsWebClient _instance = null;
        private static JsonSerializerSettings _jsonSerializerSettings = null;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static PaymentsWebClient CreateInstance()
        {
            // Synchronized, so a second thread waits until the first has built the instance and set
            // its addresses.
            if (_instance == null)
            {
                _instance = new PaymentsWebClient();
                _jsonSerializerSettings = new JsonSerializerSettings
                {
                    StringEscapeHandling = StringEscapeHandling.EscapeHtml
                };

                // Opens the configuration file belonging to the assembly that holds this class,
                // found from its file location, rather than the host process's default file. Both
                // address keys must exist there, because indexing a missing key yields null and
                // reading Value then throws a NullReferenceException.
                var configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(
                    System.Reflection.Assembly.GetExecutingAssembly().Location);
                var baseAddress = configuration.AppSettings.Settings["epaymentBaseAddress"].Value;
                _instance.BaseAddress = baseAddress;
                var authenticationAddress = configuration.AppSettings.Settings["authenticationBaseAddress"].Value;
                // Authenticate reads this stored AuthenticationAddress, while AuthenticateTask
                // rereads the same key from the file on each call.
                _instance.AuthenticationAddress = authenticationAddress;
                logger.Debug("Using base address " + baseAddress);
                logger.Debug("Using authentication address " + authenticationAddress);
            }
            else
            {
                // Later calls only read SecurityAccessToken and discard the value before returning
                // the existing instance, so any effect here comes from that property's getter.
                _ = _instance.SecurityAccessToken;
            }
            return _instance;
        }

        /// <summary>
        /// Clears the stored token and any pending authentication task on the shared instance,
        /// leaving the addresses and JSON settings in place. Does nothing when CreateInstance has
        /// never run.
        /// </summary>
        public static void DeleteSecurityToken()
        {
            if (_instance == null)
                return;

            if (_instance.SecurityAccessToken != null)
                _instance.SecurityAccessToken = null;

            if (_instance.PendingAuthenticationTask != null)
                _instance.PendingAuthenticationTask = null;
        }

        /// <summary>
        /// Blocking authentication: posts PaymentsClient's user name and password to the address
        /// CreateInstance stored on the shared instance, then saves the returned token on this
        /// object. Because of the lock, a second caller waits and then sends its own request rather
        /// than reusing the first token. A null response leaves the previous token in place.
        /// </summary>
        public override void Authenticate()
        {
            lock (authenticationLock)
            {
                var authenticationTokenClient = new AuthenticationTokenClient(new AuthenticationRequestModel()
                {
                    Username = PaymentsClient.UserName,
                    Password = PaymentsClient.Password
                }, _instance.AuthenticationAddress);
                var response = authenticationTokenClient.PostSecurityAccessRequest();
                if (response != null)
                {
                    SecurityAccessToken = response.Token;
                }
            }
        }

        /// <summary>
        /// Asynchronous counterpart of Authenticate. It reopens the configuration file on every
        /// call to read authenticationBaseAddress, so it does not need the shared instance. It runs
        /// without authenticationLock, so concurrent calls can overlap and whichever assigns last
        /// sets the token. A null response leaves the token unchanged.
        /// </summary>
        public override async Task AuthenticateTask()
        {
            var configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(
                System.Reflection.Assembly.GetExecutingAssembly().Location);
            var authenticationAddress = configuration.AppSettings.Settings["authenticationBaseAddress"].Value;
            var authenticationTokenClient = new AuthenticationTokenClient(new AuthenticationRequestModel()
            {
                Username = PaymentsClient.UserName,
                Password = PaymentsClient.Password
            }, authenticationAddress);
            var response = await authenticationTokenClient.PostSecurityAccessRequestAsync();
            if (response != null)
            {
                SecurityAccessToken = response.Token;
            }
        }
        /// <summary>
        /// Asks the server for the transaction with the duplicate check turned on, and reports the
        /// id as usable only when the result is null. An empty collection is still non-null, so it
        /// returns false just as a match does.
        /// </summary>
        public bool QueryValidDpmsTransactionId(string dpmsTransactionId, string dpmsTenantId)
        {
            var existingTransaction = GetSingleTransaction(dpmsTransactionId, dpmsTenantId, true);
            if (existingTransaction != null)
            {
                return false;
            }
            return true;
        }

        public List<DeviceResult> GetDevices()
        {
            return GetData<List<DeviceResult>>("v2.0/api/epayments/devices");
        }

        public List<DeviceResult> GetDevicesByTenantAndMerchant(string dpmsTenantId, int dpmsMerchantId)
        {
            // string.Format inserts the tenant text and the merchant number unchanged: tenant "A"
            // and merchant 7 give "v1.0/api/epayments/devices/tenant/A/merchant/7".
            var address = string.Format("v1.0/api/epayments/devices/tenant/{0}/merchant/{1}", dpmsTenantId, dpmsMerchantId);
            return GetData<List<DeviceResult>>(address);
        }

        public List<DeviceResult> GetDevicesByLocation(int locationId)
        {
            var address = string.Format("v2.0/api/epayments/devices/location/{0}", locationId);
            return GetData<List<DeviceResult>>(address);
        }

        public async Task<List<DeviceResult>> GetDevicesAsync()
        {
            return await GetDataAsync<List<DeviceResult>>("v2.0/api/epayments/devices");
        }

        /// <summary>
        /// Returns a collection of device information, filtered by location id, dpms tenant id, and dpms merchant id.
        /// </summary>
        /// <param name="locationId"></param>
        /// <param name="dpmsTenantId"></param>
        /// <param name="dpmsMerchantId"></param>
        /// <returns></returns>
        public List<DeviceResult> GetDevicesFilteredByMerchant(int locationId, string dpmsTenantId, int dpmsMerchantId)
        {
            // Location 3, tenant "A" and merchant 7 give
            // "v2.0/api/epayments/devices/location/3/tenant/A/merchant/7".
            var address = string.Format("v2.0/api/epayments/devices/location/{0}/tenant/{1}/merchant/{2}", locationId, dpmsTenantId, dpmsMerchantId);
            return GetData<List<DeviceResult>>(address);
        }

        public List<DeviceResult> RefreshDevicesForCustomerOnboarding(int merchantId)
        {
            // Serializing a bare object gives the JSON text "{}", so the POST carries an empty
            // object and the merchant id travels only in the query string.
            var jsonRequest = JsonConvert.SerializeObject(new object(), _jsonSerializerSettings);
            var jsonResponse = PostData(string.Format("v1.0/api/epayments/devices/customeronboarding?merchantId={0}", merchantId), jsonRequest);
            return JsonConvert.DeserializeObject<List<DeviceResult>>(jsonResponse);
        }

        public List<Tenant> GetTenants()
        {
            // With no arguments and no placeholders, string.Format returns the text unchanged, so
            // this is just the constant route.
            var address = string.Format("v1.0/api/epayments/tenants");
            return GetData<List<Tenant>>(address);
        }

        public async Task<List<Tenant>> GetTenantsAsync()
        {
            var address = string.Format("v1.0/api/epayments/tenants");
            return await GetDataAsync<List<Tenant>>(address);
        }

        public Tenant GetTenant(int tenantId)
        {
            var address = string.Format("v1.0/api/epayments/tenants/{0}", tenantId);
            return GetData<Tenant>(address);
        }

        public Tenant PostTenant(Tenant tenant)
        {
            //make sure the tenant variables being passed over are valid and circumnavigate any possible XSS characters being passed into the back-end system
            string jsonRequest = JsonConvert.SerializeObject(tenant, _jsonSerializerSettings);
            // Posts to the tenant collection route, which has no id in it. The server's reply is
            // deserialized into a new Tenant, so any values the server assigns come back only
            // through the return value, not in the object passed in.
            string jsonResponse = PostData("v1.0/api/epayments/tenants", jsonRequest);
            return JsonConvert.DeserializeObject<Tenant>(jsonResponse);
        }

        public async Task<Tenant> PostTenantAsync(Tenant tenant)
        {
            //make sure the tenant variables being passed over are valid and circumnavigate any possible XSS characters being passed into the back-end system
            string jsonRequest = JsonConvert.SerializeObject(tenant, _jsonSerializerSettings);
            string jsonResponse = await PutDataAsync("v1.0/api/epayments/tenants/", jsonRequest);
            return JsonConvert.DeserializeObject<Tenant>(jsonResponse);
        }

        public Tenant PutTenant(Tenant tenant)
        {
            //make sure the tenant variables being passed over are valid and circumnavigate any possible XSS characters being passed into the back-end system
            string jsonRequest = JsonConvert.SerializeObject(tenant, _jsonSerializerSettings);
            // The id in the route comes from tenant.TenantId, so the tenant must already carry the
            // id of the record being replaced.
            string jsonResponse = PutData(string.Format("v1.0/api/epayments/tenants/{0}", tenant.TenantId), jsonRequest);
            return JsonConvert.DeserializeObject<Tenant>(jsonResponse);
        }

        public async Task<Tenant> PutTenantAsync(Tenant tenant)
        {
            //make sure the tenant variables being passed over are valid and circumnavigate any possible XSS characters being passed into the back-end system
            string jsonRequest = JsonConvert.SerializeObject(tenant, _jsonSerializerSettings);
            string jsonResponse = await PutDataAsync(string.Format("v1.0/api/epayments/tenants/{0}", tenant.TenantId), jsonRequest);
            return JsonConvert.DeserializeObject<Tenant>(jsonResponse);
        }

        /// <summary>
        /// The caller chooses T, the type the response JSON is read into, so one route can serve
        /// different result shapes. httpRequestTimeout defaults to 0 and is passed to PostData
        /// unchanged.
        /// </summary>
        public T PostTransaction<T>(PostTransactionRequest postTransactionRequest, int httpRequestTimeout = 0)
        {

            //make sure the transaction variables being passed over are valid and circumnavigate any possible XSS characters being passed into the back-end system
            string jsonRequest = JsonConvert.SerializeObject(postTransactionRequest, _jsonSerializerSettings);
            var jsonResponse = PostData("v1.0/api/epayments/Transactions", jsonRequest, httpRequestTimeout);
            return JsonConvert.DeserializeObject<T>(jsonResponse);
        }

        public async Task<T> PostTransactionAsync<T>(PostTransactionRequest postTransactionRequest)
        {
            //make sure the transaction variables being passed over are valid and circumnavigate any possible XSS characters being passed into the back-end system
            string jsonRequest = JsonConvert.SerializeObject(postTransactionRequest, _jsonSerializerSettings);
            // Unlike the blocking version, this one has no timeout parameter and calls
            // PostDataAsync without a timeout argument.
            var jsonResponse = await PostDataAsync("v1.0/api/epayments/Transactions", jsonRequest);
            return JsonConvert.DeserializeObject<T>(jsonResponse);
        }

        public T PostUndoTransaction<T>(PostTransactionRequest postTransactionRequest, int httpRequestTimeout = 0)
        {
            //make sure the variables being passed into the transaction are valid and circumnavigate any possible XSS characters being passed into the back-end system
            string jsonRequest = JsonConvert.SerializeObject(postTransactionRequest, _jsonSerializerSettings);
            // Same serialized request as PostTransaction, sent to the undo route, with T again
            // picking the result type and the timeout passed through as given.
            var jsonResponse = PostData("v1.0/api/epayments/transactions/undo", jsonRequest, httpRequestTimeout);
            return JsonConvert.DeserializeObject<T>(jsonResponse);
        }

        /// <summary>
        /// Gets a single transaction by transaction id.
        /// </summary>
        /// <param name="dpmsTransactionId"></param>
        /// <param name="dpmsTenantId"></param>
        /// <param name="duplicateTransactionCheck"></param>
        /// <returns></returns>
        public ObservableCollection<DpmsTransactionQueryResult> GetSingleTransaction(string dpmsTransactionId, string dpmsTenantId, bool duplicateTransactionCheck = false)
        {
            // string.Format writes the bool as "True" or "False". Transaction "X1" in tenant "A"
            // with the check on becomes
            // "v1.0/api/epayments/Transactions/single/dpmsTransactionId/X1/dpmsTenantId/A/True".
            string address
                = string.Format("v1.0/api/epayments/Transactions/single/dpmsTransactionId/{0}/dpmsTenantId/{1}/{2}", dpmsTransactionId, dpmsTenantId, duplicateTransactionCheck);
            return GetData<ObservableCollection<DpmsTransactionQueryResult>>(address);
        }

        /// <summary>
        /// Gets multiple transactions by original transaction guarantor id.
        /// </summary>
        /// <param name="guarantorId"></param>
        /// <param name="dpmsTenantId"></param>
        /// <returns></returns>
        public ObservableCollection<DpmsTransactionQueryResult> GetGuarantorTransaction(string guarantorId, string dpmsTenantId)
        {
            // Built by concatenation, so each id appears in the path exactly as given. A null
            // guarantor id adds an empty segment, giving
            // ".../originalTransactionGuarantorId//dpmsTenantId/A".
            string address = "v1.0/api/epayments/Transactions/originalTransactionGuarantorId/" + guarantorId + "/dpmsTenantId/" + dpmsTenantId;
            return GetData<ObservableCollection<DpmsTransactionQueryResult>>(address);
        }

        public DpmsTransactionQueryResult GetTransaction(string dpmsTransactionId, string dpmsTenantId)
        {
            string address = string.Format("v1.0/api/epayments/transactions/dpmsTransactionId/{0}/dpmsTenantId/{1}", dpmsTransactionId, dpmsTenantId);


            return GetData<DpmsTransactionQueryResult>(address);
        }

        public ObservableCollection<TransactionDetails> GetTransactionsByTenantIdAndDateRange(string dpmsTenantId, string startDate, string endDate, string timezoneId)
        {
            // startDate, endDate and timezoneId go into the path as the caller's strings with no
            // formatting here, so their text must already match what the route expects. A slash
            // inside any of them would add extra path segments.
            string address = "v1.0/api/epayments/Transactions/dpmsTenantId/"
                                                       + dpmsTenantId
                                                       + "/startDate/"
                                                       + startDate
                                                       + "/endDate/"
                                                       + endDate
                                                       + "/timezoneId/"
                                                       + timezoneId;

            return GetData<ObservableCollection<TransactionDetails>>(address);
        }

        public MerchantResult GetMerchant(int dpmsMerchantId, string dpmsTenantId)
        {
            var address = string.Format("v1.0/api/epayments/merchants/dpmsMerchantId/{0}/dpmsTenantId/{1}", dpmsMerchantId, dpmsTenantId);
            return GetData<MerchantResult>(address);
        }

        public DpmsGuarantorLastCardUsedQueryResult QueryDpmsGuarantorLastCardUsed(string dpmsGuarantorId, string dpmsTenantId)
        {
            var address = string.Format("v1.0/api/epayments/transactions/dpmsGuarantorId/{0}/dpmsTenantId/{1}", dpmsGuarantorId, dpmsTenantId);
            return GetData<DpmsGuarantorLastCardUsedQueryResult>(address);
        }

        public ConfigurationResult GetConfiguration(string dpmsTenantId)
        {
            var address = string.Format("v1.0/api/epayments/configuration/tenant/{0}", dpmsTenantId);
            return GetData<ConfigurationResult>(address);
        }

        public async Task<ConfigurationResult> GetConfigurationAsync(string dpmsTenantId)
        {
            var address = string.Format("v1.0/api/epayments/configuration/tenant/{0}", dpmsTenantId);
            return await GetDataAsync<ConfigurationResult>(address);
        }

        public PayFieldsConfigurationResult GetPayFieldsConfiguration()
        {
            const string address = "v1.0/api/epayments/configuration/payFields";
            return GetData<PayFieldsConfigurationResult>(address);
        }

        /// <summary>
        /// POST and PUT below use the same configuration route with no id in it, so only the
        /// serialized body identifies the configuration.
        /// </summary>
        public ConfigurationResult PostConfiguration(ConfigurationResult configuration)
        {
            string jsonRequest = JsonConvert.SerializeObject(configuration, _jsonSerializerSettings);
            var jsonResponse = PostData("v1.0/api/epayments/configuration", jsonRequest);
            return JsonConvert.DeserializeObject<ConfigurationResult>(jsonResponse);
        }

        public ConfigurationResult PutConfiguration(ConfigurationResult configuration)
        {
            string jsonRequest = JsonConvert.SerializeObject(configuration, _jsonSerializerSettings);
            var jsonResponse = PutData("v1.0/api/epayments/configuration", jsonRequest);
            return JsonConvert.DeserializeObject<ConfigurationResult>(jsonResponse);
        }

        public List<Location> GetLocations()
        {
            return GetData<List<Location>>("v2.0/api/epayments/locations");
        }

        public async Task<List<Location>> GetLocationsAsync()
        {
            return await GetDataAsync<List<Location>>("v2.0/api/epayments/locations");
        }

        public Location PostLocation(Location location)
        {
            string jsonRequest = JsonConvert.SerializeObject(location, _jsonSerializerSettings);
            var jsonResponse = PostData("v1.0/api/epayments/locations", jsonRequest);
            return JsonConvert.DeserializeObject<Location>(jsonResponse);
        }

        public async Task<Location> PostLocationAsync(Location location)
        {
            string jsonRequest = JsonConvert.SerializeObject(location, _jsonSerializerSettings);
            var jsonResponse = await PostDataAsync("v1.0/api/epayments/locations", jsonRequest);
            return JsonConvert.DeserializeObject<Location>(jsonResponse);
        }

        /// <summary>
        /// Returns the response body as a stream straight from PostAndGetReadStream, without
        /// deserializing and without the Stream.Null check used by the daily report. The caller
        /// reads and disposes it.
        /// </summary>
        public Stream PostPrintReceipt(PrintReceiptRequest printReceiptRequest)
        {
            string jsonRequest = JsonConvert.SerializeObject(printReceiptRequest, _jsonSerializerSettings);
            return PostAndGetReadStream("v1.0/api/epayments/receipts", jsonRequest);
        }

        public PrintReceiptResponse PostPrintReceiptOnDevice(int deviceId, PrintReceiptRequest printReceiptRequest, int httpRequestTimeout = 0)
        {
            string jsonRequest = JsonConvert.SerializeObject(printReceiptRequest, _jsonSerializerSettings);
            // The device id goes in the route and the receipt request in the body.
            // httpRequestTimeout, which defaults to 0, is passed to PostData unchanged, and the
            // JSON answer is read as a PrintReceiptResponse.
            var jsonResponse = PostData(string.Format("v1.0/api/epayments/receipts/deviceId/{0}", 			deviceId), jsonRequest, httpRequestTimeout);
            return JsonConvert.DeserializeObject<PrintReceiptResponse>(jsonResponse);
        }

        public TransactionMerchantRegion GetTransactionMerchantRegion(string dpmsTenantId, string dpmsTransactionId)
        {
            // The route ends with a fixed "/region" segment after the two ids: tenant "A" and
            // transaction "X1" give
            // "v1.0/api/epayments/receipts/dpmsTenantId/A/dpmsTransactionId/X1/region".
            return
                GetData<TransactionMerchantRegion>("v1.0/api/epayments/receipts/dpmsTenantId/" + dpmsTenantId +
                    "/dpmsTransactionId/" + dpmsTransactionId + "/region");
        }

        public Location PutLocation(Location location)
        {
            string jsonRequest = JsonConvert.SerializeObject(location, _jsonSerializerSettings);
            var jsonResponse = PutData(string.Format("v1.0/api/epayments/locations/{0}", location.LocationId),
                jsonRequest);
            return JsonConvert.DeserializeObject<Location>(jsonResponse);
        }

        public async Task<Location> PutLocationAsync(Location location)
        {
            string jsonRequest = JsonConvert.SerializeObject(location, _jsonSerializerSettings);
            var jsonResponse = await PutDataAsync(string.Format("v1.0/api/epayments/locations/{0}", location.LocationId),
                jsonRequest);
            return JsonConvert.DeserializeObject<Location>(jsonResponse);
        }

        public List<MerchantResult> GetMerchants(string dpmsTenantId)
        {
            // The tenant id is appended as the last path segment. The parameterless
            // GetMerchantsAsync calls the same route without it.
            return GetData<List<MerchantResult>>("v2.0/api/epayments/merchants/" + dpmsTenantId);
        }

        public async Task<List<MerchantResult>> GetMerchantsAsync()
        {
            return await GetDataAsync<List<MerchantResult>>("v2.0/api/epayments/merchants");
        }

        public async Task<List<CustomerOnboardingMerchantResult>> GetMerchantsForCustomerOnboardingAsync()
        {
            return await GetDataAsync<List<CustomerOnboardingMerchantResult>>("v2.0/api/epayments/merchants/customeronboarding");
        }

        public List<CustomerOnboardingMerchantResult> GetMerchantsForCustomerOnboarding(int merchantId)
        {
            return GetData<List<CustomerOnboardingMerchantResult>>(string.Format("v2.0/api/epayments/merchants/customeronboarding?merchantId={0}", merchantId));
        }

        public async Task<List<MerchantResult>> GetMerchantsAsync(string dpmsTenantId)
        {
            return await GetDataAsync<List<MerchantResult>>("v2.0/api/epayments/merchants/" + dpmsTenantId);
        }

        public async Task<ExtendedTransactionResponse> GetTransactionStatusAsync(string csdTransactionId,
            string transactionType, string cancel)
        {
            // cancel and transactionType are strings written into the path as given. The blocking
            // GetTransactionStatus below sends only the transaction id.
            string address = "v1.0/api/epayments/transactions/status/csdTransactionId/" + csdTransactionId
                                                                       + "/transactionType/" + transactionType
                                                                       + "/cancel/" + cancel;

            return await GetDataAsync<ExtendedTransactionResponse>(address);
        }

        public ExtendedTransactionResponse GetTransactionStatus(string csdTransactionId)
        {
            string address = "v1.0/api/epayments/transactions/status/csdTransactionId/" + csdTransactionId;

            return GetData<ExtendedTransactionResponse>(address);
        }

        public MerchantResult PutMerchant(MerchantResult merchant)
        {
            var jsonRequest = JsonConvert.SerializeObject(merchant, _jsonSerializerSettings);
            // Both the merchant id and the tenant id in the route are taken from the merchant
            // object itself, so they must be set before the call.
            var jsonResponse = PutData(string.Format("v1.0/api/epayments/merchants/dpmsMerchantId/{0}/dpmsTenantId/{1}", merchant.DpmsMerchantId, merchant.DpmsTenantId), jsonRequest);
            return JsonConvert.DeserializeObject<MerchantResult>(jsonResponse);
        }

        public CustomerOnboardingMerchantResult PostMerchant(CustomerOnboardingMerchantResult merchant)
        {
            var jsonRequest = JsonConvert.SerializeObject(merchant, _jsonSerializerSettings);
            var jsonResponse = PostData("v1.0/api/epayments/merchants/customeronboarding", jsonRequest);
            return JsonConvert.DeserializeObject<CustomerOnboardingMerchantResult>(jsonResponse);
        }

        /// <summary>
        /// The overload is chosen by argument type: this one targets the customer onboarding route
        /// keyed by MerchantId, while the MerchantResult overload keys on DpmsMerchantId and
        /// DpmsTenantId.
        /// </summary>
        public CustomerOnboardingMerchantResult PutMerchant(CustomerOnboardingMerchantResult merchant)
        {
            var jsonRequest = JsonConvert.SerializeObject(merchant, _jsonSerializerSettings);
            var jsonResponse = PutData(string.Format("v1.0/api/epayments/merchants/customeronboarding/{0}", merchant.MerchantId), jsonRequest);
            return JsonConvert.DeserializeObject<CustomerOnboardingMerchantResult>(jsonResponse);
        }

        public async Task<List<RegionResult>> GetRegionsAsync()
        {
            // Uses the non-generic GetDataAsync, which returns a string, and deserializes that
            // text here into the region list.
            var data = await GetDataAsync("v1.0/api/epayments/region");

            return JsonConvert.DeserializeObject<List<RegionResult>>(data);
        }

        public RegionResult GetRegionByDpmsMerchantIdAndTenantId(int dpmsMerchantId, string dpmsTenantId)
        {
            return
                GetData<RegionResult>(string.Format("v1.0/api/epayments/region/dpmsMerchantId/{0}/dpmsTenantId/{1}",
                    dpmsMerchantId, dpmsTenantId));
        }

        public async Task<RegionResult> GetRegionByDpmsMerchantIdAndTenantIdAsync(int dpmsMerchantId, string dpmsTenantId)
        {
            var data =
               await GetDataAsync(string.Format("v1.0/api/epayments/region/dpmsMerchantId/{0}/dpmsTenantId/{1}",
                    dpmsMerchantId, dpmsTenantId));

            return JsonConvert.DeserializeObject<RegionResult>(data);
        }

        public ObservableCollection<DeviceResult> GetDeviceInfo(int deviceId, bool allDevices = true)
        {
            // allDevices is formatted as "True" or "False" in the query string, so device 5 with
            // the default gives "v1.0/api/epayments/devices/5?allDevices=True".
            return GetData<ObservableCollection<DeviceResult>>(string.Format("v1.0/api/epayments/devices/{0}?allDevices={1}", deviceId, allDevices));
        }

        public DeviceResult PutDevice(DeviceResult device)
        {
            var jsonRequest = JsonConvert.SerializeObject(device, _jsonSerializerSettings);
            var jsonResponse = PutData(string.Format("v1.0/api/epayments/devices/{0}", device.DeviceId), jsonRequest);
            return JsonConvert.DeserializeObject<DeviceResult>(jsonResponse);
        }

        public Stream PrintDailyTransactionReport(PrintTransactionReportRequest printRequest)
        {
            string jsonRequest = JsonConvert.SerializeObject(printRequest, _jsonSerializerSettings);
            var stream = PostAndGetReadStream("v1.0/api/epayments/reports/dailytransactionreport/", jsonRequest);
            // The stream is compared by reference with the Stream.Null singleton. Only that exact
            // object is treated as having no matching transactions and turned into an
            // ApplicationException; an ordinary empty stream is returned to the caller.
            if (stream == Stream.Null)
            {
                throw new ApplicationException("No transactions matched the specified criteria.");
            }
            return stream;
        }

        public TokenResult GetToken(string tokenId)
        {
            return GetData<TokenResult>("v1.0/api/epayments/tokens/" + tokenId);
        }

        public void PostLogMessage(ClientLogMessage message)
        {
            string jsonRequest = JsonConvert.SerializeObject(message, _jsonSerializerSettings);
            // The response text from PostData is discarded, so the caller learns nothing back
            // apart from any exception the call raises.
            PostData("v1.0/api/epayments/clientlogging", jsonRequest);
        }

        public ToolkitVersionResult CheckToolkitVersion(ToolkitVersionRequest toolkitVersionRequest)
        {
            string jsonRequest = JsonConvert.SerializeObject(toolkitVersionRequest, _jsonSerializerSettings);
            // The version check is sent as a PUT, and the reply is read as a ToolkitVersionResult.
            var jsonResponse = PutData("v1.0/api/epayments/versions", jsonRequest);
            return JsonConvert.DeserializeObject<ToolkitVersionResult>(jsonResponse);
        }

        public string GetCustomerOnboardingInstructions()
        {
            // The result is dereferenced directly, so a null from GetData surfaces here as a
            // NullReferenceException. The same holds for the JWT and URL getters below.
            var onboardingInstructions = GetData<OnboardingInstructions>("v1.0/api/epayments/customeronboarding/instructions");
            return onboardingInstructions.Text;
        }

        public string GetJwtForCloverCustomerOnboarding(int locationId, int regionId, int merchantId)
        {
            // The three ids go into the query string: location 1, region 2 and merchant 3 give
            // "...clover/jwt?locationId=1&regionId=2&merchantId=3".
            var response = GetData<OnboardingJwt>(string.Format("v1.0/api/epayments/customeronboarding/clover/jwt?locationId={0}&regionId={1}&merchantId={2}", locationId, regionId, merchantId));
            return response.Jwt;
        }

        public string GetAuthorizeMerchantUrlForCloverCustomerOnboarding(int locationId, int regionId, int merchantId)
        {
            var response = GetData<OnboardingUrl>(string.Format("v1.0/api/epayments/customeronboarding/clover/authorizemerchanturl?locationId={0}&regionId={1}&merchantId={2}", locationId, regionId, merchantId));
            return response.Url;
        }

        public string GetSuccessUrlForCustomerOnboarding()
        {
            var response = GetData<OnboardingUrl>("v1.0/api/epayments/customeronboarding/successurl");
            return response.Url;
        }

        public string GetErrorUrlForCustomerOnboarding()
        {
            var response = GetData<OnboardingUrl>("v1.0/api/epayments/customeronboarding/errorurl");
            return response.Url;
        }
    }

    /// <summary>
    /// WebClient subclass that adds a toolkit-version header, optionally raises request timeouts,
    /// and exposes SendWebRequest so a caller can configure a request before its response is
    /// fetched.
    /// </summary>
    public sealed class WebClientExtension : WebClient
    {
        /// <summary>
        /// Lowest timeout, in milliseconds, that the class will apply. Smaller values, including 0,
        /// leave the framework defaults in place.
        /// </summary>
        private const int MinHttpRequestTimeout = 15000;
        /// <summary>
        /// Stays 0 unless the constructor received at least MinHttpRequestTimeout. GetWebRequest
        /// treats that 0 as the sign to keep the defaults.
        /// </summary>
        private readonly int _httpRequestTimeout;
        private const string PaymentManagerToolkitVersion = "X-PAYMENT-MANAGER-TOOLKIT-VERSION";

        public WebClientExtension(int httpRequestTimeout)
        {
            if (httpRequestTimeout >= MinHttpRequestTimeout)
            {
                _httpRequestTimeout = httpRequestTimeout;
            }
            // This is the version of the assembly containing PaymentsWebClient, so the header
            // identifies the client library build rather than the host application.
            var paymentsWebClientAssemblyVersion = typeof(PaymentsWebClient).Assembly.GetName().Version.ToString();
            Headers.Add(PaymentManagerToolkitVersion, paymentsWebClientAssemblyVersion);
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            // A value of 30000 sets both Timeout and ReadWriteTimeout to 30000 ms. A value of
            // 10000 was never stored, so the field is 0 and the request keeps its defaults. The
            // cast assumes an HTTP or HTTPS address, for which the request is an HttpWebRequest.
            if (_httpRequestTimeout >= MinHttpRequestTimeout)
            {
                var webRequest = base.GetWebRequest(uri);
                webRequest.Timeout = _httpRequestTimeout;
                ((HttpWebRequest)webRequest).ReadWriteTimeout = _httpRequestTimeout;
                return webRequest;
            }

            return base.GetWebRequest(uri);
        }

        public WebResponse SendWebRequest(string address, Action<WebRequest> sendRequest)
        {
            if (address == null)
                throw new ArgumentNullException("address");

            Uri url;
            // Relative routes are resolved against BaseAddress by standard URI rules. A base
            // ending in "/epay/" plus "v1.0/api" gives ".../epay/v1.0/api", while a base ending in
            // "/epay" has that last segment replaced. With no base, or if resolution fails, the
            // address is tried as an absolute URI instead.
            if (string.IsNullOrEmpty(BaseAddress) || !Uri.TryCreate(new Uri(BaseAddress), address, out url))
            {
                Uri.TryCreate(address, UriKind.Absolute, out url);
            }

            // GetWebRequest runs first so the timeout logic above applies. sendRequest then sets
            // the method, headers or body on that request before GetWebResponse sends it, and the
            // returned response belongs to the caller to dispose.
            WebRequest request = GetWebRequest(url);
            sendRequest(request);
            return GetWebResponse(request);
        }
    }
}
