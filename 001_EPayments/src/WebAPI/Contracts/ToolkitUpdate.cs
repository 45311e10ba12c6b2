/*
 * Defines the toolkit version check exchange. The request identifies the device, tenant, merchant,
 * machine and installed version, and ToolkitVersionResult reports any available update.
 */
using System;

namespace EPayments.WebAPI.Contracts
{
    /// <summary>
    /// Toolkit Version Check API Contracts
    /// 
    /// Request sent to the API
    /// Response from the API with information about an available upgrade
    /// </summary>
    public class ToolkitVersionRequest
    {
        public int DeviceId { get; set; }
        public string DpmsTenantId { get; set; }
        public int DpmsMerchantId { get; set; }
        public string MachineName { get; set; }
        public string VersionNumber { get; set; }
    }

    public class ToolkitVersionResult
    {
        public ToolkitVersionResult( bool updateAvailable = false, string versionNumber = "1.0.0.0" )
        {
            UpdateAvailable = updateAvailable;
            VersionNumber = versionNumber;
            VersionDescription = string.Empty;
            // The update defaults to required, so a caller that only sets UpdateAvailable still
            // gets a mandatory update.
            IsOptional = false;
            DownloadUri = string.Empty;
            ReadmeFileUri = string.Empty;
            // DateTime.MaxValue formatted as "yyyy-MM-dd" gives "9999-12-31" under the Gregorian
            // calendar, a deadline that is never reached. It is stored as text, so callers must
            // parse it to compare dates.
            UpdateDeadline = DateTime.MaxValue.ToString( "yyyy-MM-dd" );
            UpdateMessage = string.Empty;
        }

        public bool UpdateAvailable { get; set; }

        public string VersionNumber { get; set; }

        public string VersionDescription { get; set; }

        public bool IsOptional { get; set; }

        public string DownloadUri { get; set; }

        public string ReadmeFileUri { get; set; }

        public string UpdateDeadline { get; set; }

        public string UpdateMessage { get; set; }
    }
}
