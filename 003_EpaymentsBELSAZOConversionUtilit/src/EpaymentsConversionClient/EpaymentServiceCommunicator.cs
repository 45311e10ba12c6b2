/*
 * Talks to the ePayments conversion and authentication services over HTTP. Each public method
 * builds a URL from base address, endpoint prefix and route keys in the config file beside this
 * assembly, then calls a private static helper that sends one request through the shared
 * HttpClient and copies the reply into a model. Failures are logged through UtilitiesLogger and
 * folded into sentinel results such as -1, string.Empty, Guid.Empty, false or an empty list. The
 * bearer token lives in the client's shared default headers and is set before each conversion
 * call. A static constructor also installs a fallback assembly resolver for this assembly's
 * folder.
 */
using EpaymentsConversionClient.DataModels.ConversionServiceDataModels;
using EpaymentsBELSAZOConversionUtilites;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;

namespace EpaymentsConversionClient
{
    /// <summary>
    /// Holds no instance state of its own; every instance shares the static Client and resolver
    /// cache, so separate communicators all see the same default request headers.
    /// </summary>
    internal class EpaymentServiceCommunicator
    {
        /// <summary>
        /// One HttpClient for the whole process, built once in the static constructor. Its
        /// DefaultRequestHeaders are rewritten by the methods below (Authorization,
        /// x-ms-blob-type), so each request carries whatever the previous call left there unless it
        /// overwrites it first.
        /// </summary>
        private static readonly HttpClient Client;
        /// <summary>
        /// Cache of assemblies this resolver has already loaded, keyed by file name such as
        /// Newtonsoft.Json.dll, so a repeated resolve request for the same name returns the same
        /// Assembly instead of loading the file again.
        /// </summary>
        private static Dictionary<string, Assembly> _loadedAssemblies;

        /// <summary>
        /// Runs once, before the first use of the type, so the handler chain and the resolver are
        /// in place before any request method executes.
        /// </summary>
        static EpaymentServiceCommunicator()
        {
            // Every request sent through Client passes through RetryHandler first, which wraps the
            // inner HttpClientHandler that does the actual network I/O.
            var handler = new RetryHandler(new HttpClientHandler());
            // Client never gets a BaseAddress, so every method must hand it a full absolute URL
            // built from configuration.
            Client = new HttpClient(handler);
            
            // This callback will be used if the primary BO Convert dll can't be loaded
            // These are dependencies like Newtonsoft.Json, System.Net.Http etc...
            _loadedAssemblies = new Dictionary<string, Assembly>();
            // AssemblyResolve fires only after the runtime's normal probing has failed to find an
            // assembly, so this handler is a fallback rather than the first place assemblies come
            // from.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            _loadedAssemblies.Clear();
        }

        /// <summary>
        /// Returns the Assembly for a failed bind request, or null to let the runtime report the
        /// failure. It looks first in the cache, then for a file with the simple name plus .dll in
        /// this assembly's directory. The version, culture and public key token in the request are
        /// ignored, so whatever file with that name is present gets loaded.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            UtilitiesLogger.LogMessage("Attempting to resolve " + args.Name + " from " + Assembly.GetExecutingAssembly().FullName + " in " + Environment.CurrentDirectory + "...");

            //skip resource file return null
            if (args.Name.Contains(".resources"))
            {
                UtilitiesLogger.LogMessage("Returning null for resource file");
                // Null for satellite resource requests leaves the runtime to its normal handling
                // of a missing resource assembly instead of probing the disk for a .resources file
                // name.
                return null;
            }

            // Just return the assembly name with the .dll. Not the version or anything else
            string assemblyName = args.Name.Split(new[] { ',' })[0] + ".dll";

            // Check and see if we have resolved this already in this AppDomain
            Assembly resolvedAssembly;
            // Worked example: a request for "Newtonsoft.Json, Version=..., Culture=neutral,
            // PublicKeyToken=..." is cut at the first comma to "Newtonsoft.Json", giving the key
            // "Newtonsoft.Json.dll", so requests for different versions of one library share a
            // single cache entry.
            if (_loadedAssemblies.TryGetValue(assemblyName, out resolvedAssembly))
            {
                UtilitiesLogger.LogMessage("Returning previously loaded assembly " + assemblyName);
                return resolvedAssembly;
            }

            // Otherwise, it is the same directory the containing utilities DLL
            // In theory, could probably just use the current directory
            string dllLocation = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyName);
            UtilitiesLogger.LogMessage("Now checking in " + System.IO.Path.GetDirectoryName(dllLocation) + "...");
            // cannot use Path.GetDirectoryName(assembly.GetFiles()[0].Name), because containing DLL isn't loaded yet.
            if (System.IO.File.Exists(dllLocation))
            {
                UtilitiesLogger.LogMessage("Loading " + dllLocation);
                // LoadFrom takes an explicit path, which is how an assembly outside the normal
                // probing paths gets into the AppDomain.
                resolvedAssembly = Assembly.LoadFrom(dllLocation);
                // Cached only after a successful load. A missing file is not cached, so a later
                // request for the same name probes the disk again. This line is reached only when
                // TryGetValue above found no entry for the name, which is what keeps Add from
                // meeting a duplicate key.
                _loadedAssemblies.Add(assemblyName, resolvedAssembly);
                return resolvedAssembly;
            }

            UtilitiesLogger.LogMessage("File " + dllLocation + " doesn't exist.");

