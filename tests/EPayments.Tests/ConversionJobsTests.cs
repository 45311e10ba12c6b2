using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EpaymentsBELSAZOConversionUtilites;
using EpaymentsConversionClient;
using EpaymentsConversionClient.ConversionDataStructs;
using EpaymentsConversionClient.DataModels.ConversionServiceDataModels;
using Xunit;

namespace EPayments.Tests
{
    /// <summary>
    /// The 003 jobs through the code their COM methods call (the COM methods name MessageBox, which
    /// Mono lacks), against the stand-in.
    /// </summary>
    [Collection("StandIn")]
    public class ConversionJobsTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own communicator,
        /// and the log path is set again before it runs.
        /// </summary>
        private readonly EpaymentServiceCommunicator service = new EpaymentServiceCommunicator();

        public ConversionJobsTests()
        {
            // LogFilePath is static, so this setting holds for every later log call until
            // TheFirstMessageToANewLogFileIsWritten points it somewhere else.
            UtilitiesLogger.LogFilePath = Path.Combine(Path.GetTempPath(), "EPayments.Tests.conversion.log");
        }

        /// <summary>
        /// The default is the right password, and K1 passes a wrong one.
        /// </summary>
        private Task<string> SignIn(string password = StandInFixture.Password)
        {
            return service.PostAuthenticationTokenAsync(new AuthenticationInfo { Username = StandInFixture.User, Password = password });
        }

        /// <summary>
        /// Sends a batch as TransmitBatchToService does.
        /// </summary>
        private async Task<bool> Transmit(string tenant, string jobId, int batchId, string token, params TokenStructComModel[] tokens)
        {
            // The three steps run in order: get an upload URL for this tenant, job and batch, put
            // the tokens JSON there, then report the blob as uploaded. && stops at the first
            // failure, so a non-OK URL answer gives false with nothing uploaded.
            var blobUrl = await service.GetBlobUploadUrlAsync(tenant, jobId, batchId, token);
            return blobUrl.ResponseCode == HttpStatusCode.OK
                && await service.PutBlobFileAsync(ConversionUtilities.BuildTokensJson(tokens.ToList()), blobUrl.FileUploadUrl)
                && await service.PostBlobUploadSuccessAsync(ConversionUtilities.BuildBlobJson(tenant, jobId, batchId), token);
        }

        private static TokenStructComModel Token(string id, string type)
        {
            // AccountType ("Cc" or "Ach") picks the JSON shape, and every other field is fixed.
            // The account number ends in 6789, which K3 and K5 read back as the last four digits.
            return new TokenStructComModel { DpmsTokenId = id, AcountNumber = "000123456789", RoutingNumber = "021000021", ExpirationDate = "1229",
                AccountHolderName = "Ann Lee", DpmsGuarantorId = "G1", MerchantId = "7", AccountType = type, BankAccountType = "Checking" };
        }

        [Theory]
        [InlineData(StandInFixture.Password, true)]
        [InlineData("wrong", false)]
        public async Task K1_SignInGivesATokenOnlyForTheRightPassword(string password, bool signedIn)
        {
            // A refused sign-in is expected to give an empty string, not an exception, so
            // comparing with "" tells the two cases apart.
            Assert.Equal(signedIn, await SignIn(password) != "");
        }

        [Fact]
        public async Task K3_K7_TransmittedBatchesComeBackAsConvertedTokens()
        {
            var token = await SignIn();
            var id = Guid.NewGuid().ToString("N");
            // Both batches belong to one job. Batch 1 holds two card tokens and batch 2 holds one
            // bank-account token.
            Assert.True(await Transmit("T-k3", id, 1, token, Token("C1" + id, "Cc"), Token("C2" + id, "Cc")));
            Assert.True(await Transmit("T-k3", id, 2, token, Token("A1" + id, "Ach")));

            var cards = (await service.GetConvertedCcTokensListAsync(token)).Select(t => t.dpmsTokenId).ToList();
            Assert.Contains("C1" + id, cards);
            Assert.Contains("C2" + id, cards);
            var account = (await service.GetConvertedAchTokensListAsync(token)).Single(t => t.dpmsTokenId == "A1" + id);
            // "000123456789" is expected back as "6789", its last four digits, next to the holder
            // name and guarantor.
            Assert.Equal(new[] { "Ann Lee", "6789", "G1" }, new[] { account.achAccountName, account.achAccountNumber, account.dpmsGuarantorId });
        }

        [Fact]
        public async Task K4_TheTenantsJobIdIsTheOneItsConversionStartedWith()
        {
            var token = await SignIn();
            // The start gives a Guid, while GetConversionJobIdAsync gives a string, so the two are
            // compared through ToString.
            var jobId = await service.PostConversionBatchStartAsync("T-k4", token);
            Assert.NotEqual(Guid.Empty, jobId);
            Assert.Equal(jobId.ToString(), await service.GetConversionJobIdAsync("T-k4", token));
        }

