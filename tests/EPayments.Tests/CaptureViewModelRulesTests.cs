using System;
using System.IO;
using System.Linq;
using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient;
using EPaymentsBELSAZOClient.Security;
using EPaymentsBELSAZOClient.ViewModels;
using Xunit;

namespace EPayments.Tests
{
    /// <summary>
    /// The rules of the capture and reprint view models that run without their windows.
    /// </summary>
    [Collection("StandIn")]
    public class CaptureViewModelRulesTests
    {
        /// <summary>
        /// Gives the test an instance of EPaymentsViewModelBase to call GetToolkitVersion on.
        /// </summary>
        private class ToolkitViewModel : EPaymentsViewModelBase
        {
        }

        [Fact]
        public void ACHInformationViewModel_GivesEachFailingFieldItsWholeMessage()
        {
            // The view model is built with no input, so FirstName fails, and GetErrors is expected
            // to hold exactly that one full sentence.
            var errors = new ACHInformationViewModel(Region.US).GetErrors("FirstName").Cast<object>();
            Assert.Equal(new object[] { "You must specify a valid First Name." }, errors);
        }

        [Fact]
        public void GetToolkitVersion_AsksTheServerAgainEightHoursAfterItsLastAnswer()
        {
            // This must run before the path below is expanded, because a new PROGRAMDATA for each
            // run makes the settings file start from nothing.
            Environment.SetEnvironmentVariable("PROGRAMDATA", Path.Combine(Path.GetTempPath(), "ProgramData" + Guid.NewGuid().ToString("N")));
            var folder = Directory.CreateDirectory(Environment.ExpandEnvironmentVariables(@"%PROGRAMDATA%\LanvirioDental\EPayments")).FullName;
            var path = Path.Combine(folder, "EPaymentsBELSAZOClientToolkitSettings.json");
            File.WriteAllText(path, "{\"ToolkitVersionResult\":{\"VersionNumber\":\"0.9.0.0\"}}");
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddHours(-7));
            PaymentsWebClient.CreateInstance().SecurityAccessToken = new AuthenticationTokenClient(new AuthenticationRequestModel
                { Username = StandInFixture.User, Password = StandInFixture.Password }, StandInFixture.Prefix).PostSecurityAccessRequest().Token;
            var viewModel = new ToolkitViewModel();

            Assert.Equal("0.9.0.0", viewModel.GetToolkitVersion("T1", 1, 1001).VersionNumber);
            File.SetLastWriteTimeUtc(path, File.GetLastWriteTimeUtc(path).AddHours(-2));
            viewModel.GetToolkitVersion("T1", 1, 1001);
            Assert.Contains("\"1.0.0.0\"", File.ReadAllText(path));
        }
    }
}
