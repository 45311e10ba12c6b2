/*
 * Exposes a COM-callable payments API that a host application drives through integer result codes
 * and out or ref parameters. Session settings such as tenant, credentials, device, cardholder
 * defaults and practice header live in static properties that later calls read. Server work goes
 * through PaymentsWebClient, and interactive work opens modal WPF windows bound to view models;
 * after each window closes, the method starts the view model's cleanup, reads its
 * TransactionStatus and waits for cleanup before returning. The static constructor prepares the
 * process first: it hooks assembly resolution, ensures a WPF Application exists, and configures
 * logging and TLS. Each public method logs entry and exit and turns exceptions into Result codes.
 */
using EPayments.Contracts.Payments;
using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient.Models;
using EPaymentsBELSAZOClient.Native.Data;
using EPaymentsBELSAZOClient.Security;
using EPaymentsBELSAZOClient.Utilities;
using EPaymentsBELSAZOClient.ViewModels;
using EPaymentsBELSAZOClient.Views;
using log4net;
using log4net.Appender;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace EPaymentsBELSAZOClient
{
    [ComVisible(true)]
    [Guid("8853DE25-A15B-4B51-99DB-9B91D52C0713")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PaymentsClient : PaymentsInterface
    {
        /// <summary>
        /// Runs once per AppDomain, before the first instance or static member is used. The static
        /// field initializers (logger, _loadedAssemblies) have already run at that point, so the
        /// resolver and logging below can use them.
        /// </summary>
        static PaymentsClient()
        {
            // Registered before anything else, so that a dependency that cannot be found during
            // the remaining setup, or later, is looked for beside this assembly rather than only
            // where the host process probes.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            // A COM host that is not itself a WPF application has no Application object. One is
            // created so the dialogs opened later have an application to belong to.
            if (Application.Current == null)
                new Application();
            // With explicit shutdown, closing a dialog (the only open window) does not end the
            // Application, so later calls can still open new dialogs in the same process.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // Logging is set up after the resolver but before TLS setup. Messages logged by the
            // resolver before this point go to whatever log4net configuration exists at that
            // moment.
            ConfigureLogging();

            TlsSupport.SetTlsVersion();

            // Emptying the cache here drops any assembly resolved during the steps above. The next
            // request for such an assembly goes back to the disk check.
            _loadedAssemblies.Clear();
        }

        /// <summary>
        /// Handles assemblies the runtime could not find by looking for "&lt;simple name&gt;.dll"
        /// in the directory of the executing assembly. Successful loads are cached by file name, so
        /// repeated requests return the same Assembly object. A missing file yields null, which
        /// leaves the runtime to report its normal load failure.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            logger.Info($"Attempting to resolve {args.Name} from {Assembly.GetExecutingAssembly().FullName} in {Environment.CurrentDirectory}...");

            // Satellite resource assemblies are declined outright. Returning null leaves resource
            // lookup to the runtime's own culture fallback instead of searching this directory for
            // them.
            if (args.Name.Contains(".resources"))
            {
                logger.Info("Returning null for resource file");
                return null;
            }
 
            // A display name looks like "Name, Version=..., Culture=..., PublicKeyToken=..."; only
            // the part before the first comma is kept. For example, "Newtonsoft.Json, Version=..."
            // becomes "Newtonsoft.Json.dll". Version and key are not checked, so whatever file of
            // that name sits there is loaded.
            var filename = args.Name.Split(',')[0] + ".dll";

            // The cache is consulted before the disk, so a second request for the same simple name
            // never touches the file system.
            if (_loadedAssemblies.TryGetValue(filename, out Assembly loadedAssembly))
            {
                logger.Info($"Returning previously loaded assembly {filename}");
                return loadedAssembly;
            }
                
            // The search location is the folder of this assembly's own file, not
            // Environment.CurrentDirectory, which the log line above records only for diagnosis.
            var fullPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), filename);
            logger.Info($"Now checking in {System.IO.Path.GetDirectoryName(fullPath)}...");

            if (System.IO.File.Exists(fullPath))
            {
                logger.Info("Loading " + fullPath);
                loadedAssembly = Assembly.LoadFrom(fullPath);
                // GetOrAdd keeps the first Assembly stored under this name. If two threads load at
                // once, both get back the same cached instance.
                return _loadedAssemblies.GetOrAdd(filename, loadedAssembly);
            }
            else
            {
                logger.Error($"File {fullPath} doesn't exist.");
                return null;
            }
        }

        /// <summary>
        /// Logger named after the class; where it writes depends on ConfigureLogging and on any
        /// path redirect applied by SetLog4NetFilePath.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(nameof(PaymentsClient));
        /// <summary>
        /// Keyed by the "&lt;simple name&gt;.dll" string built in CurrentDomain_AssemblyResolve. It
        /// is a concurrent dictionary because the resolve event can fire on any thread.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Assembly> _loadedAssemblies = new ConcurrentDictionary<string, Assembly>();

        /// <summary>
        /// Also used by TransactionDetails as the window title when the caller passes none.
        /// </summary>
        public const string ProductName = "Payment Manager";  // Used as default for screen headers

        /// <summary>
        /// Points logging to the path stored as ClientLogPath under the registry key named in the app config, if available.
        /// </summary>
        private static void ConfigureLogging()
        {
            // Reads log4net settings from this assembly's own .config file, located through the
            // assembly path rather than the host executable. It then reads the registry key named
            // by the "registryKey" app setting under HKEY_CURRENT_USER. If its ClientLogPath value
            // names an existing directory, or a rooted path whose parent directory can be created,
            // every FileAppender is pointed there. All exceptions are swallowed, so any failure
            // leaves the configured defaults in place.
            try
            {
                // Configure logging from app config
                var config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
                // log4net must be configured first, because SetLog4NetFilePath below only
                // re-targets appenders that this configuration has created.
                log4net.Config.XmlConfigurator.Configure(new FileInfo(config.FilePath));
                #region Dynamically set the log file location
                var appSettings = ((AppSettingsSection)config.GetSection("appSettings")).Settings;
                // For a missing "registryKey" setting, the settings indexer returns null and
                // reading .Value throws. That exception lands in the general catch, and logging
                // keeps its configured paths.
                var registryKey = appSettings["registryKey"].Value;
                // OpenSubKey returns null when the key does not exist, which simply skips the
                // redirect.
                var key = Registry.CurrentUser.OpenSubKey(registryKey);
                if (key != null)
                {
                    var path = key.GetValue("ClientLogPath");
                    if (path != null)
                    {
                        var filePath = path.ToString();
                        if (!filePath.IsNullOrEmpty())
                        {
                            // An existing directory is used as it stands. A rooted path that does
                            // not exist, such as D:\logs\client.log, first has its parent D:\logs
                            // created and is then used as the appender file. A relative path that
                            // does not exist is ignored.
                            if (Directory.Exists(filePath))
                            {
                                SetLog4NetFilePath(filePath);
                            }
                            else if (Path.IsPathRooted(filePath) && Directory.CreateDirectory(Path.GetDirectoryName(filePath)) != null)
                            {
                                SetLog4NetFilePath(filePath);
                            }
                        }
                    }
                }
                #endregion
            }
            catch (ArgumentException)
            {
                // Path APIs throw ArgumentException for an empty or malformed registry value;
                // logging then stays as configured from the app config.
                return; // Path empty in registry
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Re-targets every FileAppender in the default repository, which includes derived
        /// appenders such as RollingFileAppender. ActivateOptions is required for the new File
        /// value to take effect, because a log4net appender opens its file only when activated.
        /// </summary>
        private static void SetLog4NetFilePath(string filePath)
        {
            var appenders = LogManager.GetRepository().GetAppenders().OfType<FileAppender>().ToArray();
            foreach (FileAppender appender in appenders)
            {
                appender.File = filePath;
                appender.ActivateOptions();
            }
        }

        /// <summary>
        /// Shared by all instances in the AppDomain and null until SetDpmsTenantId runs. It is sent
        /// with merchant, receipt, report, region and configuration requests.
        /// </summary>
        public static string DpmsTenantId { get; set; }
        /// <summary>
        /// UserName and Password are set together by SetCredentials, which compares the incoming
        /// values against these to decide whether the security token is deleted.
        /// </summary>
        public static string UserName { get; set; }
        public static string Password { get; set; }

        /// <summary>
        /// Card device used by PrintReceiptOnDevice; it stays zero until SetDeviceId is called.
        /// </summary>
        public static int DeviceId { get; set; }

        // This is a default value in case the consumer application does not set an address.
        public static string DefaultCardholderStreetAddress { get; set; }
        /// <summary>
        /// The postal code, street address and cardholder name are copied into each Charge,
        /// CaptureCC and PaymentPlanData built below; they are null until
        /// SetDefaultCardholderAddress runs.
        /// </summary>
        public static string DefaultCardholderPostalCode { get; set; }
        public static string DefaultCardholderName { get; set; }
        public static int ReceiptDeviceId { get; set; }  // This is a setting/selection which is per tenant, perhaps we should not store it here
        /// <summary>
        /// PracticeName through Phone are set only by SetReceiptPractice and copied into every
        /// PrintReceiptRequest built in this class.
        /// </summary>
        public static string PracticeName { get; set; }
        public static string Address { get; set; }
        public static string City { get; set; }
        public static string State { get; set; }
        public static string Zip { get; set; }
        public static string Phone { get; set; }

        /// <summary>
        /// Later calls read DpmsTenantId instead of taking a tenant parameter, so this setter
        /// should run before them. GetMerchants, PrintReceipt and the report and receipt printing
        /// methods are among those calls.
        /// </summary>
        public void SetDpmsTenantId([MarshalAs(UnmanagedType.LPStr)]
            string dpmsTenantId)
        {
            logger.Debug($"Entered SetDpmsTenantId ({dpmsTenantId})");

            DpmsTenantId = dpmsTenantId;

            logger.Debug("Exiting SetDpmsTenantId");
        }

        /// <summary>
        /// On the first call both stored values are null, so the comparison is unequal and the
        /// token is deleted. After that the token survives only if both user name and password
        /// match the previous values; the same user with a new password still deletes it.
        /// </summary>
        public void SetCredentials([MarshalAs(UnmanagedType.LPStr)]
            string userName, [MarshalAs(UnmanagedType.LPStr)] string password)
        {
            logger.Debug($"Entered SetCredentials ({userName})");

            // PaymentsWebClient.DeleteSecurityToken runs only when a value differs, so repeating
            // the call with unchanged credentials leaves the web client's token alone.
            if (!userName.Equals(UserName) || !password.Equals(Password))
                PaymentsWebClient.DeleteSecurityToken();

            UserName = userName;
            Password = password;

            logger.Debug("Exiting SetCredentials");
        }

        public void SetDeviceId(int deviceId)
        {
            logger.Debug($"Entered SetDeviceId ({deviceId})");

            DeviceId = deviceId;

            logger.Debug("Exiting SetDeviceId");
        }

        public void SetDefaultCardholderAddress([MarshalAs(UnmanagedType.LPStr)] string defaultStreetAddress,
            [MarshalAs(UnmanagedType.LPStr)] string defaultZipCode, [MarshalAs(UnmanagedType.LPStr)] string defaultCardholderName)
        {
            logger.Debug($"Entered SetDefaultCardholderAddress ({defaultStreetAddress}, {defaultZipCode}, {defaultCardholderName})");

            DefaultCardholderStreetAddress = defaultStreetAddress;
            DefaultCardholderPostalCode = defaultZipCode;
            DefaultCardholderName = defaultCardholderName;

            logger.Debug("Exiting SetDefaultCardholderAddress");
        }

        /// <summary>
        /// Stores the practice header used on receipts. It does no validation and always returns
        /// Success, so null or empty values flow unchanged into later PrintReceiptRequest objects.
        /// </summary>
        public int SetReceiptPractice([MarshalAs(UnmanagedType.LPStr)] string practiceName,
            [MarshalAs(UnmanagedType.LPStr)] string address, [MarshalAs(UnmanagedType.LPStr)] string city,
            [MarshalAs(UnmanagedType.LPStr)] string state,
            [MarshalAs(UnmanagedType.LPStr)] string zip, [MarshalAs(UnmanagedType.LPStr)] string phone)
        {
            int result = (int)Result.Success;

            PracticeName = practiceName;
            Address = address;
            City = city;
            State = state;
            Zip = zip;
            Phone = phone;


            return result;
        }

        // Session: client application starts some sort of session to configure the EPayments Interface 
        // dpmsTenantId: identifier of the client application facility
        // externalMerchantId: identifier of merchant
        // dpmsMerchantId: practice management merchant facility id
        // dpmsMerchantName: practice management merchant facility name
        public int LinkMerchant([MarshalAs(UnmanagedType.LPStr)] string dpmsTenantId,
            [MarshalAs(UnmanagedType.LPStr)] string externalMerchantId, int dpmsMerchantId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsMerchantName)
        {
            // Links an external merchant id to the tenant's practice-management merchant by
            // sending a MerchantResult through PutMerchant. Any exception, including web errors,
            // is logged and returns Failure.
            logger.Debug($"Entered LinkMerchant with ({dpmsTenantId}, {externalMerchantId}, {dpmsMerchantId}, {dpmsMerchantName})");

            int result = (int)Result.Success;
            try
            {
                var webClient = PaymentsWebClient.CreateInstance();

                var merchant = new MerchantResult
                {
                    DpmsTenantId = dpmsTenantId,
                    ExternalMerchantId = externalMerchantId,
                    DpmsMerchantId = dpmsMerchantId,
                    DpmsMerchantName = dpmsMerchantName
                };

                // No result is read back; reaching the next line without an exception is what
                // counts as Success.
                webClient.PutMerchant(merchant);
            }
            catch (Exception ex)
            {
                logger.Error("Unhandled Exception during LinkMerchant", ex);
                logger.Debug($"Exiting LinkMerchant with ({(int)Result.Failure})");
                return (int)Result.Failure;
            }


            logger.Debug($"Exiting LinkMerchant with ({result})");
            return result;
        }


        /// <summary>
        /// Same as LinkMerchant, but it also sends paymentManagerMerchantId as MerchantId. Its log
        /// lines reuse the LinkMerchant name.
        /// </summary>
        public int LinkMerchantEx([MarshalAs(UnmanagedType.LPStr)] string dpmsTenantId,
            [MarshalAs(UnmanagedType.LPStr)] string externalMerchantId, int dpmsMerchantId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsMerchantName, int paymentManagerMerchantId)
        {
            logger.Debug($"Entered LinkMerchant with ({dpmsTenantId}, {externalMerchantId}, {dpmsMerchantId}, {dpmsMerchantName})");

            int result = (int)Result.Success;
            try
            {
                var webClient = PaymentsWebClient.CreateInstance();

                var merchant = new MerchantResult
                {
                    MerchantId = paymentManagerMerchantId,
                    DpmsTenantId = dpmsTenantId,
                    ExternalMerchantId = externalMerchantId,
                    DpmsMerchantId = dpmsMerchantId,
                    DpmsMerchantName = dpmsMerchantName
                };

                webClient.PutMerchant(merchant);
            }
            catch (Exception ex)
            {
                logger.Error("Unhandled Exception during LinkMerchant", ex);
                logger.Debug($"Exiting LinkMerchant with ({(int)Result.Failure})");
                return (int)Result.Failure;
            }


            logger.Debug($"Exiting LinkMerchant with ({result})");
            return result;
        }


        // Session: client application starts some sort of session to configure the EPayments Interface 
        // dpmsTenantId: identifier of the client application facility
        public int RegisterTenant([MarshalAs(UnmanagedType.LPStr)] string dpmsTenantId, [MarshalAs(UnmanagedType.LPStr)] string description)
        {
            // Web errors are not collapsed to Failure here as they are in LinkMerchant. WebUtils
            // maps the error response to a native status code, so callers can tell server
            // rejections apart from other exceptions.
            logger.Debug($"Entered RegisterTenant with ({dpmsTenantId}, {description}");

            int result = (int)Result.Success;
            try
            {
                var webClient = PaymentsWebClient.CreateInstance();

                var tenant = new Tenant()
                {
                    DpmsTenantId = dpmsTenantId,
                    Description = description
                };

                webClient.PostTenant(tenant);
            }
            catch (WebException ex)
            {
                logger.Error("Unhandled WebException during RegisterTenant", ex);
                var webUtils = new WebUtils();
                var response = webUtils.GetNativeStatusFromWebErrorResponse(ex);
                logger.Debug($"Exiting RegisterTenant with ({response})");
                return response;
            }
            catch (Exception ex)
            {
                logger.Error("Unhandled Exception during RegisterTenant", ex);
                logger.Debug($"Exiting RegisterTenant with ({(int)Result.Failure})");
                return (int)Result.Failure;
            }

            logger.Debug($"Exiting RegisterTenant with ({result})");
            return result;
        }

        /// <summary>
        /// Shows the details of one transaction in a modal window. The result is whatever
        /// TransactionStatus the view model holds after the window closes; an exception anywhere
        /// leaves Failure, with no error dialog shown.
        /// </summary>
        public int TransactionDetails([MarshalAs(UnmanagedType.LPStr)] string windowTitle,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId)
        {
            logger.Debug($"Entered TransactionDetails with ({windowTitle},{dpmsTransactionId})");

            int result = (int)Result.Failure;
            try
            {
                var dlg = new SingleTransactionWindow();
                var vm = new SingleTransactionDetailsViewModel(dpmsTransactionId);
                // A null or empty title falls back to ProductName.
                if (string.IsNullOrEmpty(windowTitle))
                    windowTitle = PaymentsClient.ProductName;

                dlg.Title = windowTitle;
                // The view model is created before the dialog is shown, and the dialog blocks
                // until the user closes it; only then is cleanup started and the status read.
                dlg.DataContext = vm;

                // Apparently blocking call
                dlg.ShowDialog();

                // Cleanup
                Task cleanupTask = vm.CleanupAsync();
                result = vm.TransactionStatus;
                // Wait on the background task so we don't kill the app before it's done
                cleanupTask.Wait();
                // No need to show the caller an error, because they can't do anything about it.
            }
            catch (Exception e)
            {
                logger.Error("Unhandled Exception during TransactionDetails", e);
            }

            logger.Debug($"Exiting TransactionDetails with ({result})");
            return result;
        }


        // PM-3072 credit to PW-23160
        public int TransactionDetailsForDateRange([MarshalAs(UnmanagedType.LPStr)] string windowTitle,
            [MarshalAs(UnmanagedType.LPStr)] string startDateString, [MarshalAs(UnmanagedType.LPStr)] string endDateString)
        {
            // Dates arrive as "yyyyMMdd" strings parsed with the en-US culture, and
            // TryParseExact's return value is ignored, so an unparseable string leaves
            // DateTime.MinValue. Each parsed value is midnight with unspecified kind, so it is
            // treated as local time and converted to UTC. For example, where local time is five
            // hours behind UTC, local midnight becomes 05:00 UTC of the same day.
            logger.Debug($"Entered TransactionDetailsForDateRange with ({windowTitle},{startDateString},{endDateString})");

            int result = (int)Result.Failure;
            try
            {
                DateTime startDate = new DateTime();
                DateTime endDate = new DateTime();

                CultureInfo provider = new CultureInfo("en-US");

                DateTime.TryParseExact(startDateString, "yyyyMMdd", provider, DateTimeStyles.None, out startDate);
                startDate = TimeZoneInfo.ConvertTimeToUtc(startDate, TimeZoneInfo.Local);

                DateTime.TryParseExact(endDateString, "yyyyMMdd", provider, DateTimeStyles.None, out endDate);
                endDate = TimeZoneInfo.ConvertTimeToUtc(endDate, TimeZoneInfo.Local);

                // The window title is handed to the view model here instead of being set on
                // dlg.Title, and no ProductName fallback is applied.
                var dlg = new TransactionDetailsView();
                var vm = new TransactionDetailsViewModel(windowTitle, startDate, endDate);
                dlg.DataContext = vm;

                // Apparently blocking call
                dlg.ShowDialog();

                // Cleanup
                Task cleanupTask = vm.CleanupAsync();
                result = vm.TransactionStatus;
                // Wait on the background task so we don't kill the app before it's done
                cleanupTask.Wait();
                // No need to show the caller an error, because they can't do anything about it.
            }
            catch (Exception e)
            {
                logger.Error("Unhandled Exception during TransactionDetailsForDateRange", e);
            }

            logger.Debug($"Exiting TransactionDetailsForDateRange with ({result})");
            return result;
        }


        /// <summary>
        /// Reprints the receipt of a transaction in the way that fits the region of its merchant.
        /// </summary>
        /// <param name="dpmsTransactionId"></param>
        /// <returns></returns>
        public int PrintReceipt([MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId)
        {
            // Looks up the merchant region of the transaction for the current tenant and
            // dispatches on it. GB reprints on the card device, CA prints a PDF after a prompt
            // captioned "Please Select", and any other country code prints a PDF without a prompt.
            // Lookup failures show an error dialog before returning.
            TransactionMerchantRegion merchantRegion;
            var webClient = PaymentsWebClient.CreateInstance();
            try
            {
                merchantRegion = webClient.GetTransactionMerchantRegion(DpmsTenantId, dpmsTransactionId);
                // An empty country code is treated as a failed lookup. The exception thrown here
                // is caught just below, so the user sees the message in the error dialog and the
                // caller gets Failure.
                if (string.IsNullOrEmpty(merchantRegion.CountryCode))
                {
                    throw new Exception("Unable to get region for given transaction");
                }
            }
            catch (WebException ex)
            {
                logger.Error("Unhandled WebException during PrintReceipt", ex);
                var webUtils = new WebUtils();
                webUtils.WebErrorResponseMessage(ex);
                DisplayErrorMsgDialog(ex.Message);
                // The dialog shows ex.Message, while the caller receives the native status that
                // WebUtils derives from the error response.
                var result = webUtils.GetNativeStatusFromWebErrorResponse(ex);
                logger.Debug($"Exiting PrintReceipt with ({result})");
                return result;
            }
            catch (Exception ex)
            {
                logger.Error("Unhandled Exception during PrintReceipt", ex);
                DisplayErrorMsgDialog(ex.Message);
                logger.Debug($"Exiting PrintReceipt with ({Result.Failure})");
                return (int)Result.Failure;
            }

            logger.Debug($"Found transaction {dpmsTransactionId} with region {merchantRegion.CountryCode}");
            // Compared against enum member names produced by nameof, so the match is
            // case-sensitive; "gb" would take the default branch.
            switch (merchantRegion.CountryCode)
            {
                case nameof(Region.GB):
                    return ReprintReceiptOnDevice(dpmsTransactionId);
                case nameof(Region.CA):
                    // A non-empty description is what makes PrintPDFReceipt show the print prompt;
                    // the null in the default branch prints without asking.
                    return PrintPDFReceipt(dpmsTransactionId, "Please Select", merchantRegion.CountryCode);
                default:
                    return PrintPDFReceipt(dpmsTransactionId, null, merchantRegion.CountryCode);
            }
        }


        // dpmsTransactionId: identifier of client application transaction which to reprint
        public int PrintPDFReceipt(string dpmsTransactionId, string description, string countryCode = "US")
        {
            // Optionally prompts first, when description is non-empty, letting the user cancel or
            // choose a language. It then asks the server for a receipt PDF built from the stored
            // practice details, local time zone, country code and language, and prints it. A
            // cancelled or failed prompt returns before any server call.
            logger.Debug($"Entered PrintPDFReceipt with ({dpmsTransactionId}, {description}, {countryCode})");

            int result = (int)Result.Failure;
            // Language used when no prompt is shown; the prompt may replace it with the user's
            // choice.
            string language = "en-US";
            
            // PW-182513: Show print prompt on canada transaction even if original receipt doesnt print
            if (!string.IsNullOrEmpty(description))
            {
                Tuple<Result, string> promptReceiptData = PromptForPrintReceipt(description, countryCode, language);
                result = (int)promptReceiptData.Item1;
                language = promptReceiptData.Item2;
                // Any non-Success prompt result, Cancel included, returns here without printing.
                if (result != (int)Result.Success)
                {
                    logger.Debug($"Exiting PrintPDFReceipt with ({result}, {language})");
                    return result;
                }
            }

            var webClient = PaymentsWebClient.CreateInstance();
            try
            {
                // The request carries the static practice fields from SetReceiptPractice and the
                // machine's local time zone id, so the time zone is named rather than applied to
                // any value on this side.
                var printReceiptRequest = new PrintReceiptRequest()
                {
                    DpmsTransactionId = dpmsTransactionId,
                    DpmsTenantId = DpmsTenantId,
                    PracticeName = PracticeName,
                    Address = Address,
                    City = City,
                    State = State,
                    Zip = Zip,
                    Phone = Phone,

                    TimezoneId = TimeZoneInfo.Local.Id,
                    CountryCode = countryCode,
                    Language = language
                };

                Stream receiptFormFileStream = webClient.PostPrintReceipt(printReceiptRequest);
                // A null stream means the server produced no PDF. The exception thrown here is
                // caught below and shown in the error dialog, and the method returns Failure.
                if (receiptFormFileStream == null)
                {
                    throw new Exception("Server could not create PDF file");
                }
                PrintUtilities.PrintPDF(dpmsTransactionId, receiptFormFileStream);
                result = (int)Result.Success;
            }
            catch (WebException ex)
            {
                logger.Error("Unhandled WebException during PrintPDFReceipt", ex);
                var webUtils = new WebUtils();
                webUtils.WebErrorResponseMessage(ex);
                DisplayErrorMsgDialog(ex.Message);
                var response = webUtils.GetNativeStatusFromWebErrorResponse(ex);
                logger.Debug($"Exiting PrintPDFReceipt with ({response})");
                return response;
            }
            catch (Exception ex)
            {
                logger.Error("Unhandled Exception during PrintPDFReceipt", ex);
                DisplayErrorMsgDialog(ex.Message);
                logger.Debug($"Exiting PrintPDFReceiptPDF with ({Result.Failure})");
                return (int)Result.Failure;
            }

            logger.Debug($"Exiting PrintPDFReceipt with ({result})");
            return result;
        }

        /// <summary>
        /// Prints through the card device set by SetDeviceId, inside a modal window. Country and
        /// language are both fixed to "US", whatever the merchant's region. Exceptions are logged
        /// and leave Failure, and no error dialog is shown.
        /// </summary>
        public int PrintReceiptOnDevice(string dpmsTransactionId)
        {
            logger.Debug($"Entered PrintReceiptOnDevice for ({dpmsTransactionId})");

            int result = (int)Result.Failure;

            try
            {
                var printReceiptRequest = new PrintReceiptRequest()
                {
                    DpmsTransactionId = dpmsTransactionId,
                    DpmsTenantId = DpmsTenantId,
                    PracticeName = PracticeName,
                    Address = Address,
                    City = City,
                    State = State,
                    Zip = Zip,
                    Phone = Phone,

                    TimezoneId = TimeZoneInfo.Local.Id,
                    CountryCode = Region.US.ToString(),
                    Language = Region.US.ToString()
                };

                var view = new PrintReceiptOnDeviceView();
                var vm = new PrintReceiptOnDeviceViewModel(DeviceId, printReceiptRequest);
                // FinishedEvent lets the view model close its own window. Every close passes
                // through WindowClosingHandler, which can veto it while a transaction is in
                // progress.
                vm.FinishedEvent += (sender, e) => view.Close();
                view.Closing += WindowClosingHandler;

                view.DataContext = vm;

                view.ShowDialog();

                // Cleanup
                Task cleanupTask = vm.CleanupAsync();
                result = vm.TransactionStatus;

                // Wait on the background task so we don't kill the app before it's done
                cleanupTask.Wait();
                // No need to show the caller an error, because they can't do anything about it.
            }
            catch (Exception ex)
            {
                logger.Error("Unhandled Exception during PrintReceiptOnDevice", ex);
            }

            logger.Debug($"Exiting PrintReceiptOnDevice with ({result})");

            return result;
        }

        /// <summary>
        /// Used by PrintReceipt for GB merchants. The view model receives only the transaction id,
        /// so neither the stored practice header nor DeviceId is passed on here.
        /// </summary>
        public int ReprintReceiptOnDevice(string dpmsTransactionId)
        {
            logger.Debug($"Entered ReprintReceiptOnDevice for ({dpmsTransactionId})");

            int result = (int)Result.Failure;

            try
            {
                var view = new ReprintReceiptView();
                var vm = new ReprintReceiptViewModel(dpmsTransactionId);
                vm.FinishedEvent += (sender, e) => view.Close();
                view.Closing += WindowClosingHandler;
                view.DataContext = vm;

                view.ShowDialog();

                // Cleanup
                Task cleanupTask = vm.CleanupAsync();
                result = vm.TransactionStatus;
                // Wait on the background task so we don't kill the app before it's done
                cleanupTask.Wait();
                // No need to show the caller an error, because they can't do anything about it.
            }
            catch (Exception ex)
            {
                logger.Error("Unhandled Exception during ReprintReceiptOnDevice", ex);
            }

            logger.Debug($"Exiting ReprintReceiptOnDevice with ({result})");

            return result;
        }

        /// <summary>
        /// Process the request to print daily transactions and invoke PDF display via web deecoding routines
        /// </summary>
        /// <returns></returns>
        public int PrintDailyTransactionReport([MarshalAs(UnmanagedType.LPStr)] string startDateString, [MarshalAs(UnmanagedType.LPStr)] string endDateString,int dpmsMerchantId)
        {
            // Requests a PDF transaction report for a date range and merchant, then prints it.
            // Unlike the date-range detail methods, the parsed dates are sent as local midnight
            // without UTC conversion, with the local time zone id alongside. Unparseable strings
            // leave DateTime.MinValue.
            logger.Debug($"Entered PrintDailyTransactionReport with ({startDateString},{endDateString})");

            int result = (int)Result.Failure;
            var webClient = PaymentsWebClient.CreateInstance();
            try
            {
                DateTime start = new DateTime();
                DateTime end = new DateTime();

                CultureInfo provider = new CultureInfo("en-US");

                DateTime.TryParseExact(startDateString, "yyyyMMdd", provider, DateTimeStyles.None, out start);
                DateTime.TryParseExact(endDateString, "yyyyMMdd", provider, DateTimeStyles.None, out end);

                var timezone = TimeZoneInfo.Local;
                var printTransactionReportRequest = new PrintTransactionReportRequest()
                {
                    DpmsTenantId = DpmsTenantId,
                    StartDate = start,
                    EndDate = end,
                    TimeZoneId = timezone.Id,
                    DpmsMerchantId = dpmsMerchantId
                };
                Stream transactionReportFile = webClient.PrintDailyTransactionReport(printTransactionReportRequest);
                // The result is set from the stream and checked at once. A null stream reaches the
                // general catch, which shows "Server could not create PDF file" and returns
                // Failure.
                result = transactionReportFile != null ? (int)Result.Success : (int)Result.Failure;

                if (result == (int)Result.Failure)
                {
                    throw new Exception("Server could not create PDF file");
                }
                // The document is named after the range, as Transactions_<start>_to_<end>, with
                // each date written in the same eight-digit yyyyMMdd form it arrived in.
                PrintUtilities.PrintPDF($"Transactions_{start.Date:yyyyMMdd}_to_{end.Date:yyyyMMdd}", transactionReportFile);
                result = (int)Result.Success;
            }
            catch (WebException ex)
            {
                logger.Error("Unhandled WebException during PrintDailyTransactionReport", ex);
                var webUtils = new WebUtils();
                webUtils.WebErrorResponseMessage(ex);
                DisplayErrorMsgDialog(ex.Message);
                var response = webUtils.GetNativeStatusFromWebErrorResponse(ex);
                logger.Debug($"Exiting PrintDailyTransactionReport with ({response})");
                return response;
            }
            catch (Exception ex)
            {
                logger.Error("Unhandled Exception during PrintDailyTransactionReport", ex);
                DisplayErrorMsgDialog(ex.Message);
                logger.Debug($"Exiting PrintDailyTransactionReport with ({Result.Failure})");
                return (int)Result.Failure;
            }

            logger.Debug($"Exiting PrintDailyTransactionReport with ({result})");
            return result;
        }

        /// <summary>
        /// Runs a card charge in a modal ChargeCCView. Convert.ToInt32 throws OverflowException for
        /// an amount beyond the int range; that exception is caught, so the call returns Failure
        /// with actualAmountCharged 0. The out amount includes the surcharge only when the view
        /// model reports both ReturnSurchargeAmount and SurchargeEnabled.
        /// </summary>
        public int CreateCCTransaction(long dpmsMerchantId, [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId,
                                       [MarshalAs(UnmanagedType.LPStr)] string dpmsGuarantorId, [MarshalAs(UnmanagedType.LPStr)] string guarantorName,
                                       [MarshalAs(UnmanagedType.LPStr)] string patientName, long amount, out long actualAmountCharged)

        {
            logger.Debug($"Entered CreateCCTransaction for ({dpmsTransactionId},{dpmsMerchantId},{amount})");
            logger.Debug($"Entered CreateCCTransaction for ({DefaultCardholderStreetAddress},{DefaultCardholderPostalCode},{DefaultCardholderName})");

            int result = (int)Result.Failure;
            // The out parameter must be assigned on every path; zero remains if anything throws
            // before the view model reports an amount.
            actualAmountCharged = 0;
            try
            {
                // Surcharge starts disabled in the request, and the cardholder fields come from
                // the defaults stored by SetDefaultCardholderAddress.
                var charge = new Charge()
                {
                    DpmsMerchantId = (int)dpmsMerchantId,
                    DpmsTransactionId = dpmsTransactionId,
                    DpmsGuarantorId = dpmsGuarantorId,
                    GuarantorName = guarantorName,
                    PatientName = patientName,
                    SurchargeEnabled = false,
                    Amount = Convert.ToInt32(amount),
                    ActualAmountCharged = 0,
                    CardholderAddress = DefaultCardholderStreetAddress,
                    CardholderPostalCode = DefaultCardholderPostalCode,
                    CardholderName = DefaultCardholderName
                };
                // The receipt request is fixed to US and handed to the view model together with
                // the charge.
                var printReceiptRequest = new PrintReceiptRequest()
                {
                    DpmsTransactionId = dpmsTransactionId,
                    DpmsTenantId = DpmsTenantId,
                    PracticeName = PracticeName,
                    Address = Address,
                    City = City,
                    State = State,
                    Zip = Zip,
                    Phone = Phone,

                    TimezoneId = TimeZoneInfo.Local.Id,
                    CountryCode = Region.US.ToString(), //US is the default region for the printing process.
                    Language = Region.US.ToString() //US is the default language for the printing process.
                };

                ChargeCCView ccCharge = new ChargeCCView();
                // The view model is disposed at the end of the using block, after cleanupTask.Wait
                // has returned, so disposal never overlaps the running cleanup.
                using (ChargeCCViewModel vm = new ChargeCCViewModel(charge, printReceiptRequest))
                {
                    vm.FinishedEvent += (sender, e) => ccCharge.Close();
                    ccCharge.Closing += WindowClosingHandler;

                    ccCharge.DataContext = vm;

                    ccCharge.ShowDialog();

                    // Cleanup
                    Task cleanupTask = vm.CleanupAsync();
                    // Wait on the background task so we don't kill the app before it's done
                    result = vm.TransactionStatus;

                    actualAmountCharged = vm.ActualAmountCharged;
                    // Example: with ActualAmountCharged 10000 and ActualSurchargeAmountCharged 300
                    // and both flags set, the caller gets 10300; if either flag is false it gets
                    // 10000.
                    if (vm.ReturnSurchargeAmount && vm.SurchargeEnabled)
                    {
                        actualAmountCharged = actualAmountCharged + vm.ActualSurchargeAmountCharged;
                    }

                    if (result == (int)Result.Success)
                    {
                        // Only non-US transactions (compared case-insensitively) go on to the
                        // original-receipt step here. Its return value is discarded, so a printing
                        // problem never changes the charge result.
                        if (!vm.TransactionResultModel.CountryCode.Equals(nameof(Region.US), StringComparison.InvariantCultureIgnoreCase))
                        {
                            PrintOriginalReceipt(charge.DpmsTransactionId, vm.TransactionResultModel.CountryCode);
                        }
                    }
                    cleanupTask.Wait();
                }
            }
            catch (Exception e)
            {
                logger.Error("Unhandled Exception during CreateCCTransaction", e);
            }
            
            logger.Debug($"Exiting CreateCCTransaction with ({result},{actualAmountCharged})");
            return result;
        }

        /// <summary>
        /// ACH counterpart of CreateCCTransaction. No receipt request is passed to the view model
        /// and no surcharge is added. On success, the original-receipt step runs for every country
        /// code, US included.
        /// </summary>
        public int CreateACHTransaction(long dpmsMerchantId, [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId,
                                        [MarshalAs(UnmanagedType.LPStr)] string dpmsGuarantorId,
                                        [MarshalAs(UnmanagedType.LPStr)] string guarantorName,
                                        [MarshalAs(UnmanagedType.LPStr)] string patientName, long amount, out long actualAmountCharged)
        {
            logger.Debug($"Entered CreateACHTransaction for ({dpmsTransactionId},{dpmsMerchantId},{amount})");

            int result = (int) Result.Failure;
            actualAmountCharged = 0;
            try
            {
                var charge = new Charge()
                {
                    DpmsMerchantId = (int)dpmsMerchantId,
                    DpmsTransactionId = dpmsTransactionId,
                    DpmsGuarantorId = dpmsGuarantorId,
                    GuarantorName = guarantorName,
                    PatientName = patientName,
                    Amount = Convert.ToInt32(amount),
                    SurchargeEnabled = false,
                    ActualAmountCharged = 0,
                    CardholderAddress = DefaultCardholderStreetAddress,
                    CardholderPostalCode = DefaultCardholderPostalCode,
                    CardholderName = DefaultCardholderName
                };

                var achCharge = new ChargeACHView();
                using (var vm = new ChargeACHViewModel(charge))
                {
                    vm.FinishedEvent += (sender, e) => achCharge.Close();
                    // With CancelOnClosing off, WindowClosingHandler shows the cancel message
                    // instead of issuing RequestCancelCommand when the user closes the window
                    // mid-transaction.
                    vm.CancelOnClosing = false;
                    achCharge.Closing += WindowClosingHandler;
                    
                    achCharge.DataContext = vm;

                    achCharge.ShowDialog();
                    // The handler is detached once the dialog has returned, so no later Closing
                    // event of this window reaches it.
                    achCharge.Closing -= WindowClosingHandler;

                    // Cleanup
                    var cleanupTask = vm.CleanupAsync();
                    // Wait on the background task so we don't kill the app before it's done
                    result = vm.TransactionStatus;

                    actualAmountCharged = vm.ActualAmountCharged;
                    if (result == (int)Result.Success)
                    {
                        // As in the card path, the return value of PrintOriginalReceipt is ignored
                        // and the charge result stands.
                        PrintOriginalReceipt(dpmsTransactionId, vm.TransactionResultModel.CountryCode);
                    }

                    cleanupTask.Wait();
                }
            }
            catch (Exception e)
            {
                logger.Error("Unhandled Exception during CreateACHTransaction", e);
            }

            logger.Debug($"Exiting CreateACHTransaction with ({result},{actualAmountCharged})");
            return result;
        }



        /// <summary>
        /// Captures ACH account details into a token without charging. The outputs start as null
        /// and become empty strings when the view model has no value; an exception before they are
        /// read leaves them null. The entry log line uses CreateACHTransaction's name.
        /// </summary>
        public int CreateCaptureACH(
            long dpmsMerchantId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsGuarantorId,
            [MarshalAs(UnmanagedType.LPStr)] string gurantorName,
            [MarshalAs(UnmanagedType.LPStr)] string patientName,
            [MarshalAs(UnmanagedType.LPStr)] out string tokenId,
            [MarshalAs(UnmanagedType.LPStr)] out string accountNumber,
            [MarshalAs(UnmanagedType.LPStr)] out string accountType)
        {

            logger.Debug($"Entered CreateACHTransaction for ({dpmsMerchantId},{dpmsGuarantorId})");


            int result = (int)Result.Failure;
            tokenId = null;
            accountNumber = null;
            accountType = null;


            try {
                var captureAch = new CaptureACH
                {
                    DpmsMerchantId = Convert.ToInt32(dpmsMerchantId), DpmsGuarantorId = dpmsGuarantorId, GuarantorName = gurantorName, PatientName = patientName,
                };
                var achCapture = new CaptureACHView();
                using (var vm = new CaptureACHViewModel(captureAch))
                {
                    vm.FinishedEvent += (sender, e) => achCapture.Close();
                    // Same closing behaviour as the ACH charge: closing mid-capture shows the
                    // cancel message rather than requesting cancellation.
                    vm.CancelOnClosing = false;
                    achCapture.Closing += WindowClosingHandler;

                    achCapture.DataContext = vm;

                    achCapture.ShowDialog();
                    achCapture.Closing -= WindowClosingHandler;

                    // Cleanup
                    var cleanupTask = vm.CleanupAsync();
                    // Wait on the background task so we don't kill the app before it's done
                    result = vm.TransactionStatus;

                    // The ?. operator covers a missing result model, so a cancelled or failed
                    // capture still yields empty strings rather than null.
                    tokenId = vm.TokenId ?? string.Empty;
                    accountNumber = vm.TransactionResultModel?.AccountNumber ?? string.Empty;
                    accountType = vm.TransactionResultModel?.Vendor ?? string.Empty;

                    cleanupTask.Wait();
                }
            }
            catch (Exception e)
            {
                logger.Error("Unhandled Exception during CreateCaptureACH", e);
            }
            logger.Debug($"Exiting CreateCaptureACH with ({result},{tokenId})");
            return result;
        }

        /// <summary>
        /// Charges a stored token with no window: PaymentPlan.PerformCharge does the work. The card
        /// details are read back from paymentPlanData afterwards, so they hold whatever the charge
        /// stored there, with null turned into empty strings. A missing or "0" token is only
        /// logged, and the charge is still attempted.
        /// </summary>
        public int ChargeCCPaymentPlan(
            long dpmsMerchantId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsGuarantorId,
            [MarshalAs(UnmanagedType.LPStr)] string guarantorName,
            [MarshalAs(UnmanagedType.LPStr)] string patientName,
            long amount,
            [MarshalAs(UnmanagedType.LPStr)] string tokenId,
            [MarshalAs(UnmanagedType.VariantBool)] bool allowPartial,
            [MarshalAs(UnmanagedType.VariantBool)] bool isPaymentPlan,
            [MarshalAs(UnmanagedType.LPStr)] out string cardNumber,
            [MarshalAs(UnmanagedType.LPStr)] out string authorizationCode,
            [MarshalAs(UnmanagedType.LPStr)] out string expirationDate,
            [MarshalAs(UnmanagedType.LPStr)] out string vendor,
            out long actualAmountCharged
            )
        {
            logger.Debug($"Entered ChargeCCPaymentPlan for ({dpmsTransactionId},{dpmsMerchantId},{dpmsGuarantorId}, {amount})");

            int result = (int)Result.Failure;
            cardNumber = null;
            authorizationCode = null;
            expirationDate = null;
            vendor = null;
            actualAmountCharged = 0;

            if (string.IsNullOrEmpty(tokenId) || tokenId.Equals("0"))
            {
                logger.Error($"Error: Dpms Token Id is missing or invalid: ({tokenId})");
            }
            try
            {
                // AllowPartial and IsPaymentPlan are passed through from the COM caller; the
                // amount is converted with Convert.ToInt32, so a value beyond int range throws and
                // the result stays Failure.
                var paymentPlanData = new PaymentPlanData
                {
                    DpmsMerchantId = Convert.ToInt32(dpmsMerchantId),
                    DpmsTransactionId = dpmsTransactionId,
                    DpmsGuarantorId = dpmsGuarantorId,
                    GuarantorName = guarantorName,
                    PatientName = patientName,
                    Amount = Convert.ToInt32(amount),
                    DpmsTokenId = tokenId,
                    AllowPartial = allowPartial,
                    IsPaymentPlan = isPaymentPlan,
                    CardholderAddress = DefaultCardholderStreetAddress,
                    CardholderPostalCode = DefaultCardholderPostalCode,
                    CardholderName = DefaultCardholderName
                };

                var paymentPlan = new PaymentPlan(paymentPlanData, TransactionType.PaymentPlanCC);

                // Errors raised by the plan are only logged through PaymentPlan_PaymentPlanError.
                // The caller learns of a failure through TransactionStatus.
                paymentPlan.PaymentPlanError += PaymentPlan_PaymentPlanError;
                paymentPlan.PerformCharge();

                result = paymentPlan.TransactionStatus;
                actualAmountCharged = paymentPlan.ActualAmountCharged;

                cardNumber = paymentPlanData.CardNumber ?? string.Empty;
                authorizationCode = paymentPlanData.AuthorizationCode ?? string.Empty;
                expirationDate = paymentPlanData.ExpirationDate ?? string.Empty;
                vendor = paymentPlanData.Vendor ?? string.Empty;
            }
            catch (Exception ex)
            {
                logger.Error("Unhandled Exception during ChargeCCPaymentPlan", ex);
            }


            logger.Debug($"Exiting ChargeCCPaymentPlan with ({result},{actualAmountCharged})");
            return result;
        }

        /// <summary>
        /// Logs the Message carried by the PaymentPlanErrorEventArgs that PaymentPlan raises; the
        /// handler is shared by both payment-plan methods.
        /// </summary>
        private void PaymentPlan_PaymentPlanError(object sender, EventArgs e)
        {
            logger.Error((e as PaymentPlanErrorEventArgs).Message);
        }

        /// <summary>
        /// ACH counterpart of ChargeCCPaymentPlan. No CardholderName is set on the plan data.
        /// Account number and type are read from the PaymentPlan object itself without a null
        /// fallback, so they may come back null.
        /// </summary>
        public int ChargeACHPaymentPlan(
            long dpmsMerchantId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsGuarantorId,
            [MarshalAs(UnmanagedType.LPStr)] string guarantorName,
            [MarshalAs(UnmanagedType.LPStr)] string patientName,
            long amount,
            [MarshalAs(UnmanagedType.LPStr)] string tokenId,
            out long actualAmountCharged,
            [MarshalAs(UnmanagedType.LPStr)] out string accountNumber,
            [MarshalAs(UnmanagedType.LPStr)] out string accountType
        )
        {
            logger.Debug($"Entered ChargeACHPaymentPlan for ({dpmsTransactionId},{dpmsMerchantId},{dpmsGuarantorId}, {amount})");

            int result = (int)Result.Failure;
            actualAmountCharged = 0;
            accountNumber = null;
            accountType = null;

            if (string.IsNullOrEmpty(tokenId) || tokenId.Equals("0"))
            {
                logger.Error($"Error: Dpms Token Id is missing or invalid: ({tokenId})");
            }
            try
            {
                var paymentPlanData = new PaymentPlanData
                {
                    DpmsGuarantorId = dpmsGuarantorId,
                    DpmsMerchantId = Convert.ToInt32(dpmsMerchantId),
                    DpmsTransactionId = dpmsTransactionId,
                    GuarantorName = guarantorName,
                    PatientName = patientName,
                    Amount = Convert.ToInt32(amount),
                    DpmsTokenId = tokenId,
                    CardholderAddress = DefaultCardholderStreetAddress,
                    CardholderPostalCode = DefaultCardholderPostalCode
                };
                var paymentPlan = new PaymentPlan(paymentPlanData, TransactionType.PaymentPlanACH);
                paymentPlan.PaymentPlanError += PaymentPlan_PaymentPlanError;
                paymentPlan.PerformCharge();

                result = paymentPlan.TransactionStatus;
                actualAmountCharged = paymentPlan.ActualAmountCharged;
                // These outputs come from the PaymentPlan, not from paymentPlanData as in the card
                // variant.
                accountNumber = paymentPlan.AccountNumber;
                accountType = paymentPlan.Vendor;
            }
            catch (Exception ex)
            {
                logger.Error("Unhandled Exception during ChargeACHPaymentPlan", ex);
            }


            logger.Debug($"Exiting ChargeACHPaymentPlan with ({result},{actualAmountCharged})");
            return result;
        }

        /// <summary>
        /// Captures a card into a token through a modal CaptureCCView, including the cardholder
        /// defaults. tokenId is passed through exactly as the view model holds it, while card
        /// number, expiration and vendor fall back to empty strings when there is no result model.
        /// </summary>
        public int CreateCaptureCC(long dpmsMerchantId,
          [MarshalAs(UnmanagedType.LPStr)] string dpmsGuarantorId, [MarshalAs(UnmanagedType.LPStr)] string gurantorName,
          [MarshalAs(UnmanagedType.LPStr)] string patientName,
          [MarshalAs(UnmanagedType.LPStr)] out string tokenId,
          [MarshalAs(UnmanagedType.LPStr)] out string cardNumber,
          [MarshalAs(UnmanagedType.LPStr)] out string cardExpiration,
          [MarshalAs(UnmanagedType.LPStr)] out string vendor)
        {
            logger.Debug($"Entered CreateCaptureCC for ({dpmsMerchantId},{dpmsGuarantorId})");

            int result = (int)Result.Failure;
            tokenId = null;
            cardNumber = null;
            cardExpiration = null;
            vendor = null;
            try
            {
                var captureCc = new CaptureCC
                {
                    DpmsMerchantId = Convert.ToInt32(dpmsMerchantId),
                    DpmsGuarantorId = dpmsGuarantorId,
                    GuarantorName = gurantorName,
                    PatientName = patientName,
                    CardholderAddress = DefaultCardholderStreetAddress,
                    CardholderPostalCode = DefaultCardholderPostalCode,
                    CardholderName = DefaultCardholderName
                };
                var ccCapture = new CaptureCCView();
                using (var vm = new CaptureCCViewModel(captureCc))
                {
                    vm.FinishedEvent += (sender, e) => ccCapture.Close();
                    // No CancelOnClosing override here, so closing mid-capture lets
                    // WindowClosingHandler issue RequestCancelCommand when the view model's own
                    // setting allows it.
                    ccCapture.Closing += WindowClosingHandler;

                    ccCapture.DataContext = vm;

                    ccCapture.ShowDialog();
                    ccCapture.Closing -= WindowClosingHandler;

                    // Cleanup
                    var cleanupTask = vm.CleanupAsync();
                    // Wait on the background task so we don't kill the app before it's done
                    result = vm.TransactionStatus;

                    tokenId = vm.TokenId;
                    cardNumber = vm.TransactionResultModel?.CardNumber ?? string.Empty;
                    cardExpiration = vm.TransactionResultModel?.ExpirationDate ?? string.Empty;
                    vendor = vm.TransactionResultModel?.Vendor ?? string.Empty;

                    logger.Debug($"Token Created: ({tokenId},{cardNumber},{cardExpiration},{vendor})");

                    cleanupTask.Wait();
                }
            }
            catch (Exception e)
            {
                logger.Error("Unhandled Exception during CreateCaptureCC", e);
            }

            logger.Debug($"Exiting CreateCaptureCC with ({result},{tokenId},{cardNumber},{cardExpiration},{vendor})");
            return result;
        }

        /// <summary>
        /// Undoes an earlier card payment, identified by originalDpmsTransactionId, under the new
        /// dpmsTransactionId. The kind of undo performed comes back in undoAction as the view model
        /// reports it, or as an empty string. On success with a non-US country code, the
        /// original-receipt step follows, as in CreateCCTransaction.
        /// </summary>
        public int UndoCardPayment([MarshalAs(UnmanagedType.LPStr)] string patientName,
            [MarshalAs(UnmanagedType.LPStr)] string originalDpmsTransactionId,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId,
            long amount,
            [MarshalAs(UnmanagedType.LPStr)] out string undoAction
            )
        {

            logger.Debug($"Entered UndoCardPayment for ({dpmsTransactionId},{originalDpmsTransactionId},{amount})");

            int result = (int)Result.Failure;
            undoAction = null;
            try
            {
                var undoTransaction = new UndoChargePayment
                {
                    PatientName = patientName,
                    OriginalDpmsTransactionId = originalDpmsTransactionId,
                    DpmsTransactionId = dpmsTransactionId,
                    Amount = Convert.ToInt32(amount)
                };

                // The receipt request uses the new transaction id, not the original one, and is
                // fixed to US like the other device flows.
                var printReceiptRequest = new PrintReceiptRequest()
                {
                    DpmsTransactionId = dpmsTransactionId,
                    DpmsTenantId = DpmsTenantId,
                    PracticeName = PracticeName,
                    Address = Address,
                    City = City,
                    State = State,
                    Zip = Zip,
                    Phone = Phone,
                    TimezoneId = TimeZoneInfo.Local.Id,
                    CountryCode = Region.US.ToString(),//US is the default region for the printing process.
                    Language = Region.US.ToString()//US is the default language for the printing process.
                };

                var ucCharge = new UndoCharge();
                using (var vm = new UndoChargeViewModel(undoTransaction, printReceiptRequest))
                {
                    vm.FinishedEvent += (sender, e) => ucCharge.Close();
                    ucCharge.Closing += WindowClosingHandler;

                    ucCharge.DataContext = vm;
                    ucCharge.ShowDialog();
                    ucCharge.Closing -= WindowClosingHandler;


                    // Cleanup
                    var cleanupTask = vm.CleanupAsync();
                    result = vm.TransactionStatus;
                    // An exception before this line leaves undoAction null rather than empty.
                    undoAction = vm.UndoTransactionType ?? string.Empty;

                    
                    if (result == (int)Result.Success)
                    {
                        if (!vm.TransactionResult.CountryCode.Equals(nameof(Region.US), StringComparison.InvariantCultureIgnoreCase))
                        {
                            PrintOriginalReceipt(undoTransaction.DpmsTransactionId, vm.TransactionResult.CountryCode);
                        }
                    }
                    // Wait on the background task so we don't kill the app before it's done


                    cleanupTask.Wait();
                    // No need to show the caller an error, because they can't do anything about it.
                }
            }
            catch (Exception e)
            {
                logger.Error("Unhandled Exception during UndoCardPayment", e);
            }

            logger.Debug($"Exiting UndoCardPayment - {undoAction} with ({result},{amount})");
            return result;
        }


        /// <summary>
        /// defaultCardDeviceId is passed by ref and gets the default card device that Save stored.
        /// configTab selects the tab the dialog opens on. A dialog that closes normally returns
        /// Success.
        /// </summary>
        public int Configure(long configTab, [MarshalAs(UnmanagedType.LPStr)]string dpmsTenantId, long dpmsMerchantId, [MarshalAs(UnmanagedType.LPStr)]string machineName, ref long defaultCardDeviceId)
        {
            // Opens the configuration dialog on the requested tab for the given tenant, merchant
            // and machine. defaultCardDeviceId is written back only when the dialog returns
            // normally; on Escape, web or other errors it keeps the caller's value. Web errors map
            // to CannotConnectToApi, or to BadApiLogin for an HTTP 401.
            logger.Debug($"Entered Configure for ({configTab},{defaultCardDeviceId},{dpmsMerchantId},{dpmsTenantId},{machineName}.)");

            int result = (int)Result.Success;

            ConfigurationView config = null;

            try
            {


                var configData = new ConfigData();
                configData.ConfigTab = Convert.ToInt32(configTab);
                configData.DpmsTenantId = dpmsTenantId;
                configData.DpmsMerchantId = Convert.ToInt32(dpmsMerchantId);
                configData.MachineName = machineName;
                // Convert.ToInt32 on these long values throws OverflowException beyond the int
                // range, and that ends in Failure.
                configData.DefaultCardDeviceId = Convert.ToInt32(defaultCardDeviceId);

                
                config = new ConfigurationView();
                var vm = new ConfigurationViewModel(configData, null);
                vm.ConfigurationFinishedEvent += (sender, e) => config.Close();
                config.DataContext = vm;
                config.ShowDialog();
                // Reads back the device id that the configuration flow stored on configData, so
                // the caller sees the saved default.
                defaultCardDeviceId = configData.DefaultCardDeviceId;
            }
            catch (UserDefinedCancelException ) // Exception from window behavior CloseOnEscape
            {
                // When user hits Escape in configuration window, it closes with this exception.
                if(config!=null) 
                    config.Close();
                // Returning Cancel rather than Failure lets the caller tell a user abort apart
                // from an error.
                result = (int)Result.Cancel;
            }
            catch (WebException wex)
            {
                logger.Error("Unhandled WebException during Configure", wex);
                result = (int)Result.CannotConnectToApi;
                // Example: a ProtocolError with a 401 response yields BadApiLogin, while a 500
                // response or a connection failure stays CannotConnectToApi.
                if (wex.Status == WebExceptionStatus.ProtocolError)
                {
                    var resp = wex.Response as HttpWebResponse;
                    if (resp != null && resp.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        result = (int)Result.BadApiLogin;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("Unhandled Exception during Configure", e);
                logger.Debug($"Exiting Configure with ({(int)Result.Failure})");
                result = (int)Result.Failure;
            }

            logger.Debug($"Exiting Configure with ({result})");
            return result;
        }


        /// <summary>
        /// Lists the tenant's merchants, using DpmsTenantId from SetDpmsTenantId, as COM structs in
        /// an array sized exactly to the result count. Null string fields become empty, and the
        /// numeric merchant id is turned into text. On any exception merchants is null and Failure
        /// is returned.
        /// </summary>
        public int GetMerchants(out MerchantComModel[] merchants)
        {
            logger.Debug($"Entered GetMerchants");

            int result = (int)Result.Success;

            try
            {
                var webClient = PaymentsWebClient.CreateInstance();
                var merchantResults = webClient.GetMerchants(DpmsTenantId);

                // The index below follows the enumeration order, so array positions match the
                // order in which GetMerchants returned the merchants.
                merchants = new MerchantComModel[merchantResults.Count];
                var count = 0;
                foreach (var merchantResult in merchantResults)
                {
                    MerchantComModel merchant = new MerchantComModel
                    {
                        dpmsTenantId = merchantResult.DpmsTenantId ?? string.Empty,
                        dpmsMerchantId =
                            (merchantResult.DpmsMerchantId)
                            .ToString() ?? string.Empty,
                        dpmsMerchantName = merchantResult.DpmsMerchantName ?? string.Empty,
                        externalMerchantId = merchantResult.ExternalMerchantId ?? string.Empty,
                        accountCredentials = merchantResult.AccountCredentials ?? string.Empty
                    };

                    merchants[count] = merchant;
                    count++;
                }
            }
            catch (Exception ex)
            {

                merchants = null;
                logger.Error("Unhandled Exception during GetMerchants", ex);
                logger.Debug($"Exiting GetMerchants with ({(int)Result.Failure})");
                return (int)Result.Failure;
            }

            logger.Debug($"Exiting GetMerchants with ({result})");
            return result;


        }


        /// <summary>
        /// Same as GetMerchants, except each entry carries the payment-manager MerchantId as text
        /// instead of the account credentials.
        /// </summary>
        public int GetMerchantsEx(out MerchantExComModel[] merchants)
        {
            logger.Debug($"Entered GetMerchants");

            int result = (int)Result.Success;

            try
            {
                var webClient = PaymentsWebClient.CreateInstance();
                var merchantResults = webClient.GetMerchants(DpmsTenantId);

                merchants = new MerchantExComModel[merchantResults.Count];
                var count = 0;
                foreach (var merchantResult in merchantResults)
                {
                    MerchantExComModel merchant = new MerchantExComModel
                    {
                        dpmsTenantId = merchantResult.DpmsTenantId ?? string.Empty,
                        dpmsMerchantId =
                            merchantResult.DpmsMerchantId
                            .ToString() ?? string.Empty,
                        dpmsMerchantName = merchantResult.DpmsMerchantName ?? string.Empty,
                        externalMerchantId = merchantResult.ExternalMerchantId ?? string.Empty,
                        paymentManagerMerchantId =
                            merchantResult.MerchantId
                            .ToString() ?? string.Empty
                     };

                    merchants[count] = merchant;
                    count++;
                }
            }
            catch (Exception ex)
            {

                merchants = null;
                logger.Error("Unhandled Exception during GetMerchants", ex);
                logger.Debug($"Exiting GetMerchants with ({(int)Result.Failure})");
                return (int)Result.Failure;
            }

            logger.Debug($"Exiting GetMerchants with ({result})");
            return result;


        }


        /// <summary>
        /// Fetches the details without showing a window (the constructor's second argument is true)
        /// and copies them into a freshly sized array. When the list is empty, the caller's array
        /// is left untouched and transactionsCount stays 0. If an exception occurs after
        /// TransactionStatus was read, that status is still the one returned.
        /// </summary>
        public int TransactionDetailsArray(ref TransactionDetailsComModel[] transactions, ref long transactionsCount,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId)
        {
            logger.Debug($"Entered TransactionDetails with ({dpmsTransactionId})");

            int result = (int)Result.Failure;
            transactionsCount = 0;

            try
            {
                var vm = new TransactionDetailsViewModel(dpmsTransactionId, true);

                result = vm.TransactionStatus;

                // The array is replaced only when there is data, and whenever it is set,
                // transactionsCount equals its length.
                if (vm.PaymentTransactionInfoList.Count > 0)
                {
                    transactions = new TransactionDetailsComModel[vm.PaymentTransactionInfoList.Count];
                    transactionsCount = vm.PaymentTransactionInfoList.Count;

                    var index = 0;
                    foreach (var transaction in vm.PaymentTransactionInfoList)
                    {
                        transactions[index] = new TransactionDetailsComModel();
                        // Each slot is created first and then filled by reference, so
                        // FormulateTransactionDetails writes straight into the array element.
                        FormulateTransactionDetails(transaction, ref transactions[index]);
                        index++;
                    }
                }

                // With no dialog involved, cleanup is simply started and waited on before
                // returning.
                vm.CleanupAsync().Wait();
            }
            catch (Exception e)
            {
                logger.Error("Unhandled Exception during TransactionDetails", e);
            }

            logger.Debug($"Exiting TransactionDetails with ({result},{transactionsCount})");

            return result;
        }

        /// <summary>
        /// Same flow as TransactionDetailsArray, but fills ExtendedTransactionDetailsComModel. That
        /// model adds the card-present flag and charge type and exposes only the last four
        /// characters of card and account numbers.
        /// </summary>
        public int ExtendedTransactionDetailsArray(ref ExtendedTransactionDetailsComModel[] transactions,
            ref long transactionsCount,
            [MarshalAs(UnmanagedType.LPStr)] string dpmsTransactionId)
        {
            logger.Debug($"Entered Extended TransactionDetails with ({dpmsTransactionId})");

            int result = (int)Result.Failure;
            transactionsCount = 0;

            try
            {
                var vm = new TransactionDetailsViewModel(dpmsTransactionId, true);

                result = vm.TransactionStatus;

                if (vm.PaymentTransactionInfoList.Count > 0)
                {
                    transactions = new ExtendedTransactionDetailsComModel[vm.PaymentTransactionInfoList.Count];
                    transactionsCount = vm.PaymentTransactionInfoList.Count;

                    var index = 0;
                    foreach (var transaction in vm.PaymentTransactionInfoList)
                    {
                        transactions[index] = new ExtendedTransactionDetailsComModel();
                        FormulateExtendedTransactionDetails(transaction, ref transactions[index]);
                        index++;
                    }
                }

                vm.CleanupAsync().Wait();
            }
            catch (Exception e)
            {
                logger.Error("Unhandled Exception during TransactionDetails", e);
            }

            logger.Debug($"Exiting TransactionDetails with ({result},{transactionsCount})");

            return result;
        }


        /// <summary>
        /// Sets the transaction details array.
        /// </summary>
        /// <param name="transactions">The transactions.</param>
        /// <param name="transactionsCount">The transactions count.</param>
        /// <param name="startDateString">The start date string.</param>
        /// <param name="endDateString">The end date string.</param>
        /// <returns></returns>
        public int TransactionDetailsForDateRangeArray(
            ref TransactionDetailsComModel[] transactions, ref long transactionsCount,
            [MarshalAs(UnmanagedType.LPStr)] string startDateString,
            [MarshalAs(UnmanagedType.LPStr)] string endDateString)
        {
            // Date strings are handled as in TransactionDetailsForDateRange: parsed as "yyyyMMdd"
            // and converted from local midnight to UTC. The details are then fetched without a
            // window and copied out as in TransactionDetailsArray.
            logger.Debug($"Entered TransactionDetailsForDateRange with ({startDateString},{endDateString})");

            int result = (int)Result.Failure;
            transactionsCount = 0;
            try
            {
                DateTime startDate = new DateTime();
                DateTime endDate = new DateTime();

                CultureInfo provider = new CultureInfo("en-US");

                DateTime.TryParseExact(startDateString, "yyyyMMdd", provider, DateTimeStyles.None, out startDate);
                startDate = TimeZoneInfo.ConvertTimeToUtc(startDate, TimeZoneInfo.Local);

                DateTime.TryParseExact(endDateString, "yyyyMMdd", provider, DateTimeStyles.None, out endDate);
                endDate = TimeZoneInfo.ConvertTimeToUtc(endDate, TimeZoneInfo.Local);

                var vm = new TransactionDetailsViewModel(startDate, endDate, true);

                result = vm.TransactionStatus;
                if (vm.PaymentTransactionInfoList.Count > 0)
                {
                    transactions = new TransactionDetailsComModel[vm.PaymentTransactionInfoList.Count];
                    transactionsCount = vm.PaymentTransactionInfoList.Count;
                    
                    var index = 0;
                    foreach (var transaction in vm.PaymentTransactionInfoList)
                    {
                        transactions[index] = new TransactionDetailsComModel();
                        FormulateTransactionDetails(transaction, ref transactions[index]);
                        index++;
                    }
                }


                vm.CleanupAsync().Wait();
            }
            catch (Exception e)
            {
                logger.Error("Unhandled Exception during TransactionDetailsForDateRange", e);
            }

            logger.Debug($"Exiting TransactionDetailsForDateRange with ({result},{transactionsCount})");
            return result;
        }

        /// <summary>
        /// Copies one TransactionDetails into the COM struct. Null or empty strings become empty
        /// strings, and the three nullable decimal amounts are formatted as text.
        /// </summary>
        private void FormulateTransactionDetails(TransactionDetails source, ref TransactionDetailsComModel dest)
        {
            // With a divisor of 1, "amount % AmountDivisor" is the fractional part, so whole
            // amounts are written without decimals and all others with two. For example, 25.00
            // gives "25", 25.5 gives "25.50" and null gives "0.00"; amounts are never scaled.
            const int AmountDivisor = 1; // 100 (valid values are 1 or 100) // Set to 1 (PW-166730) Do not divide transaction amounts by 100

            // The timestamp is formatted by ToString with the current culture, so its text depends
            // on the machine's regional settings.
            dest.transactionTime = source.TransactionTime.ToString();
            dest.transactionType = string.IsNullOrEmpty(source.TransactionType) ? string.Empty : source.TransactionType;
            dest.transactionStatus = string.IsNullOrEmpty(source.TransactionStatus) ? string.Empty : source.TransactionStatus;
            dest.guarantorName = string.IsNullOrEmpty(source.GuarantorName) ? string.Empty : source.GuarantorName;
            dest.patientName = string.IsNullOrEmpty(source.PatientName) ? string.Empty : source.PatientName;
            dest.merchantId = string.IsNullOrEmpty(source.MerchantId) ? string.Empty : source.MerchantId;
            dest.dpmsMerchantName = string.IsNullOrEmpty(source.DpmsMerchantName) ? string.Empty : source.DpmsMerchantName;
            dest.dpmsTransactionId = string.IsNullOrEmpty(source.DpmsTransactionId) ? string.Empty : source.DpmsTransactionId;
            dest.authorizationCode = string.IsNullOrEmpty(source.AuthorizationCode) ? string.Empty : source.AuthorizationCode;
            dest.cardNumber = string.IsNullOrEmpty(source.CardNumber) ? string.Empty : source.CardNumber;
            dest.cardHolder = string.IsNullOrEmpty(source.CardHolder) ? string.Empty : source.CardHolder;
            dest.cardExpiration = string.IsNullOrEmpty(source.CardExpiration) ? string.Empty : source.CardExpiration;
            dest.deviceDescription = string.IsNullOrEmpty(source.DeviceDescription) ? string.Empty : source.DeviceDescription;
            dest.vendor = string.IsNullOrEmpty(source.Vendor) ? string.Empty : source.Vendor;
            dest.aCHAccontNumber = string.IsNullOrEmpty(source.ACHAccontNumber) ? string.Empty : source.ACHAccontNumber;
            dest.transactionAmount = source.TransactionAmount == null ? "0.00" : string.Format((source.TransactionAmount % AmountDivisor).GetValueOrDefault() == decimal.Zero && source.TransactionAmount != null ? "{0:F0}" : "{0:F2}", source.TransactionAmount);
            logger.Debug($" Converting transaction amount from {source.TransactionAmount} to {dest.transactionAmount}");
            dest.amountAuthorized = source.AmountAuthorized == null ? "0.00" : string.Format((source.AmountAuthorized % AmountDivisor).GetValueOrDefault() == decimal.Zero && source.AmountAuthorized != null ? "{0:F0}" : "{0:F2}", source.AmountAuthorized);
            logger.Debug($" Converting amount authorized from {source.AmountAuthorized} to {dest.amountAuthorized}");
            dest.partialPaymentBalance = source.PartialPaymentBalance == null ? "0.00" : string.Format((source.PartialPaymentBalance % AmountDivisor).GetValueOrDefault() == decimal.Zero && source.PartialPaymentBalance != null ? "{0:F0}" : "{0:F2}", source.PartialPaymentBalance);
            logger.Debug($" Converting partial payment balance from {source.PartialPaymentBalance} to {dest.partialPaymentBalance}");
        }

        /// <summary>
        /// Extended form of FormulateTransactionDetails, with the same null handling and amount
        /// formatting, plus the card-present flag, the charge type and last-four masking.
        /// </summary>
        private void FormulateExtendedTransactionDetails(TransactionDetails source, ref ExtendedTransactionDetailsComModel dest)
        {
            const int AmountDivisor = 1; // 100 (valid values are 1 or 100) // Set to 1 (PW-166730) Do not divide transaction amounts by 100

            dest.isCardPresent = source.IsCardPresent;
            // Substring keeps only the final four characters; a 16-digit card or account number,
            // for instance, keeps its last 4 digits.
            dest.achAccontNumberLast4 = string.IsNullOrEmpty(source.ACHAccontNumber) ? string.Empty : source.ACHAccontNumber.Substring(source.ACHAccontNumber.Length - 4, 4);
            dest.authorizationCode = string.IsNullOrEmpty(source.AuthorizationCode) ? string.Empty : source.AuthorizationCode;
            dest.cardExpiration = string.IsNullOrEmpty(source.CardExpiration) ? string.Empty : source.CardExpiration;
            dest.cardHolder = string.IsNullOrEmpty(source.CardHolder) ? string.Empty : source.CardHolder;
            dest.cardNumberLast4 = string.IsNullOrEmpty(source.CardNumber) ? string.Empty : source.CardNumber.Substring(source.CardNumber.Length - 4, 4);
            dest.chargeType = string.IsNullOrEmpty(source.ChargeType) ? string.Empty : source.ChargeType;
            dest.deviceDescription = string.IsNullOrEmpty(source.DeviceDescription) ? string.Empty : source.DeviceDescription;
            dest.dpmsMerchantName = string.IsNullOrEmpty(source.DpmsMerchantName) ? string.Empty : source.DpmsMerchantName;
            dest.dpmsTransactionId = string.IsNullOrEmpty(source.DpmsTransactionId) ? string.Empty : source.DpmsTransactionId;
            dest.guarantorName = string.IsNullOrEmpty(source.GuarantorName) ? string.Empty : source.GuarantorName;
            dest.merchantId = string.IsNullOrEmpty(source.MerchantId) ? string.Empty : source.MerchantId;
            dest.patientName = string.IsNullOrEmpty(source.PatientName) ? string.Empty : source.PatientName;
            dest.transactionStatus = string.IsNullOrEmpty(source.TransactionStatus) ? string.Empty : source.TransactionStatus;
            dest.transactionTime = source.TransactionTime.ToString();
            dest.transactionType = string.IsNullOrEmpty(source.TransactionType) ? string.Empty : source.TransactionType;
            dest.vendor = string.IsNullOrEmpty(source.Vendor) ? string.Empty : source.Vendor;
            dest.transactionAmount = source.TransactionAmount == null ? "0.00" : string.Format((source.TransactionAmount % AmountDivisor).GetValueOrDefault() == decimal.Zero && source.TransactionAmount != null ? "{0:F0}" : "{0:F2}", source.TransactionAmount);
            logger.Debug($" Converting transaction amount from {source.TransactionAmount} to {dest.transactionAmount}");
            dest.amountAuthorized = source.AmountAuthorized == null ? "0.00" : string.Format((source.AmountAuthorized % AmountDivisor).GetValueOrDefault() == decimal.Zero && source.AmountAuthorized != null ? "{0:F0}" : "{0:F2}", source.AmountAuthorized);
            logger.Debug($" Converting amount authorized from {source.AmountAuthorized} to {dest.amountAuthorized}");
            dest.partialPaymentBalance = source.PartialPaymentBalance == null ? "0.00" : string.Format((source.PartialPaymentBalance % AmountDivisor).GetValueOrDefault() == decimal.Zero && source.PartialPaymentBalance != null ? "{0:F0}" : "{0:F2}", source.PartialPaymentBalance);
            logger.Debug($" Converting partial payment balance from {source.PartialPaymentBalance} to {dest.partialPaymentBalance}");
        }


        /// <summary>
        /// Fetches the stored details of a token. The out struct is always assigned a new instance,
        /// so it is never null, even when the id is rejected. A tokenId that is null, empty or "0"
        /// returns DpmsTokenError without a server call. Web errors map as in Configure.
        /// </summary>
        public int GetToken([MarshalAs(UnmanagedType.LPStr)] string tokenId,
                             out TokenComModel token)
        {
            logger.Debug("Entered GetToken");

            int result = (int)Result.Success;
            token = new TokenComModel();

            if (string.IsNullOrEmpty(tokenId) || tokenId.Equals("0"))
            {
                logger.Error($"Error: Dpms Token Id is missing or invalid: ({tokenId})");
                return (int)Result.DpmsTokenError;
            }

            try
            {
                var webClient = PaymentsWebClient.CreateInstance();
                var tokenResult = webClient.GetToken(tokenId);

                // tokenId and dpmsGuarantorId are copied without the empty-string fallback that
                // the other fields get.
                token.tokenId = tokenResult.TokenId;
                token.dpmsGuarantorId = tokenResult.DpmsGuarantorId;
                token.cardholderName = tokenResult.CardholderName ?? string.Empty;
                token.lastFourAccount = tokenResult.LastFourAccount ?? string.Empty;
                token.expirationDate = tokenResult.ExpirationDate ?? string.Empty;
                token.vendor = tokenResult.Vendor ?? string.Empty;
            }
            catch (WebException wex)
            {
                logger.Error("Unhandled WebException during GetToken", wex);
                result = (int)Result.CannotConnectToApi;
                if (wex.Status == WebExceptionStatus.ProtocolError)
                {
                    var resp = wex.Response as HttpWebResponse;
                    if (resp != null && resp.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        result = (int)Result.BadApiLogin;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Unhandled Exception during GetToken", ex);
                logger.Debug($"Exiting GetToken with ({(int)Result.Failure})");
                return (int)Result.Failure;
            }

            logger.Debug($"Exiting GetToken with ({result})");
            return result;
        }

        /// <summary>
        /// Runs the onboarding dialog with the same result mapping as Configure: Escape gives
        /// Cancel, web errors give CannotConnectToApi or BadApiLogin on a 401, and other exceptions
        /// give Failure.
        /// </summary>
        public int DoCustomerOnboarding()
        {
            logger.Debug("Entered DoCustomerOnboarding");

            int result = (int)Result.Success;

            CustomerOnboardingView onboardingView = null;

            try
            {
                onboardingView = new CustomerOnboardingView();
                var vm = new CustomerOnboardingViewModel();
                vm.CustomerOnboardingFinishedEvent += (sender, e) => onboardingView.Close();
                onboardingView.DataContext = vm;
                onboardingView.ShowDialog();
            }
            catch (UserDefinedCancelException) // Exception from window behavior CloseOnEscape
            {
                // When user hits Escape in customer onboarding window, it closes with this exception.
                if (onboardingView != null)
                    onboardingView.Close();
                result = (int)Result.Cancel;
            }
            catch (WebException wex)
            {
                logger.Error("Unhandled WebException during DoCustomerOnboarding", wex);
                result = (int)Result.CannotConnectToApi;
                if (wex.Status == WebExceptionStatus.ProtocolError)
                {
                    var resp = wex.Response as HttpWebResponse;
                    if (resp != null && resp.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        result = (int)Result.BadApiLogin;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Unhandled Exception during DoCustomerOnboarding", ex);
                logger.Debug($"Exiting DoCustomerOnboarding with ({(int)Result.Failure})");
                result = (int)Result.Failure;
            }

            logger.Debug($"Exiting DoCustomerOnboarding with ({result})");
            return result;
        }

        /// <summary>
        /// Shows the print prompt and returns its outcome together with the chosen language. Both
        /// ContinuedEvent and CancelledEvent copy the view model's language into the captured local
        /// and close the window, so after ShowDialog the language reflects the user's choice either
        /// way. IsCanceled then decides between Cancel and Success. On errors, the message dialog
        /// is shown and the language is returned as it stood.
        /// </summary>
        private Tuple<Result, string> PromptForPrintReceipt(string description, string countryCode, string language)
        {
            PrintReceiptViewModel vm;
            PrintReceiptWindow printReceiptWindow;
            try
            {
                printReceiptWindow = new PrintReceiptWindow();
                vm = new PrintReceiptViewModel()
                {
                    Description = description,
                    CountryCode = countryCode,
                    Language = language
                };
                vm.ContinuedEvent += (sender, e) =>
                {
                    language = vm.Language;
                    printReceiptWindow.Close();
                };
                vm.CancelledEvent += (sender, e) =>
                {
                    language = vm.Language;
                    printReceiptWindow.Close();
                };
                printReceiptWindow.DataContext = vm;
                printReceiptWindow.ShowDialog();
                if (vm.IsCanceled)
                {
                    return new Tuple<Result, string>(Result.Cancel, vm.Language);
                }
                language = vm.Language;
            }
            catch (WebException ex)
            {
                logger.Error("Unhandled WebException during PromptForPrintReceipt", ex);
                var webUtils = new WebUtils();
                webUtils.WebErrorResponseMessage(ex);
                DisplayErrorMsgDialog(ex.Message);
                // The native status is cast back to the Result enum; a code with no named member
                // still passes through as its numeric value.
                Result result = (Result)webUtils.GetNativeStatusFromWebErrorResponse(ex);
                logger.Debug($"Exiting PromptForPrintReceipt with ({result})");
                return new Tuple<Result, string>(result, language);
            }
            catch (Exception ex)
            {
                logger.Error("Unhandled Exception during PromptForPrintReceipt", ex);
                DisplayErrorMsgDialog(ex.Message);
                logger.Debug($"Exiting PromptForPrintReceipt with ({Result.Failure})");
                return new Tuple<Result, string>(Result.Failure, language);
            }
            logger.Debug($"Exiting PromptForPrintReceipt with ({Result.Success}, {language})");
            return new Tuple<Result, string>(Result.Success, language);
        }

        /// <summary>
        /// This method will print ORIGINAL receipt as per a setting should be printed or not.
        /// </summary>
        /// <param name="dpmsTransactionId"></param>
        /// <returns></returns>
        private int PrintOriginalReceipt(string dpmsTransactionId, string countryCode)
        {
            // Asks the server for the tenant configuration and prints an original receipt, with
            // the "Do you want to print a receipt?" prompt, only when PrintReceipt is set. It
            // returns Success when printing is off, Failure when no configuration comes back or an
            // exception occurs, and otherwise whatever PrintPDFReceipt returns.
            try
            {
                var configurationResult = PaymentsWebClient.CreateInstance().GetConfiguration(DpmsTenantId);

                if (configurationResult != null)
                {
                    if (configurationResult.PrintReceipt)
                    {
                        return PrintPDFReceipt(dpmsTransactionId, "Do you want to print a receipt?", countryCode);
                    }
                    return (int)Result.Success;//If configuration setting exists and it's not configured 
                }
            }
            catch (Exception ex)
            {
                logger.Error("Unhandled Exception during PrintOriginalReceipt", ex);
                logger.Debug($"Exiting PrintOriginalReceipt with ({Result.Failure})");
                return (int)Result.Failure;
            }
            logger.Debug($"Exiting PrintOriginalReceipt with ({Result.Failure})");
            return (int)Result.Failure; //If configuration info does not exists. 
        }

        /// <summary>
        /// Closing guard attached to transaction windows. The window may close while the view model
        /// waits or chooses options, in which case the status becomes Cancel, and also once the
        /// flow is complete or in error. During processing the close is vetoed, and either
        /// cancellation is requested or the cannot-cancel message is shown. Windows whose
        /// DataContext is not an EPaymentsTransactionViewModelBase are never held open.
        /// </summary>
        private void WindowClosingHandler(object sender, System.ComponentModel.CancelEventArgs e)
        {
            EPaymentsTransactionViewModelBase vm = null;

            // When user hits ALT+F4 in payment window, make it cancel the transaction,
            // or warn the user what will happen and give him the option to cancel his cancel request.
            Window transactionWindow = sender as Window;
            
            if (transactionWindow != null) 
                vm = transactionWindow.DataContext as EPaymentsTransactionViewModelBase;

            if (vm == null) return; // No view model, so don't try to close gracefully

            
            // In these two states, closing is allowed and TransactionStatus becomes Cancel, which
            // the calling method then reads and returns.
            if (vm.State == EPaymentsViewModelBase.ProcessingState.WaitingForSweetSwipe ||
                vm.State == EPaymentsViewModelBase.ProcessingState.ChoosingOptions )
            {
                vm.TransactionStatus = (int)Result.Cancel;
                return;
            }
            // Finished states keep whatever status they reached, and the window closes normally.
            if (vm.State == EPaymentsViewModelBase.ProcessingState.Complete ||
                vm.State == EPaymentsViewModelBase.ProcessingState.PrintingComplete ||
                vm.State == EPaymentsViewModelBase.ProcessingState.Error )
                return;

            // If we get this far, the user wants to close a window that is in the middle of
            // processing a transaction. We need to cancel the transaction first, or have the error text.
            e.Cancel = true;

            // The close has already been vetoed, so both branches leave the window open. In this
            // class CancelOnClosing is turned off for the ACH charge and ACH capture windows.
            if (vm.CancelOnClosing)
            {
                vm.RequestCancelCommand.Execute(null);
            }
            else // Some windows (ie add payment) do not support the cancel command, so just display the "you cannot cancel transaction" message.
                vm.ShowCancelMessage();
        }



        /// <summary>
        /// Shows a modal error box that blocks until dismissed, so the print and report methods
        /// return to the COM caller only after the user acknowledges the message.
        /// </summary>
        private void DisplayErrorMsgDialog(string errorMsg)
        {
            var errorView = new ErrorMessageView();
            var errorVm = new ErrorMessageViewModel(errorMsg);
            // OkEvent closes the window from the view model, which is what lets ShowDialog return.
            errorVm.OkEvent += (sender, e) => errorView.Close();
            errorView.DataContext = errorVm;
            errorView.ShowDialog();

            errorView.Close();
        }


        // Get charge amount from dpms transaction details.
        private Charge GetChargeData(string dpmsTransactionId)
        {
            // Builds a Charge from server data for a transaction. TransactionAmount is multiplied
            // by 100 and truncated to int: 12.34 becomes 1234 and 12.345 also becomes 1234. A null
            // amount makes .Value throw InvalidOperationException. The cardholder fields are set
            // empty instead of taking the stored defaults.
            const int amountMultiplier = 100;

            var webClient = PaymentsWebClient.CreateInstance();
            var transactionQueryResult = webClient.GetTransaction(dpmsTransactionId, DpmsTenantId);

            Charge charge = new Charge()
            {
                DpmsMerchantId = transactionQueryResult.DpmsMerchantId,
                DpmsTransactionId = dpmsTransactionId,
                DpmsGuarantorId = transactionQueryResult.DpmsGuarantorId,
                GuarantorName = transactionQueryResult.GuarantorName,
                PatientName = transactionQueryResult.PatientName,
                Amount = (int)(transactionQueryResult.TransactionAmount * amountMultiplier).Value,
                SurchargeEnabled = false,
                ActualAmountCharged = 0,
                CardholderAddress = "",
                CardholderPostalCode = "",
                CardholderName = ""
            };

            return charge;
        }
    }
}