        [Fact]
        public async Task K5_JobAndFileStatusFollowTheBatches()
        {
            var token = await SignIn();
            var jobId = (await service.PostConversionBatchStartAsync("T-k5", token)).ToString();
            // The status is 0 before any batch, 2 once batch 1 has been uploaded and confirmed,
            // and 1 again once batch 2 has a URL but nothing uploaded.
            Assert.Equal(0, await service.GetConversionJobStatusAsync(jobId, token));
            Assert.True(await Transmit("T-k5", jobId, 1, token, Token("C1", "Cc"), Token("C2", "Cc")));
            Assert.Equal(2, await service.GetConversionJobStatusAsync(jobId, token));

            // Asking for batch 2's URL without uploading counts a second file that is not
            // completed. That gives two files and one completed, with two tokens, both from batch
            // 1.
            await service.GetBlobUploadUrlAsync("T-k5", jobId, 2, token);
            var files = await service.GetConversionFilesStatusAsync(jobId, token);
            Assert.Equal(new[] { 2, 1, 2 }, new[] { files.fileCount, files.completedCount, files.tokenCount });
            Assert.Equal(1, await service.GetConversionJobStatusAsync(jobId, token));
        }

        [Fact]
        public async Task K6_AV1LastStepIsSetAfterTheStartAndReadBack()
        {
            // As SetConversionLastStep does for a V1 conversion that has no step yet.
            var token = await SignIn();
            // The true flag asks for the V1 step, and a tenant whose conversion never started is
            // expected to answer -1.
            Assert.Equal(-1, await service.GetConversionLastStepAsync("T-k6", token, true));
            Assert.NotEqual(Guid.Empty, await service.PostConversionBatchStartAsync("T-k6", token));
            // The step can only be set once the start above has created the tenant's conversion,
            // which is why the start comes first here.
            Assert.True(await service.PutConversionLastStepAsync("T-k6", 3, token, true));
            Assert.Equal(3, await service.GetConversionLastStepAsync("T-k6", token, true));
        }

        [Fact]
        public async Task K8_MerchantInfoAnswersOnlyForALinkedMerchant()
        {
            var token = await SignIn();
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var merchant = "{\"MerchantId\":42,\"DpmsTenantId\":\"T-k8\",\"DpmsMerchantId\":7,\"DpmsMerchantName\":\"Clinic\"}";
                (await http.PutAsync(StandInFixture.Prefix + "v1.0/api/epayments/merchants/dpmsMerchantId/7/dpmsTenantId/T-k8",
                    new StringContent(merchant, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            }
            // dpms merchant 7 is linked and gives MerchantId 42. Merchant 8 is not linked and is
            // expected to give a result with MerchantId 0, not null or an exception.
            Assert.Equal(42, (await service.GetDpmsMerchantInfoAsync("7", "T-k8", token, true)).MerchantId);
            Assert.Equal(0, (await service.GetDpmsMerchantInfoAsync("8", "T-k8", token, true)).MerchantId);
        }

        [Fact]
        public async Task AnEmptyJobListGivesNoJobId()
        {
            // T-none never started a conversion, so its empty job list should give an empty
            // string.
            Assert.Equal("", await service.GetConversionJobIdAsync("T-none", await SignIn()));
        }

        [Theory]
        [InlineData(HttpStatusCode.ServiceUnavailable, 2, HttpStatusCode.OK)]
        [InlineData(HttpStatusCode.NotFound, 1, HttpStatusCode.NotFound)]
        public async Task A503IsRetriedAndA404IsNot(HttpStatusCode first, int calls, HttpStatusCode answer)
        {
            // The inner handler answers First on the first call and OK after that. A 503 is
            // retried, so the second call answers OK and Calls reaches 2. A 404 is not retried, so
            // it comes back as it is after one call.
            var inner = new FirstThenOkHandler { First = first };
            using (var client = new HttpClient(new RetryHandler(inner)))
            {
                Assert.Equal(answer, (await client.GetAsync("http://localhost/any")).StatusCode);
            }
            Assert.Equal(calls, inner.Calls);
        }

        [Fact]
        public void TheFirstMessageToANewLogFileIsWritten()
        {
            // A new Guid name means the log file does not exist before the first message.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log");
            UtilitiesLogger.LogFilePath = path;
            UtilitiesLogger.LogMessage("first message");
            // EndsWith on the trimmed text lets the logger put anything before the message.
            Assert.EndsWith("first message", File.ReadAllText(path).Trim());
            File.Delete(path);
        }

        private class FirstThenOkHandler : HttpMessageHandler
        {
            public HttpStatusCode First;
            public int Calls;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The post-increment compares the old count, so only the very first call gets
                // First.
                return Task.FromResult(new HttpResponseMessage(Calls++ == 0 ? First : HttpStatusCode.OK));
            }
        }
    }
}
