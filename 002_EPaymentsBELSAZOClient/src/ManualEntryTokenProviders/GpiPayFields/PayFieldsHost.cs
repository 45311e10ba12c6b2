/*
 * Modal dialog that hosts the card-entry web page in WebView2 and returns its token. GetCardInfo
 * builds the configuration, picks a per-process user data folder, checks that the runtime is
 * present and shows the dialog. The constructor starts InitializeWebView, which finds the install
 * folder in the registry, loads the native loader and maps a virtual host name to the local
 * web-assets folder. Then it opens index.html. When the page posts Ready, the host injects the
 * configuration. When it posts Success, the host stores the token and sets DialogResult, which
 * ends ShowDialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EPaymentsBELSAZOClient.ManualEntryTokenProviders.GpiPayFields.Models;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;

namespace EPaymentsBELSAZOClient.ManualEntryTokenProviders.GpiPayFields
{
    /// <summary>
    /// Interaction logic for PayFieldsHost.xaml
    /// </summary>
    public partial class PayFieldsHost
    {
        /// <summary>
        /// The virtual host name served from the local web-assets folder by
        /// SetVirtualHostNameToFolderMapping.
        /// </summary>
        private const string _hostName = "eservices.jaltedex.local";
        private readonly PayFieldsConfig _payFieldsConfig;
        /// <summary>
        /// Written only by the Success message and read by GetCardInfo after ShowDialog returns
        /// true.
        /// </summary>
        private TokenResult _tokenResult;

        public PayFieldsHost(PayFieldsConfig payFieldsConfig, string tempUserDataFolder, bool showBrowserDevTools = false)
        {
            InitializeComponent();

            _payFieldsConfig = payFieldsConfig;
            // InitializeWebView is async void, so the constructor does not wait for the browser to
            // be ready, and exceptions raised inside it are not thrown back through this
            // constructor.
            InitializeWebView(tempUserDataFolder, showBrowserDevTools);
            Title = "Payment Manager - Enter Card Info";
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Dispose WebView2 control to release browser resources and prevent process leaks
            if (webView != null)
            {
                webView.Dispose();
            }
            base.OnClosing(e);
        }

        private async void InitializeWebView(string tempUserDataFolder, bool showBrowserDevTools)
        {
            string rootDirectory = "";

            // Opens the HKLM subkey named by the configured registry location.
            var registryKey = Registry.LocalMachine.OpenSubKey(_payFieldsConfig.RegistryLocation);

            if (registryKey == null)
                PayFieldsConfig.ThrowConfigurationException("WebView2 Payment Manager Registry Install Path Missing.");

            // If the InstallPath value is missing, GetValue returns null and ToString throws; a
            // null key never reaches here because ThrowConfigurationException always throws.
            rootDirectory = registryKey.GetValue("InstallPath").ToString();
            
            registryKey.Close();

            // Chooses the native loader folder matching the process bitness, such as
            // runtimes\win-x64\native for a 64-bit process or runtimes\win-x86\native for 32-bit;
            // it is set before CreateAsync creates the environment.
            var architecture = Environment.Is64BitProcess ? "64" : "86";
            CoreWebView2Environment.SetLoaderDllFolderPath(Path.Combine(rootDirectory, "runtimes\\win-x" + architecture + "\\native"));

            // A null browser folder uses the installed runtime, while browser data goes to the
            // per-process temp folder passed in by GetCardInfo.
            var environment = await CoreWebView2Environment.CreateAsync(null, tempUserDataFolder);
            await webView.EnsureCoreWebView2Async(environment);

            // Turns off context menus, error pages, the status bar, zoom, autofill and password
            // saving, and blocks host objects; dev tools follow the caller's flag.
            webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webView.CoreWebView2.Settings.AreDevToolsEnabled = showBrowserDevTools;
            webView.CoreWebView2.Settings.AreHostObjectsAllowed = false;
            webView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
            webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
            webView.CoreWebView2.Settings.IsZoomControlEnabled = false;
            webView.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
            webView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;

            // Subscribed before navigation so the page's first Ready message is not missed.
            webView.CoreWebView2.WebMessageReceived += OnWebMessageReceived;

            if (showBrowserDevTools)
                webView.CoreWebView2.OpenDevToolsWindow();

            var contentPath = Path.Combine(rootDirectory, "web-assets");
            webView.CoreWebView2.SetVirtualHostNameToFolderMapping(_hostName, contentPath, CoreWebView2HostResourceAccessKind.Allow);
            webView.Source = new Uri($"https://{_hostName}/index.html");
        }

        /// <summary>
        /// Reports the runtime as absent when the version string is empty or when the lookup throws
        /// for any reason.
        /// </summary>
        public static bool IsWebViewRuntimeInstalled()
        {
            try
            {
                var installedVersion = CoreWebView2Environment.GetAvailableBrowserVersionString();

                return !string.IsNullOrEmpty(installedVersion);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when the folder did not exist or was deleted; any failure, for example
        /// files still held by the browser process, yields false.
        /// </summary>
        private static bool SafeDeleteFolder(string folderPath)
        {
            try
            {
                if (Directory.Exists(folderPath))
                    Directory.Delete(folderPath, true);

                return true;
            }
            catch { }

            return false;
        }

        public static TokenResult GetCardInfo(out bool userCancelled, Dispatcher currentDispatcher = null,
            string defaultCardholderAddress = "",
            string defaultCardholderPostalCode = "",
            string defaultCardholderName = "")
        {
            var payFieldsConfig = new PayFieldsConfig(defaultCardholderAddress, defaultCardholderPostalCode,
                defaultCardholderName);

            var tempPath = Path.GetTempPath();
            // The folder name is a fixed prefix plus the process id, so every call in one process
            // reuses the same folder.
            var tempUserDataFolder = Path.Combine(tempPath, "LANTERIX.EPay3.WebView.PID-" + Process.GetCurrentProcess().Id);

            // The configuration is built before this check, so configuration errors surface before
            // a missing runtime is reported.
            if (!IsWebViewRuntimeInstalled())
                PayFieldsConfig.ThrowConfigurationException("WebView2 runtime installation required.");
            var payFieldsHost = new PayFieldsHost(payFieldsConfig, tempUserDataFolder);
            // ShowDialog blocks until the window closes and returns true only when the Success
            // message set DialogResult.
            var cardInfoFound = payFieldsHost.ShowDialog();


            // Any close that is not a success, including the user closing the window, counts as
            // cancelled.
            userCancelled = cardInfoFound == false;

            // Cleanup runs only when a dispatcher is supplied; the 500 ms delay gives the browser
            // time to release its files, and the delete result is ignored.
            currentDispatcher?.InvokeAsync(async () =>
            {
                await Task.Delay(500);
                SafeDeleteFolder(tempUserDataFolder);
            });
            // Returns null whenever the dialog was not completed with a token.
            return cardInfoFound == true ? payFieldsHost._tokenResult : null;
        }

        private void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // The message arrives as JSON text and is parsed with snake_case names into an action
            // and an untyped payload.
            var message = WebViewMessage<object>.FromJson(e.WebMessageAsJson);

            switch (message.Action)
            {
                case MessageType.Ready:
                    Keyboard.Focus(webView);
                    // Hands the camelCase configuration to the page's setConfig function; the
                    // script task is discarded and not awaited.
                    _ = webView.ExecuteScriptAsync($"window.jaltedex_com.ePayV3.setConfig({_payFieldsConfig.ToJson()})");
                    break;

                case MessageType.Success:
                   _tokenResult = message.AsTokenResult();
                    // Setting DialogResult closes the modal window and makes ShowDialog return
                    // true.
                    DialogResult = true;
                    break;

                default:
                    // Any other action throws inside the event handler.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