            // Null tells the runtime this handler could not supply the assembly, so the original
            // load failure surfaces to the code that triggered it.
            return null;
        }

        /// <summary>
        /// Asks the conversion service for upload details for one tenant, batch and job. On success
        /// it returns the helper's model with ResponseCode OK. Otherwise it returns the fresh
        /// BlobUrlModel created below: with ResponseCode BadGateway for an empty URL, and unchanged
        /// after a non-OK reply or an exception.
        /// </summary>
        public async Task<BlobUrlModel> GetBlobUploadUrlAsync(string dpmsTenantId, string jobId, int batchId, string authenticationToken)
        {
            // Created up front so every exit path returns a non-null model, whatever went wrong.
            BlobUrlModel getBlobUrlResponse = new BlobUrlModel();
            
            // OpenExeConfiguration with a path opens the .config file named after that path, here
            // the one next to this assembly rather than necessarily the host process's config.
            // Every key read below must exist: the reads sit outside the try, so a missing key
            // yields a null setting and .Value throws to the caller.
            var appSettings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            var conversionBaseUrl = appSettings.AppSettings.Settings["epaymentsConversionBaseAddress"].Value;

            conversionBaseUrl += appSettings.AppSettings.Settings["ePaymentsEndpointUrl"].Value;
            // The route template receives its arguments in this order: tenant id as {0}, batch id
            // as {1}, job id as {2}. A template that numbers its placeholders differently puts the
            // values in different URL segments.
            conversionBaseUrl += string.Format(appSettings.AppSettings.Settings["ccGetBlobUrlEndpoint"].Value, dpmsTenantId, batchId, jobId);

            try
            {
                // The bearer token is put on the shared client here because GetBlobUrlAsync sends
                // with whatever default headers Client already holds and does not assign
                // Authorization itself.
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationToken);
                // The URL is base plus prefix plus formatted route, so it is empty only when all
                // three pieces come out empty.
                if(string.IsNullOrEmpty(conversionBaseUrl))
                {
                    UtilitiesLogger.LogMessage("Conversion GetLast Step URL is empty");
                    // BadGateway is set locally here; no request has been sent.
                    getBlobUrlResponse.ResponseCode = HttpStatusCode.BadGateway;
                    return getBlobUrlResponse;
                }

                // The helper relies on the Authorization header assigned just above for this
                // request.
                BlobUrlModel blobUrlResult = await GetBlobUrlAsync(conversionBaseUrl, authenticationToken);
                if (blobUrlResult.ResponseCode == HttpStatusCode.OK)
                {
                    getBlobUrlResponse = blobUrlResult;
                    return getBlobUrlResponse;
                }
                else
                {
                    UtilitiesLogger.LogMessage("Failed to get blob url - PostTokenData");
                }
            }
            catch(Exception ex)
            {
                // Exceptions from the helper are logged and swallowed, and the fresh model created
                // at the top is returned below.
                UtilitiesLogger.LogMessage("Exception Thrown Attempting to get the File Upload URL: " + ex.ToString());
            }
            return getBlobUrlResponse;
        }

        /// <summary>
        /// Returns the job id of the tenant's first conversion record as a string. It returns
        /// string.Empty when the request throws, when the reply is not OK, or when the reply lists
        /// no jobs, because GetConversionJobAsync marks OK only a non-empty list.
        /// </summary>
        public async Task<string> GetConversionJobIdAsync(string dpmsTenantId, string authenticationToken)
        {
            UtilitiesLogger.LogMessage("Getting Last Conversion Step for DpmsTenantId: " + dpmsTenantId);
            var appSettings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            var conversionBaseUrl = appSettings.AppSettings.Settings["epaymentsConversionBaseAddress"].Value;

            conversionBaseUrl += appSettings.AppSettings.Settings["ePaymentsEndpointUrl"].Value;
            conversionBaseUrl += appSettings.AppSettings.Settings["v1GetConversionInfoEndpointUrl"].Value;
            // The tenant id is appended raw, so the v1 route setting must already end with
            // whatever separator the service expects before it.
            conversionBaseUrl += dpmsTenantId;
            try
            {
                V1ConversionJobModel conversionJob = await GetConversionJobAsync(dpmsTenantId, conversionBaseUrl, authenticationToken);
                if (conversionJob.ResponseCode == HttpStatusCode.OK)
                {
                    // GetConversionJobAsync takes JobId from element 0 of the reply list, and
                    // ToString renders it in its default text form.
                    return conversionJob.JobId.ToString();
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown Connecting to Conversion Service: " + ex.ToString());
                // The exception path and the non-OK path both yield string.Empty, so callers
                // cannot tell them apart.
                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the numeric status the service reports for one job, or -1 when the request
        /// throws or the helper's ResponseCode is not OK. A genuine status of -1 would therefore
        /// look the same as a failure.
        /// </summary>
        public async Task<int> GetConversionJobStatusAsync(string conversionJobId, string authenticationToken)
        {
            UtilitiesLogger.LogMessage("Getting Conversion Job Status for Job Id: " + conversionJobId);
            
            var appSettings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            var conversionBaseUrl = appSettings.AppSettings.Settings["epaymentsConversionBaseAddress"].Value;

            conversionBaseUrl += appSettings.AppSettings.Settings["ePaymentsEndpointUrl"].Value;
            // {0} in the getConversionJobStatusUrl template receives the job id string unchanged.
            conversionBaseUrl += string.Format(appSettings.AppSettings.Settings["getConversionJobStatusUrl"].Value, conversionJobId);

            try
            {
                ConversionJobStatusJson jobStatusResponse = await GetJobStatusAsync(conversionBaseUrl, authenticationToken);
                if (jobStatusResponse.ResponseCode == HttpStatusCode.OK)
                {
                    // status is read only when the helper marked the reply OK, so the helper's -1
                    // default for non-OK replies is reported through the fallback below, not
                    // through this branch.
                    return jobStatusResponse.status;
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown Connecting to Conversion Service: " + ex.ToString());
                return -1;
            }

            return -1;
        }

        /// <summary>
        /// Copies the file counters from the service reply into a ConversionFileStatusData. On any
        /// failure, the object is returned with whatever its fields hold after construction, so
        /// from the counts alone a caller cannot tell a failed call from a job with no progress.
        /// </summary>
        public async Task<ConversionFileStatusData> GetConversionFilesStatusAsync(string conversionJobId, string authenticationToken)
        {
            UtilitiesLogger.LogMessage("Getting Conversion Job Status for Job Id: " + conversionJobId);

            var appSettings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            var conversionBaseUrl = appSettings.AppSettings.Settings["epaymentsConversionBaseAddress"].Value;

            conversionBaseUrl += appSettings.AppSettings.Settings["ePaymentsEndpointUrl"].Value;
            conversionBaseUrl += string.Format(appSettings.AppSettings.Settings["getConversionJobFileStatusUrl"].Value, conversionJobId);

            // Created before the try so that the exception path and the non-OK path both return
            // this same object.
            var conversionFileStatus = new ConversionFileStatusData();

            try
            {
                ConversionFileStatusJson fileStatusResponse = await GetJobFileStatusAsync(conversionBaseUrl, authenticationToken);
                if (fileStatusResponse.ResponseCode == HttpStatusCode.OK)
                { 
                    conversionFileStatus.fileCount = fileStatusResponse.fileCount;
                    conversionFileStatus.completedCount = fileStatusResponse.completedCount;
                    // The wire field ccTokensCount maps to tokenCount; the names differ between
                    // the reply model and the returned model.
                    conversionFileStatus.tokenCount = fileStatusResponse.ccTokensCount;

                    return conversionFileStatus;
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown Connecting to Conversion Service: " + ex.ToString());
                return conversionFileStatus;
            }

            return conversionFileStatus;
        }

        /// <summary>
        /// Returns the single step chosen by GetLastStepAsync, or -1 on failure. isV1Conversion
        /// picks the v1 or v2 conversion-info route. Both get the tenant id appended, and the same
        /// helper parses either reply as a list of LastStepDataModel.
        /// </summary>
        public async Task<int> GetConversionLastStepAsync(string dpmsTenantId, string authenticationToken, bool isV1Conversion)
        {
            UtilitiesLogger.LogMessage("Getting Last Conversion Step for DpmsTenantId: " + dpmsTenantId);
            var appSettings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            var conversionBaseUrl = appSettings.AppSettings.Settings["epaymentsConversionBaseAddress"].Value;

            conversionBaseUrl += appSettings.AppSettings.Settings["ePaymentsEndpointUrl"].Value;
            if (isV1Conversion)
            {
                conversionBaseUrl += appSettings.AppSettings.Settings["v1GetConversionInfoEndpointUrl"].Value;
            }
            else
            {
                conversionBaseUrl += appSettings.AppSettings.Settings["v2GetConversionInfoEndpointUrl"].Value;
            }
            // The tenant id is appended without a separator, as in GetConversionJobIdAsync.
            conversionBaseUrl += dpmsTenantId;
            try
            {
                TenantLastStepModel lastStepData = await GetLastStepAsync(dpmsTenantId, conversionBaseUrl, authenticationToken);
                if (lastStepData.ResponseCode == HttpStatusCode.OK)
                {
                    // An empty reply list also comes back as -1 with OK, so -1 can mean either
                    // failure or no recorded steps.
                    return lastStepData.LastStep;
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown Connecting to Conversion Service: " + ex.ToString());
                return -1;
            }

            return -1;
        }

        /// <summary>
        /// Fetches converted card tokens, keeping only each token's DpmsTokenId. Any failure yields
        /// an empty list, the same result as a reply with no tokens.
        /// </summary>
        public async Task<List<ConvertedCcTokenData>> GetConvertedCcTokensListAsync(string authenticationToken)
        {
            List<ConvertedCcTokenData> convertedTokens = new List<ConvertedCcTokenData>();
            UtilitiesLogger.LogMessage("Getting Converted Tokens"); 
            
            var appSettings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            var conversionBaseUrl = appSettings.AppSettings.Settings["epaymentsConversionBaseAddress"].Value;

            conversionBaseUrl += appSettings.AppSettings.Settings["ePaymentsEndpointUrl"].Value;
            conversionBaseUrl += appSettings.AppSettings.Settings["getConvertedCcTokensUrl"].Value;

            try
            {
                // The helper returns a non-null list on every path, and the catch keeps the list
                // created above, so this method never returns null.
                convertedTokens = await GetConvertedCcTokensAsync(conversionBaseUrl, authenticationToken);
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown Connecting to Conversion Service: " + ex.ToString());
            }

            return convertedTokens;
        }

        /// <summary>
        /// Follows the same flow as the card-token method, but against getConvertedAchTokensUrl.
        /// Each entry keeps the token id, guarantor id, last-four account digits and cardholder
        /// name from the reply.
        /// </summary>
        public async Task<List<AchTokenJsonData>> GetConvertedAchTokensListAsync(string authenticationToken)
        {
            List<AchTokenJsonData> convertedTokens = new List<AchTokenJsonData>();
            UtilitiesLogger.LogMessage("Getting Converted Tokens");

            var appSettings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            var conversionBaseUrl = appSettings.AppSettings.Settings["epaymentsConversionBaseAddress"].Value;

            conversionBaseUrl += appSettings.AppSettings.Settings["ePaymentsEndpointUrl"].Value;
            conversionBaseUrl += appSettings.AppSettings.Settings["getConvertedAchTokensUrl"].Value;

            try
            {
                convertedTokens = await GetConvertedAchTokensAsync(conversionBaseUrl, authenticationToken);
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown Connecting to Conversion Service: " + ex.ToString());
            }

            return convertedTokens;
        }

        /// <summary>
        /// Looks up merchant details for a merchant and tenant, returning the private overload's
        /// model when it reports OK and a fresh MerchantResponseModel otherwise. This four-argument
        /// overload calls the private two-argument overload of the same name.
        /// </summary>
        public async Task<MerchantResponseModel> GetDpmsMerchantInfoAsync(string dpmsMerchantId, string dpmsTenantId, string authenticationToken, bool checkAchCredentials)
        {
            UtilitiesLogger.LogMessage("Get MerchantId - GetDpmsMerchantInfo");
            MerchantResponseModel merchantInfoResponse = new MerchantResponseModel();

            var appSettings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            UtilitiesLogger.LogMessage("Setting Tls Version");
            // The private helper calls SetTlsVersion again before sending, so on this path it runs
            // twice.
            ConversionUtilities.SetTlsVersion();

            UtilitiesLogger.LogMessage(string.Format("\tEpaymentServiceCommunicator::GetMerchantIdInfo - checkAchCredientals - {0}\n", checkAchCredentials ? "true" : "false"));

            var conversionBaseUrl = appSettings.AppSettings.Settings["epaymentsConversionBaseAddress"].Value;
            conversionBaseUrl += appSettings.AppSettings.Settings["ePaymentsEndpointUrl"].Value;
            // string.Format renders a bool as True or False, so {2} in the getMerchantId template
            // receives that capitalised text, while the log line above writes the same flag in
            // lower case.
            conversionBaseUrl += string.Format(appSettings.AppSettings.Settings["getMerchantId"].Value, dpmsMerchantId, dpmsTenantId, checkAchCredentials);

            UtilitiesLogger.LogMessage("Get Merchant Id URL: " + conversionBaseUrl);

            try
            {
                // The private helper assigns the same token again before its GET, so the header is
                // in place either way.
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationToken);
                if (string.IsNullOrEmpty(conversionBaseUrl))
                {
                    UtilitiesLogger.LogMessage("Conversion GetLast Step URL is empty");
                    return merchantInfoResponse;
                }

                MerchantResponseModel merchantResponse = await GetDpmsMerchantInfoAsync(conversionBaseUrl, authenticationToken);
                if (merchantResponse.ResponseCode == HttpStatusCode.OK)
                {
                    merchantInfoResponse = merchantResponse;
                    merchantInfoResponse.ResponseCode = merchantResponse.ResponseCode;
                    return merchantInfoResponse;
                }
                else
                {
                    UtilitiesLogger.LogMessage("Failed to get Merchant Info - GetDpmsMerchantInfo");
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown Attempting to get the DPMS Merchant Info: " + ex.ToString());
            }
            return merchantInfoResponse;
        }

        /// <summary>
        /// Exchanges a username and password for a token. This overload fills
        /// AuthenticationDataJson, tagging sender as "Conversion", and the private overload POSTs
        /// it as JSON. It returns the token text, or string.Empty when the reply has no token, is
        /// not OK, or the call throws.
        /// </summary>
        public async Task<string> PostAuthenticationTokenAsync(AuthenticationInfo authenticationInfo)
        {
            var authenticationDataJson = new AuthenticationDataJson();
            authenticationDataJson.username = authenticationInfo.Username;
            authenticationDataJson.password = authenticationInfo.Password;
            authenticationDataJson.sender = "Conversion";
            UtilitiesLogger.LogMessage("Getting Authentication Token");

            var appSettings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            // Authentication uses its own base address and endpoint keys, separate from the
            // conversion service settings used elsewhere.
            var authenticationBaseUrl = appSettings.AppSettings.Settings["authenticationBaseAddress"].Value;

            authenticationBaseUrl += appSettings.AppSettings.Settings["authenticationEndPointUrl"].Value;
            try
            {
                AuthenticationResponse authToken = await PostAuthenticationTokenAsync(authenticationBaseUrl, authenticationDataJson);
                // The private overload returns a fresh AuthenticationResponse on failure, so an
                // empty Token is what signals failure here. If an OK body deserialises to null,
                // reading Token throws and the catch returns string.Empty.
                if(!string.IsNullOrEmpty(authToken.Token))
                { 
                    return authToken.Token;
                }
            }
            catch(Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown Connecting to Conversion Service: " + ex.ToString());
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reports a finished blob upload by POSTing the caller's JSON, as given, to the
        /// blobUploadSuccess route. It returns true only when the service answers 200 OK;
        /// jsonRequest is neither validated nor re-serialised.
        /// </summary>
        public async Task<bool> PostBlobUploadSuccessAsync(string jsonRequest, string authenticationToken)
        {
            bool retVal = false;

            UtilitiesLogger.LogMessage("Setting Blob Upload Success");

            var appSettings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            var conversionBaseUrl = appSettings.AppSettings.Settings["epaymentsConversionBaseAddress"].Value;

            conversionBaseUrl += appSettings.AppSettings.Settings["ePaymentsEndpointUrl"].Value;
            conversionBaseUrl += appSettings.AppSettings.Settings["blobUploadSuccess"].Value;

            try
            {
                ServiceResponse response = await PostBlobUploadResultsAsync(jsonRequest, conversionBaseUrl, authenticationToken);
                // Any other status gives false, including the BadGateway the helper sets for an
                // empty URL and the BadRequest it sets after an exception.
                if (response.statusCode == HttpStatusCode.OK)
                {
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown Connecting to Conversion Service: " + ex.ToString());
            }

            return retVal;
        }

        /// <summary>
        /// Starts a conversion batch for the tenant by POSTing an empty JSON object to the start
        /// route. It returns the JobId from the reply, or Guid.Empty when the reply is not OK or an
        /// exception occurs.
        /// </summary>
        public async Task<Guid> PostConversionBatchStartAsync(string dpmsTenantId, string authenticationToken)
        {
            Guid retVal = System.Guid.Empty;

            UtilitiesLogger.LogMessage("Setting Merchant Conversion Complete");
            UtilitiesLogger.LogMessage("DpmsTenantId: " + dpmsTenantId);

            var appSettings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            var conversionBaseUrl = appSettings.AppSettings.Settings["epaymentsConversionBaseAddress"].Value;

            conversionBaseUrl += appSettings.AppSettings.Settings["ePaymentsEndpointUrl"].Value;
            conversionBaseUrl += string.Format(appSettings.AppSettings.Settings["setConversionStartEndpointURl"].Value, dpmsTenantId);

            try
            {
                // PostLastStepRequestAsync parses the reply as LastStepDataModel; only JobId is
                // used from it here.
                V1ConversionJobModel response = await PostLastStepRequestAsync(conversionBaseUrl, authenticationToken);
                if (response.ResponseCode == HttpStatusCode.OK)
                {
                    retVal = response.JobId;
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown Connecting to Conversion Service: " + ex.ToString());
            }

            return retVal;
        }

        /// <summary>
        /// Uploads the token JSON to an already-built blob URL. HTTP allows a successful PUT to
        /// answer 200 or 201, so both count as success; every other status and any exception give
        /// false.
        /// </summary>
        public async Task<bool> PutBlobFileAsync(string tokensJson, string blobUploadUrl)
        {
            bool retVal = false; 
            try
            {
                ServiceResponse postTokensResponse = await PutBlobFileUploadAsync(tokensJson, blobUploadUrl);
                if (postTokensResponse.statusCode == HttpStatusCode.OK ||
                    postTokensResponse.statusCode == HttpStatusCode.Created)
                {
                    retVal = true;
                    return retVal;
                }
                else
                {
                    UtilitiesLogger.LogMessage("Failed to upload blob JSON Conversion cannot continue - PutTokenData");
                }
            }
            catch(Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown Connecting to Conversion Service: " + ex.ToString());
                return retVal;
            }
            return retVal;
        }

        /// <summary>
        /// Records the tenant's current step, with isV1Conversion choosing the v1 or v2 route
        /// template. It returns true only for a 200 OK; the reply body is never parsed.
        /// </summary>
        public async Task<bool> PutConversionLastStepAsync(string dpmsTenantId, int lastStep, string authenticationToken, bool isV1Conversion)
        {
            bool retVal = false;
            UtilitiesLogger.LogMessage("Setting Last Conversion Step");
            UtilitiesLogger.LogMessage("DpmsTenantId: " + dpmsTenantId);
            UtilitiesLogger.LogMessage("LastStep: " + lastStep.ToString());

            var appSettings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            var conversionBaseUrl = appSettings.AppSettings.Settings["epaymentsConversionBaseAddress"].Value;

            conversionBaseUrl += appSettings.AppSettings.Settings["ePaymentsEndpointUrl"].Value;
            if(isV1Conversion)
            { 
                // Example: tenant id T1 with lastStep 3 fills {0} with T1 and {1} with 3, the int
                // rendered as its decimal text. The v2 template below takes the same two arguments
                // in the same order.
                conversionBaseUrl += string.Format(appSettings.AppSettings.Settings["setConversionLastStepEndpointURl"].Value, dpmsTenantId, lastStep);
            }
            else
            {
                conversionBaseUrl += string.Format(appSettings.AppSettings.Settings["v2SetConversionLastStepEndpointURl"].Value, dpmsTenantId, lastStep);
            }

            try 
            {
                V1ConversionJobModel response = await PutLastStepRequestAsync(conversionBaseUrl, authenticationToken);
                if (response.ResponseCode == HttpStatusCode.OK)
                {
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown Connecting to Conversion Service: " + ex.ToString());
            }

            return retVal;
        }

        /// <summary>
        /// GETs the blob upload details and copies fileName, JobId and FileUploadUrl into a new
        /// model marked OK. It assigns no Authorization header, so the request carries whatever the
        /// shared client holds; GetBlobUploadUrlAsync sets that just before calling.
        /// </summary>
        private static async Task<BlobUrlModel> GetBlobUrlAsync(string conversionUrl, string authenticationToken)
        {
            BlobUrlModel getResponse = new BlobUrlModel();

            try
            {
                UtilitiesLogger.LogMessage("GET Blob Url - GetBlobUrlAsync");
                HttpResponseMessage result = await Client.GetAsync(conversionUrl);
                // The body read is started before the status check so both branches can use it:
                // the OK branch awaits it, and the failure branch blocks on .Result. That returns
                // promptly because GetAsync has already buffered the content by default.
                Task<string> resultTask = result.Content.ReadAsStringAsync();

                if (result.StatusCode == HttpStatusCode.OK)
                {
                    BlobUrlModel blobUrlResults = JsonConvert.DeserializeObject<BlobUrlModel>(await resultTask);
                    UtilitiesLogger.LogMessage("GET Successful");
                    UtilitiesLogger.LogMessage("Converesion Jobs Returned: " + blobUrlResults.ToString());
                    getResponse.fileName = blobUrlResults.fileName;
                    // If the reply has no JobId, calling ToString on the null value throws and the
                    // catch returns the fresh model.
                    getResponse.JobId = blobUrlResults.JobId.ToString();
                    getResponse.FileUploadUrl = blobUrlResults.FileUploadUrl;
                    getResponse.ResponseCode = HttpStatusCode.OK;
                    return getResponse;
                }
                else
                {
                    UtilitiesLogger.LogMessage("GET Failed: " + resultTask.Result);
                }
            }
            catch(Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown in GetRequest: " + ex.ToString());
                return getResponse;
            }

            return getResponse;
        }

        /// <summary>
        /// Fetches every conversion job recorded for a tenant and returns one V1ConversionJobModel
        /// per entry, each marked OK. Failures return the empty list, the same result as a reply
        /// with no jobs, so callers must look at Count rather than a status.
        /// </summary>
        private static async Task<List<V1ConversionJobModel>> GetDpmsTenantConversionInfoAsync(string conversionUrl, string authenticationToken)
        {
            List<V1ConversionJobModel> getResponseList = new List<V1ConversionJobModel>();

            try
            {
                UtilitiesLogger.LogMessage("Conversion URL: " + conversionUrl);
                UtilitiesLogger.LogMessage("Setting Tls Version");
                ConversionUtilities.SetTlsVersion();

                // Unlike GetBlobUrlAsync, this helper assigns the bearer header itself and does
                // not depend on the caller having done so.
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationToken);
                // The header is assigned before this empty-URL check, so even the early return
                // leaves the new token on the shared client.
                if (string.IsNullOrEmpty(conversionUrl))
                {
                    UtilitiesLogger.LogMessage("Conversion GetLast Step URL is empty");
                    return getResponseList;
                }

                UtilitiesLogger.LogMessage("GET Conversion Last step - GetLastStepAsync");
                HttpResponseMessage result = await Client.GetAsync(conversionUrl);
                Task<string> resultTask = result.Content.ReadAsStringAsync();

                if (result.StatusCode == HttpStatusCode.OK)
                {
                    List<V1ConversionJobModel> conversionJobResults = JsonConvert.DeserializeObject<List<V1ConversionJobModel>>(await resultTask);
                    UtilitiesLogger.LogMessage("GET Successful");
                    
                    foreach (V1ConversionJobModel conversionJobResult in conversionJobResults)
                    {

                        // Only BatchId, JobId and DpmsTenantId are copied from each parsed entry
                        // into a fresh model; LastStep and any other reply fields are dropped.
                        var conversionJobModel = new V1ConversionJobModel
                        {
                            BatchId = conversionJobResult.BatchId,
                            JobId = conversionJobResult.JobId,
                            DpmsTenantId = conversionJobResult.DpmsTenantId,
                            ResponseCode = HttpStatusCode.OK
                        };

                        UtilitiesLogger.LogMessage("DPMSTenantId: " + conversionJobResult.DpmsTenantId);
                        UtilitiesLogger.LogMessage("JobId: " + conversionJobResult.JobId.ToString());
                        getResponseList.Add(conversionJobModel);
                    }

                    return getResponseList;
                }
                else
                {
                    UtilitiesLogger.LogMessage("GET Failed: " + resultTask.Result);
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown in GetRequest: " + ex.ToString());
                return getResponseList;
            }

            return getResponseList;
        }

        /// <summary>
        /// GETs merchant details and returns the deserialised reply object itself, with
        /// ResponseCode set to OK. On a non-OK status, an empty URL or an exception, the fresh
        /// model created first is returned.
        /// </summary>
        private static async Task<MerchantResponseModel> GetDpmsMerchantInfoAsync(string requestUrl, string authenticationToken)
        {
            MerchantResponseModel merchantsResponse = new MerchantResponseModel();

            try
            {
                UtilitiesLogger.LogMessage("GetMerchants URL: " + requestUrl);
                UtilitiesLogger.LogMessage("Setting Tls Version");
                ConversionUtilities.SetTlsVersion();

                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationToken);
                if (string.IsNullOrEmpty(requestUrl))
                {
                    UtilitiesLogger.LogMessage("Conversion GetMerchantInfo URL is empty");
                    return merchantsResponse;
                }

                HttpResponseMessage result = await Client.GetAsync(requestUrl);
                Task<string> resultTask = result.Content.ReadAsStringAsync();
                
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    MerchantResponseModel details = JsonConvert.DeserializeObject<MerchantResponseModel>(await resultTask);
                    UtilitiesLogger.LogMessage("GET Successful");

                    // The whole reply object is passed through, so every field the service sends
                    // reaches the caller, not just a copied subset as in the other helpers.
                    merchantsResponse = details;
                    merchantsResponse.ResponseCode = HttpStatusCode.OK;

                    return merchantsResponse;
                }
                else
                {
                    UtilitiesLogger.LogMessage("GET Failed: " + resultTask.Result);
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown in GetRequest: " + ex.ToString());
                return merchantsResponse;
            }

            return merchantsResponse;
        }

        /// <summary>
        /// Reduces the tenant's list of last-step records to one step: a 4 anywhere stops the scan
        /// and wins, otherwise the highest value is kept. Example: [1, 3, 2] gives 3, and [1, 4, 5]
        /// stops at 4 and gives 4 even though 5 follows. An empty list leaves -1 but still reports
        /// OK.
        /// </summary>
        private static async Task<TenantLastStepModel> GetLastStepAsync(string dpmsTenantId, string conversionUrl, string authenticationToken)
        {
            TenantLastStepModel tenantLastStep = new TenantLastStepModel();

            try
            {
                UtilitiesLogger.LogMessage("Conversion URL: " + conversionUrl);
                UtilitiesLogger.LogMessage("Setting Tls Version");
                ConversionUtilities.SetTlsVersion();

                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationToken);
                if (string.IsNullOrEmpty(conversionUrl))
                {
                    UtilitiesLogger.LogMessage("Conversion GetLast Step URL is empty");
                    return tenantLastStep;
                }

                UtilitiesLogger.LogMessage("GET Conversion Last step - GetLastStepAsync");
                var result = await Client.GetAsync(conversionUrl);
                var resultTask = result.Content.ReadAsStringAsync();
                // -1 is the starting value, meaning no step seen yet, and is also what an empty
                // reply list produces.
                int lastStep = -1;
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    var getLastStepResults = JsonConvert.DeserializeObject<List<LastStepDataModel>>(await resultTask);
                    UtilitiesLogger.LogMessage("GET Successful");
                    // Loop through the last steps, return the highest one
                    foreach (var lastStepData in getLastStepResults)
                    {
                        UtilitiesLogger.LogMessage("DPMSTenantId: " + lastStepData.DpmsTenantId);
                        UtilitiesLogger.LogMessage("LastStep: " + lastStepData.LastStep.ToString());

                        // Check to see if any conversions that are in progress have been deleted.
                        // Maybe it has been deleted since then. Go figure.
                        // Not really sure how that can happen, but sometimes it ends in step 4 so don't want to hold it.
                        if (lastStepData.LastStep == 4)
                        {
                            lastStep = 4;
                            break;
                        }
                        // Keeps the maximum so far: from -1, an entry of 1 is taken; with current
                        // 1 and entry 3, 1 < 3 so 3 is kept; with current 3 and entry 2, neither
                        // clause holds and 3 stays.
                        if (lastStep < lastStepData.LastStep  ||
                            (lastStep == -1 && lastStepData.LastStep != -1))
                        { 
                            lastStep = lastStepData.LastStep;
                        }
                    }
                    // OK here means the reply was parsed, not that a step was found.
                    tenantLastStep.LastStep = lastStep;
                    tenantLastStep.ResponseCode = HttpStatusCode.OK;
                    return tenantLastStep;
                }
                else
                {
                    UtilitiesLogger.LogMessage("GET Failed: " + resultTask.Result);
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown in GetRequest: " + ex.ToString());
                return tenantLastStep;
            }

            return tenantLastStep;
        }

        /// <summary>
        /// Returns one model for the tenant's conversion: tenant, batch and job ids come from the
        /// first list entry, while LastStep is reduced across all entries by the loop below. An
        /// empty list skips the OK branch and returns the fresh model, whose ResponseCode is never
        /// set to OK here.
        /// </summary>
        private static async Task<V1ConversionJobModel> GetConversionJobAsync(string dpmsTenantId, string conversionUrl, string authenticationToken)
        {
            V1ConversionJobModel conversionJobModel = new V1ConversionJobModel();

            try
            {
                UtilitiesLogger.LogMessage("Conversion URL: " + conversionUrl);
                UtilitiesLogger.LogMessage("Setting Tls Version");
                ConversionUtilities.SetTlsVersion();

                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationToken);
                if (string.IsNullOrEmpty(conversionUrl))
                {
                    UtilitiesLogger.LogMessage("GetConversionJobAsync URL is empty");
                    return conversionJobModel;
                }

                UtilitiesLogger.LogMessage("GET Conversion Last step - GetConversionJobAsync");
                var result = await Client.GetAsync(conversionUrl);
                var resultTask = result.Content.ReadAsStringAsync();
                int lastStep = -1;
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    var getConversionJobResults = JsonConvert.DeserializeObject<List<V1ConversionJobModel>>(await resultTask);
                    UtilitiesLogger.LogMessage("GET Successful");
                    // Loop through the last steps, return the lowest one
                    foreach (V1ConversionJobModel conversionJobResult in getConversionJobResults)
                    {
                        UtilitiesLogger.LogMessage("DPMSTenantId: " + conversionJobResult.DpmsTenantId);
                        UtilitiesLogger.LogMessage("LastStep: " + conversionJobResult.LastStep.ToString());
                        // Trace: entries with steps [3, 2] go from -1 to 3 by the second clause,
                        // the first real value, then from 3 to 2 by the first clause, leaving 2.
                        if (lastStep > conversionJobResult.LastStep ||
                            (lastStep == -1 && conversionJobResult.LastStep != -1))
                        {
                            lastStep = conversionJobResult.LastStep;
                        }
                    }
                    // The ids come from element 0 no matter which entry supplied the chosen step.
                    if (getConversionJobResults.Count > 0)
                    {
                        conversionJobModel.LastStep = lastStep;
                        conversionJobModel.DpmsTenantId = getConversionJobResults[0].DpmsTenantId;
                        conversionJobModel.BatchId = getConversionJobResults[0].BatchId;
                        conversionJobModel.JobId = getConversionJobResults[0].JobId;
                        conversionJobModel.ResponseCode = HttpStatusCode.OK;
                        return conversionJobModel;
                    }
                }
                else
                {
                    UtilitiesLogger.LogMessage("GET Failed: " + resultTask.Result);
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown in GetRequest: " + ex.ToString());
                return conversionJobModel;
            }

            return conversionJobModel;
        }

        /// <summary>
        /// GETs one job's status and copies status and jobId into a new model marked OK. After a
        /// non-OK reply the model keeps status -1 and is returned without OK. On an empty URL, or
        /// an exception before the default below is set, status keeps its constructed value.
        /// </summary>
        private static async Task<ConversionJobStatusJson> GetJobStatusAsync(string conversionUrl, string authenticationToken)
        {
            ConversionJobStatusJson conversionJobStatus = new ConversionJobStatusJson();

            try
            {
                UtilitiesLogger.LogMessage("Conversion URL: " + conversionUrl);
                UtilitiesLogger.LogMessage("Setting Tls Version");
                ConversionUtilities.SetTlsVersion();

                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationToken);
                if (string.IsNullOrEmpty(conversionUrl))
                {
                    UtilitiesLogger.LogMessage("GetJobStatusAsync URL is empty");
                    return conversionJobStatus;
                }

                UtilitiesLogger.LogMessage("GET Conversion Job Status - GetJobStatusAsync");
                var result = await Client.GetAsync(conversionUrl);
                var resultTask = result.Content.ReadAsStringAsync();
      
                // Default to an invalid status
                conversionJobStatus.status = -1;
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    var getConversionJobResult = JsonConvert.DeserializeObject<ConversionJobStatusJson>(await resultTask);
                    UtilitiesLogger.LogMessage("GET Successful");
                    conversionJobStatus.status = getConversionJobResult.status;
                    conversionJobStatus.jobId = getConversionJobResult.jobId;
                    conversionJobStatus.ResponseCode = HttpStatusCode.OK;
                }
                else
                {
                    UtilitiesLogger.LogMessage("GET Failed: " + resultTask.Result);
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown in GetRequest: " + ex.ToString());
                return conversionJobStatus;
            }

            return conversionJobStatus;
        }

        /// <summary>
        /// GETs the file progress counters for a job and copies fileCount, completedCount and
        /// ccTokensCount into a new model marked OK. On any failure the fresh model is returned
        /// without being marked OK.
        /// </summary>
        private static async Task<ConversionFileStatusJson> GetJobFileStatusAsync(string conversionUrl, string authenticationToken)
        {
            ConversionFileStatusJson conversionFileStatusModel = new ConversionFileStatusJson();

            try
            {
                UtilitiesLogger.LogMessage("Conversion URL: " + conversionUrl);
                UtilitiesLogger.LogMessage("Setting Tls Version");
                ConversionUtilities.SetTlsVersion();

                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationToken);
                if (string.IsNullOrEmpty(conversionUrl))
                {
                    UtilitiesLogger.LogMessage("GetJobFileStatusAsync URL is empty");
                    return conversionFileStatusModel;
                }

                UtilitiesLogger.LogMessage("GET Conversion File Status - GetJobFileStatusAsync");
                var result = await Client.GetAsync(conversionUrl);
                var resultTask = result.Content.ReadAsStringAsync();

                if (result.StatusCode == HttpStatusCode.OK)
                {
                    var getConversionStatusResult = JsonConvert.DeserializeObject<ConversionFileStatusJson>(await resultTask);
                    UtilitiesLogger.LogMessage("GET Successful");
                    conversionFileStatusModel.fileCount = getConversionStatusResult.fileCount;
                    conversionFileStatusModel.completedCount = getConversionStatusResult.completedCount;
                    conversionFileStatusModel.ccTokensCount = getConversionStatusResult.ccTokensCount;
                    conversionFileStatusModel.ResponseCode = HttpStatusCode.OK;
                }
                else
                {
                    UtilitiesLogger.LogMessage("GET Failed: " + resultTask.Result);
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown in GetRequest: " + ex.ToString());
                return conversionFileStatusModel;
            }

            return conversionFileStatusModel;
        }

        /// <summary>
        /// GETs converted card tokens, keeping only DpmsTokenId from each, and returns the empty
        /// list on every failure path.
        /// </summary>
        private static async Task<List<ConvertedCcTokenData>> GetConvertedCcTokensAsync(string requestUrl, string authenticationToken)
        {
            List<ConvertedCcTokenData> convertedTokens = new List<ConvertedCcTokenData>();

            try
            {
                UtilitiesLogger.LogMessage("Conversion URL: " + requestUrl);
                UtilitiesLogger.LogMessage("Setting Tls Version");
                ConversionUtilities.SetTlsVersion();

                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationToken);
                if (string.IsNullOrEmpty(requestUrl))
                {
                    UtilitiesLogger.LogMessage("Conversion GetConvertedCcTokensAsync URL is empty");
                    return convertedTokens;
                }
                var result = await Client.GetAsync(requestUrl);
                var resultTask = result.Content.ReadAsStringAsync();
                // The body is parsed for every status, before the status check. An error reply
                // whose body is not a token list throws here and lands in the catch, returning the
                // empty list, rather than reaching the GET Failed log below.
                var tokens = JsonConvert.DeserializeObject<List<TokenResponseJson>>(await resultTask);
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    UtilitiesLogger.LogMessage("GET Successful");
                    int count = 0;
                    // A body of JSON null parses to a null list; iterating it throws into the
                    // catch, which returns the empty list.
                    foreach(var token in tokens)
                    {
                        ConvertedCcTokenData convertedTokenData = new ConvertedCcTokenData
                        {
                            dpmsTokenId = token.DpmsTokenId
                        };
                        convertedTokens.Add(convertedTokenData);
                        count++;
                    }
                    return convertedTokens;
                }
                else
                {
                    UtilitiesLogger.LogMessage("GET Failed: " + resultTask.Result);
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown in GetRequest: " + ex.ToString());
                return convertedTokens;
            }

            return convertedTokens;
        }

        /// <summary>
        /// Same shape as the card-token helper, mapping each TokenResponseJson to AchTokenJsonData.
        /// Because parsing comes before the status check, a non-JSON error body also ends in the
        /// catch with an empty list.
        /// </summary>
        private static async Task<List<AchTokenJsonData>> GetConvertedAchTokensAsync(string requestUrl, string authenticationToken)
        {
            List<AchTokenJsonData> convertedTokens = new List<AchTokenJsonData>();

            try
            {
                UtilitiesLogger.LogMessage("Conversion URL: " + requestUrl);
                UtilitiesLogger.LogMessage("Setting Tls Version");
                ConversionUtilities.SetTlsVersion();

                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationToken);
                if (string.IsNullOrEmpty(requestUrl))
                {
                    UtilitiesLogger.LogMessage("Conversion GetConvertedAchTokensAsync URL is empty");
                    return convertedTokens;
                }
                var result = await Client.GetAsync(requestUrl);
                var resultTask = result.Content.ReadAsStringAsync();
                var tokens = JsonConvert.DeserializeObject<List<TokenResponseJson>>(await resultTask);
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    UtilitiesLogger.LogMessage("GET Successful");
                    int count = 0;
                    foreach(var token in tokens)
                    {
                        // Only these four fields are carried over. The account number field
                        // receives the reply's LastFourAccount value, and the account name
                        // receives CardholderName.
                        var convertedTokenData = new AchTokenJsonData
                        {
                            dpmsTokenId = token.DpmsTokenId,
                            dpmsGuarantorId = token.DpmsGuarantorId,
                            achAccountNumber = token.LastFourAccount,
                            achAccountName = token.CardholderName
                        };
                        convertedTokens.Add(convertedTokenData);
                        count++;
                    }
                    return convertedTokens;
                }
                else
                {
                    UtilitiesLogger.LogMessage("GET Failed: " + resultTask.Result);
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown in GetRequest: " + ex.ToString());
                return convertedTokens;
            }

            return convertedTokens;
        }
        
        /// <summary>
        /// Serialises the credentials with Json.NET and POSTs them as application/json, returning
        /// the parsed AuthenticationResponse on 200 OK. Every other path, including an empty URL, a
        /// non-OK status and an exception, returns the fresh AuthenticationResponse created first;
        /// the caller tests its Token for emptiness.
        /// </summary>
        private static async Task<AuthenticationResponse> PostAuthenticationTokenAsync(string authenticationUrl, AuthenticationDataJson authenticationDataJson)
        {
            AuthenticationResponse authToken = new AuthenticationResponse();

            try
            {
                UtilitiesLogger.LogMessage("Conversion URL: " + authenticationUrl);
                UtilitiesLogger.LogMessage("Setting Tls Version");
                ConversionUtilities.SetTlsVersion();

                StringContent jsonContent = new StringContent(JsonConvert.SerializeObject(authenticationDataJson));
                // StringContent defaults to text/plain, so this line is what makes the service
                // receive the body as JSON; the helpers below do the same.
                jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                if (string.IsNullOrEmpty(authenticationUrl))
                {
                    UtilitiesLogger.LogMessage("Authentication URL is empty");
                    return authToken;
                }
                UtilitiesLogger.LogMessage("POST Authentication Token");
                var post = await Client.PostAsync(authenticationUrl, jsonContent);
                var postResult = post.Content.ReadAsStringAsync();
                if (post.StatusCode == HttpStatusCode.OK)
                {
                    UtilitiesLogger.LogMessage("POST Successful");
                    authToken = JsonConvert.DeserializeObject<AuthenticationResponse>(await postResult);
                    return authToken;
                }
                else
                {
                    UtilitiesLogger.LogMessage("POST Failed - Status Code: " + post.StatusCode.ToString());
                    UtilitiesLogger.LogMessage("POST Failed: " + await postResult);
                    return authToken;
                }
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown Connecting to Conversion Service: " + ex.ToString());
                return authToken;
            }
        }

        /// <summary>
        /// POSTs the caller's JSON unchanged and maps the outcome to a ServiceResponse status: OK
        /// on success, the service's own status on other replies, BadGateway for an empty URL and
        /// BadRequest for any exception. The two local codes only signal failure and do not come
        /// from a server.
        /// </summary>
        private static async Task<ServiceResponse> PostBlobUploadResultsAsync(string jsonRequest, string conversionUrl, string authenticationToken)
        {
            ServiceResponse postResponse = new ServiceResponse();

            try
            {
                StringContent jsonContent = new StringContent(jsonRequest);
                UtilitiesLogger.LogMessage("Conversion URL: " + conversionUrl);
                UtilitiesLogger.LogMessage("Setting Tls Version");
                ConversionUtilities.SetTlsVersion();

                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationToken);
                jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                if (string.IsNullOrEmpty(conversionUrl))
                {
                    UtilitiesLogger.LogMessage("POST URL is empty");
                    postResponse.statusCode = HttpStatusCode.BadGateway;
                    return postResponse;
                }
                UtilitiesLogger.LogMessage("Calling POST");
                var response = await Client.PostAsync(conversionUrl, jsonContent);
                UtilitiesLogger.LogMessage("POST returned");
                var responseBodyTask = response.Content.ReadAsStringAsync();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    UtilitiesLogger.LogMessage("POST Success");
                    postResponse.statusCode = HttpStatusCode.OK;
                    return postResponse;
                }
                else
                {
                    UtilitiesLogger.LogMessage("POST Failed - Status Code: " + response.StatusCode.ToString());

                    // The using block disposes the response content once its body is logged; the
                    // status copied below reads only the response's StatusCode.
                    using (var res = response.Content)
                    {
                        var apiResponse = res.ReadAsStringAsync().Result;
                        UtilitiesLogger.LogMessage("POST Failed: " + apiResponse);
                    }
                }
                // Reached only for non-OK replies; the server's status is passed back so the
                // caller can log or compare it.
                postResponse.statusCode = response.StatusCode;
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown in PostBlobUploadSuccessAsync: " + ex.ToString());
                postResponse.statusCode = HttpStatusCode.BadRequest;
                return postResponse;
            }

            return postResponse;
        }

        /// <summary>
        /// POSTs an empty JSON object and, on 200 OK, copies LastStep, DpmsTenantId, BatchId and
        /// JobId from the LastStepDataModel reply into a V1ConversionJobModel. LastStep starts at
        /// -1 so a failed call reports no step. ResponseCode carries the server status, BadGateway
        /// for an empty URL or BadRequest for an exception.
        /// </summary>
        private static async Task<V1ConversionJobModel> PostLastStepRequestAsync(string conversionUrl, string authenticationToken)
        {
            V1ConversionJobModel postResponse = new V1ConversionJobModel();
            postResponse.LastStep = -1;
            try
            {
                // The tenant id travels in the route, so the body is only the two-character JSON
                // object {}.
                StringContent jsonContent = new StringContent("{}");
                UtilitiesLogger.LogMessage("Conversion URL: " + conversionUrl);
                UtilitiesLogger.LogMessage("Setting Tls Version");
                ConversionUtilities.SetTlsVersion();

                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationToken);
                jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                if (string.IsNullOrEmpty(conversionUrl))
                {
                    UtilitiesLogger.LogMessage("POST URL is empty");
                    postResponse.ResponseCode = HttpStatusCode.BadGateway;
                    return postResponse;
                }
                UtilitiesLogger.LogMessage("Calling POST");
                var response = await Client.PostAsync(conversionUrl, jsonContent);
                UtilitiesLogger.LogMessage("POST returned");
                var responseBodyTask = response.Content.ReadAsStringAsync();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    UtilitiesLogger.LogMessage("POST Success");
                    // If the body is JSON null, reading LastStep throws and the catch sets
                    // BadRequest, leaving LastStep at -1.
                    var lastStepResult = JsonConvert.DeserializeObject<LastStepDataModel>(await responseBodyTask);
                    postResponse.LastStep = lastStepResult.LastStep;
                    postResponse.DpmsTenantId = lastStepResult.DpmsTenantId;
                    postResponse.BatchId = lastStepResult.BatchId;
                    postResponse.JobId = lastStepResult.JobId;
                    postResponse.ResponseCode = HttpStatusCode.OK;
                    return postResponse;
                }
                else
                {
                    UtilitiesLogger.LogMessage("POST Failed - Status Code: " + response.StatusCode.ToString());

                    using (HttpContent content = response.Content)
                    {
                        var apiResponse = content.ReadAsStringAsync().Result;
                        UtilitiesLogger.LogMessage("POST Failed: " + apiResponse);
                    }
                }
                postResponse.ResponseCode = response.StatusCode;
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown in PostLastStepRequestAsync: " + ex.ToString());
                postResponse.ResponseCode = HttpStatusCode.BadRequest;
                return postResponse;
            }

            return postResponse;
        }

        /// <summary>
        /// PUTs the JSON to a blob upload URL as a block blob. It first removes the bearer
        /// Authorization header from the shared client, so the conversion service token is not sent
        /// with this request. It then adds x-ms-blob-type: BlockBlob, which the Azure Blob Storage
        /// Put Blob operation requires.
        /// </summary>
        private static async Task<ServiceResponse> PutBlobFileUploadAsync(string jsonRequest, string blobUploadUrl)
        {
            ServiceResponse putResponse = new ServiceResponse();

            try
            {
                StringContent jsonContent = new StringContent(jsonRequest);
                jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // Removing the header changes the shared client. Each method here that calls the
                // conversion service reassigns Authorization before sending, so those calls still
                // carry a token afterwards.
                if (Client.DefaultRequestHeaders.Contains("Authorization"))
                {
                    Client.DefaultRequestHeaders.Remove("Authorization");
                }

                // The Contains check keeps Add from appending a second value on repeated uploads.
                // The header then stays in the client's defaults and goes out with every later
                // request on Client, not only blob uploads.
                if (!Client.DefaultRequestHeaders.Contains("x-ms-blob-type"))
                {
                    Client.DefaultRequestHeaders.Add("x-ms-blob-type", "BlockBlob");
                }

                UtilitiesLogger.LogMessage("Calling PUT");
                // An empty or malformed blobUploadUrl makes PutAsync throw, which the catch maps
                // to BadRequest.
                HttpResponseMessage response = await Client.PutAsync(blobUploadUrl, jsonContent);
                UtilitiesLogger.LogMessage("PUT returned");
                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                {
                    UtilitiesLogger.LogMessage("PUT Success");
                    putResponse.statusCode = response.StatusCode;
                    return putResponse;
                }
                // The failure body is read only for the log; the real status is still returned so
                // the caller sees the server's code.
                UtilitiesLogger.LogMessage("PUT Failed - Status Code: " + response.StatusCode.ToString() + "\n Response Content:" + await response.Content.ReadAsStringAsync());
                putResponse.statusCode = response.StatusCode;
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown in PutBlobFileUploadAsync: " + ex.ToString());
                putResponse.statusCode = HttpStatusCode.BadRequest;
            }

            return putResponse;
        }

        /// <summary>
        /// PUTs an empty JSON object to the last-step route and reports only the status: OK on 200,
        /// the server's code otherwise, BadGateway for an empty URL and BadRequest for an
        /// exception. LastStep stays fixed at 0 and the success body is never parsed, so the caller
        /// must rely on ResponseCode alone.
        /// </summary>
        private static async Task<V1ConversionJobModel> PutLastStepRequestAsync(string conversionUrl, string authenticationToken)
        {
            V1ConversionJobModel putResponse = new V1ConversionJobModel();
            putResponse.LastStep = 0;

            try
            {
                StringContent jsonContent = new StringContent("{}");
                UtilitiesLogger.LogMessage("Conversion URL: " + conversionUrl);
                UtilitiesLogger.LogMessage("Setting Tls Version");
                ConversionUtilities.SetTlsVersion();

                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationToken);
                jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                if (string.IsNullOrEmpty(conversionUrl))
                {
                    UtilitiesLogger.LogMessage("PUT URL is empty");
                    putResponse.ResponseCode = HttpStatusCode.BadGateway;
                    return putResponse;
                }
                UtilitiesLogger.LogMessage("Calling PUT");
                var response = await Client.PutAsync(conversionUrl, jsonContent);
                UtilitiesLogger.LogMessage("PUT returned");
                var responseBodyTask = response.Content.ReadAsStringAsync();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    UtilitiesLogger.LogMessage("PUT Success");
                    putResponse.ResponseCode = HttpStatusCode.OK;
                    return putResponse;
                }
                else
                {
                    UtilitiesLogger.LogMessage("PUT Failed - Status Code: " + response.StatusCode.ToString());

                    // As in the POST helpers, the content is disposed once the failure body is
                    // logged; the status assignment below reads only the response's StatusCode.
                    using (HttpContent content = response.Content)
                    {
                        var apiResponse = content.ReadAsStringAsync().Result;
                        UtilitiesLogger.LogMessage("PUT Failed: " + apiResponse);
                    }
                }
                putResponse.ResponseCode = response.StatusCode;
            }
            catch (Exception ex)
            {
                UtilitiesLogger.LogMessage("Exception Thrown in PutLastStepRequestAsync: " + ex.ToString());
                putResponse.ResponseCode = HttpStatusCode.BadRequest;
                return putResponse;
            }

            return putResponse;
        }
    }
}
