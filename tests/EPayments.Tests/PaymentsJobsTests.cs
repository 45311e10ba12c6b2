using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient;
using EPaymentsBELSAZOClient.Models;
using EPaymentsBELSAZOClient.Native.Data;
using EPaymentsBELSAZOClient.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Gpi = EPaymentsBELSAZOClient.ManualEntryTokenProviders.GpiPayFields.Models;

namespace EPayments.Tests
{
    /// <summary>
    /// The 002 jobs through the PaymentsWebClient calls their code makes, against the stand-in. The
    /// dialogs and PaymentsClient cannot run under Mono (its static constructor builds a WPF
    /// Application), so the tenant and device are passed as the host would set them, and the web
    /// client holds a token from AuthenticationTokenClient.
    /// </summary>
    [Collection("StandIn")]
    public class PaymentsJobsTests
    {
        /// <summary>
        /// A Success message as the card-entry web view sends it. J5 turns it into the temporary
        /// token tmp-5 plus the cardholder, address and postal code.
        /// </summary>
        private const string CardMessage = "{\"action\":\"Success\",\"payload\":{\"response\":{\"temporary_token\":\"tmp-5\",\"card\":{\"type\":\"VISA\"," +
            "\"masked_card_number\":\"4111********1111\",\"expiry_month\":\"12\",\"expiry_year\":\"29\"}},\"avs\":{\"address\":\"1 Main St\",\"postal_code\":\"12345\"},\"cardholder_name\":\"Ann Lee\"}}";

        private readonly PaymentsWebClient web = PaymentsWebClient.CreateInstance();
        /// <summary>
        /// The tenant is "T" followed by 12 hex characters, new for each test, so two tests never
        /// share a tenant.
        /// </summary>
        private readonly string tenant = "T" + Id();

        public PaymentsJobsTests()
        {
            web.SecurityAccessToken = SignIn(StandInFixture.Password).Token;
        }

        private AuthenticationResponseModel SignIn(string password)
        {
            return new AuthenticationTokenClient(new AuthenticationRequestModel { Username = StandInFixture.User, Password = password },
                web.AuthenticationAddress).PostSecurityAccessRequest();
        }

        /// <summary>
        /// Takes the first 12 of the 32 hex digits of a new Guid. It is used for tenant,
        /// transaction and external merchant ids.
        /// </summary>
        private static string Id() => Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>
        /// The account number ends in 6789, which J6, J8 and J9 expect back as the reported account
        /// number.
        /// </summary>
        private static ACHRequestDetail Ach() => new ACHRequestDetail
        {
            AccountType = "Checking", FirstName = "Ann", LastName = "Lee", AccountNumber = "000123456789", RoutingNumber = "021000021"
        };

        /// <summary>
        /// The host's setup (Configure, LinkMerchant): a location, the merchant at it and a card device.
        /// </summary>
        private MerchantResult Merchant(int dpmsMerchantId)
        {
            // A LocationId of -1 asks for a new location, and the returned location carries the id
            // the server gave it.
            var location = web.PostLocation(new Location { LocationId = -1, Description = "Front desk" });
            var merchant = web.PutMerchant(new MerchantResult { DpmsTenantId = tenant, DpmsMerchantId = dpmsMerchantId,
                DpmsMerchantName = "Clinic " + dpmsMerchantId, ExternalMerchantId = "X" + dpmsMerchantId, LocationId = location.LocationId });
            // The device id is 1000 plus the location id, so each location's device gets its own
            // id. The device is tied to the new merchant.
            web.PutDevice(new DeviceResult { DeviceId = 1000 + location.LocationId, LocationId = location.LocationId,
                MerchantId = merchant.MerchantId, Description = "Card reader", DeviceInUse = true });
            return merchant;
        }

        /// <summary>
        /// DeviceId defaults to -1, and the original transaction id starts empty; only the undo
        /// requests fill it in.
        /// </summary>
        private PostTransactionRequest Request(TransactionType type, string id, int dpmsMerchantId, decimal? amount, int deviceId = -1)
        {
            return new PostTransactionRequest
            {
                DeviceId = deviceId, TransactionType = type,
                TransactionRequestDetail = new TransactionRequestDetail { DpmsTransactionId = id, TransactionAmount = amount, GuarantorName = "Ann Lee",
                    DpmsGuarantorId = "G1", DpmsTenantId = tenant, DpmsMerchantId = dpmsMerchantId, OriginalDpmsTransactionId = "", PatientName = "Bo Lee" }
            };
        }

        /// <summary>
        /// Posts a 25.00 card sale by default and returns its id, so a test can look the
        /// transaction up later. The result itself is not used.
        /// </summary>
        private string Sale(int dpmsMerchantId, decimal amount = 25m)
        {
            var id = Id();
            web.PostTransaction<PostTransactionResult>(Request(TransactionType.SaleCC, id, dpmsMerchantId, amount, 1000));
            return id;
        }

        /// <summary>
        /// The capture dialogs' request: no transaction id, a card-entry token or the bank account.
        /// </summary>
        private PostTransactionResult Capture(bool ach, int dpmsMerchantId)
        {
            // A capture has no transaction id. A bank-account capture has no amount, while a card
            // capture sends 0 and a temporary external token named "tmp-" plus a new id.
            var request = Request(ach ? TransactionType.CaptureACHManually : TransactionType.CaptureCCManually, string.Empty, dpmsMerchantId, ach ? (decimal?)null : 0m);
            var detail = request.TransactionRequestDetail;
            if (ach)
            {
                detail.ACH = Ach();
            }
            else
            {
                (detail.ExternalToken, detail.IsExternalTokenTemporary, detail.CardholderName) = ("tmp-" + Id(), true, "Ann Lee");
            }
            return web.PostTransaction<PostTransactionResult>(request);
        }

        /// <summary>
        /// Sends the client assembly's own version, so J5 expects no update to be offered.
        /// </summary>
        private ToolkitVersionResult Version(int dpmsMerchantId, int deviceId) => web.CheckToolkitVersion(new ToolkitVersionRequest { DeviceId = deviceId,
            DpmsTenantId = tenant, DpmsMerchantId = dpmsMerchantId, MachineName = Environment.MachineName,
            VersionNumber = typeof(PaymentsWebClient).Assembly.GetName().Version.ToString() });

        private PrintReceiptRequest Receipt(string id) => new PrintReceiptRequest { DpmsTransactionId = id, DpmsTenantId = tenant,
            PracticeName = "Clinic", TimezoneId = TimeZoneInfo.Local.Id, CountryCode = "US", Language = "US" };

        /// <summary>
        /// Local midnight is turned into UTC before it is formatted as MM-dd-yyyy. At UTC+2, for
        /// example, local midnight is 22:00 UTC of the day before, so the string names that earlier
        /// day.
        /// </summary>
        private static string Day(DateTime day) => TimeZoneInfo.ConvertTimeToUtc(day, TimeZoneInfo.Local).ToString("MM-dd-yyyy", CultureInfo.InvariantCulture);

        [Fact]
        public void J2_RegisterTenant_PostsTheTenant()
        {
            // A new tenant is expected to get a positive TenantId and then show up in GetTenants.
            Assert.True(web.PostTenant(new Tenant { DpmsTenantId = tenant, Description = "Clinic" }).TenantId > 0);
            Assert.Contains(web.GetTenants(), t => t.DpmsTenantId == tenant);
        }

        [Fact]
        public void J3_LinkMerchant_PutsTheMerchant()
        {
            // The merchant is put with no location, and reading it back by dpms merchant id 3
            // should give the ExternalMerchantId and a server-given MerchantId.
            web.PutMerchant(new MerchantResult { DpmsTenantId = tenant, ExternalMerchantId = "X3", DpmsMerchantId = 3, DpmsMerchantName = "Clinic 3" });
            var linked = web.GetMerchant(3, tenant);
            Assert.Equal("X3", linked.ExternalMerchantId);
            Assert.True(linked.MerchantId > 0);
        }

        [Fact]
        public void J4_GetMerchants_ListsTheTenantsMerchants()
        {
            Merchant(41);
            Merchant(42);
            // The tenant is new, so its merchant list holds just these two, expected in the order
            // they were added.
            Assert.Equal(new[] { "Clinic 41", "Clinic 42" }, web.GetMerchants(tenant).Select(m => m.DpmsMerchantName));
        }

        [Fact]
        public async Task J5_CreateCCTransaction_ChargesAManuallyEnteredCardAndFindsItByItsId()
        {
            var merchant = Merchant(5);
            var id = Id();
            // These are the checks the card dialog makes before charging. They cover the
            // merchant's region and location, the guarantor's last card, the merchant's one
            // device, an unused transaction id and the toolkit version.
            Assert.Equal("US", (await web.GetRegionByDpmsMerchantIdAndTenantIdAsync(5, tenant)).CountryCode);
            Assert.Equal(merchant.LocationId, web.GetMerchant(5, tenant).LocationId);
            Assert.False(web.QueryDpmsGuarantorLastCardUsed("G1", tenant).UseLastCard);
            Assert.Single(web.GetDevicesFilteredByMerchant(merchant.LocationId, tenant, 5));
            // An id nobody has used yet is expected to be valid; after the sale at 730 the same id
            // no longer is.
            Assert.True(web.QueryValidDpmsTransactionId(id, tenant));
            Assert.False(Version(5, -1).UpdateAvailable);

            // Parses CardMessage, turns it into the token result, then into the token, address,
            // postal code and cardholder copied onto the request.
            var card = ExternalCardTokenInfo.FromIManualEntryToken(Gpi.WebViewMessage<object>.FromJson(CardMessage).AsTokenResult());
            var request = Request(TransactionType.SaleManualCC, id, 5, 25m);
            var detail = request.TransactionRequestDetail;
            (detail.ExternalToken, detail.IsExternalTokenTemporary, detail.Address, detail.PostalCode, detail.CardholderName)
                = (card.Token, card.IsTokenTemporary, card.Address, card.PostalCode, card.CardholderName);
            var result = web.PostTransaction<PostTransactionResult>(request, 300000);

            // The 25m amount comes back as the text "25.00", and the external token is the tmp-5
            // token from the message.
            Assert.Equal(("Approved", "25.00", "tmp-5"), (result.ResponseStatus, result.Amount, result.ExternalTokenId));
            Assert.False(web.QueryValidDpmsTransactionId(id, tenant));
            Assert.Equal("Ann Lee", web.GetTransaction(id, tenant).CardHolder);
        }

        [Fact]
        public void J6_CreateACHTransaction_ChargesTheBankAccount()
        {
            Merchant(6);
            var id = Id();
            Assert.Equal("Clinic 6", web.GetMerchant(6, tenant).DpmsMerchantName);
            Assert.True(web.QueryValidDpmsTransactionId(id, tenant));
            // Device 0 is passed for the bank-account sale, where the card sales use a device id.
            var request = Request(TransactionType.SaleManualACH, id, 6, 40m, 0);
            request.TransactionRequestDetail.ACH = Ach();
            // The stored transaction shows only the last four digits of 000123456789.
            Assert.Equal(("Approved", "6789"), (web.PostTransaction<PostTransactionResult>(request).ResponseStatus, web.GetTransaction(id, tenant).ACHAccontNumber));
        }

        [Fact]
        public void J7_CreateCaptureCC_SavesTheEnteredCardAsAToken()
        {
            Merchant(7);
            Assert.Single(web.GetDevicesByLocation(web.GetMerchant(7, tenant).LocationId));
            // The pay-fields environment is expected to be "standin".
            Assert.Equal("standin", web.GetPayFieldsConfiguration().Environment);
            Version(7, -1);
            Assert.False(string.IsNullOrEmpty(Capture(false, 7).DpmsTokenId));
        }

        [Fact]
        public void J8_CreateCaptureACH_SavesTheBankAccountAsAToken()
        {
            Merchant(8);
            Assert.NotNull(web.GetMerchant(8, tenant));
            var result = Capture(true, 8);
            Assert.Equal("6789", result.AccountNumber);
            Assert.False(string.IsNullOrEmpty(result.DpmsTokenId));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task J9_PaymentPlan_ChargesASavedTokenWithThePlanSurcharge(bool ach)
        {
            Merchant(9);
            // Surcharges are turned on for payment plans at 3 percent for this tenant, before the
            // plan reads its configuration back.
            web.PostConfiguration(new ConfigurationResult { DpmsTenantId = tenant, SurchargeEnabled = true, AllowSurchargeForPaymentPlans = true, DefaultSurchargePercent = 3m });
            var token = Capture(ach, 9).DpmsTokenId;
            var id = Id();

            Assert.True(web.QueryValidDpmsTransactionId(id, tenant));
            var configuration = await web.GetConfigurationAsync(tenant);
            var type = ach ? TransactionType.PaymentPlanACH : TransactionType.PaymentPlanCC;
            var request = Request(type, id, 9, 100m, 0);
            (request.TransactionRequestDetail.DpmsTokenId, request.TransactionRequestDetail.AllowPartial, request.TransactionRequestDetail.IsPaymentPlan,
                request.TransactionRequestDetail.SurchargePercent) = (token, false, true, configuration.DefaultSurchargePercent);
            // The request carries the saved token, no partial approval, the plan flag and the 3
            // percent read from the configuration.
            var result = web.PostTransaction<PostTransactionResult>(request);

            // PaymentPlan.IsSuccess is given empty plan data and the same transaction type, and
            // judges only the result.
            Assert.True(new PaymentPlan(new PaymentPlanData(), type).IsSuccess(result));
            // 3 percent of 100.00 is 3.00, reported apart from the amount. Only the bank-account
            // plan reports the account's last four digits; a card plan gives null.
            Assert.Equal(("100.00", "3.00", ach ? "6789" : null), (result.Amount, result.SurchargeAmount, result.AccountNumber));
        }

        [Fact]
        public async Task J10_UndoCardPayment_VoidsTheOriginal()
        {
            Merchant(10);
            var original = Sale(10);
            var undoId = Id();
            var info = web.GetTransaction(original, tenant);
            Assert.Equal("US", (await web.GetRegionByDpmsMerchantIdAndTenantIdAsync(info.DpmsMerchantId, tenant)).CountryCode);
            Assert.True(web.QueryValidDpmsTransactionId(undoId, tenant));
            // Merchant created exactly one device for merchant 10, and Assert.Single both checks
            // that and returns it.
            var device = Assert.Single(web.GetDevicesByTenantAndMerchant(info.DpmsTenantId, info.DpmsMerchantId));
            Version(10, device.DeviceId);

            var request = Request(TransactionType.UndoCC, undoId, info.DpmsMerchantId, 25m, device.DeviceId);
            // The undo points at the sale through OriginalDpmsTransactionId. Without it there is
            // no original to void.
            request.TransactionRequestDetail.OriginalDpmsTransactionId = original;
            var result = web.PostUndoTransaction<PostTransactionResult>(request, 300000);

            // Undoing a card sale is expected to become a VoidCC, and the original sale's status
            // should change to Voided.
            Assert.Equal(("VoidCC", "Voided"), (result.UndoTransactionInfo.UndoTransactionType, web.GetTransaction(original, tenant).TransactionStatus));
            // The receipt printed on the device is the undo's, not the original sale's.
            Assert.True(web.PostPrintReceiptOnDevice(device.DeviceId, Receipt(undoId)).IsSuccessful);
        }

        [Fact]
        public async Task J11_TransactionDetails_ShowsTheTransactionAndItsRegion()
        {
            Merchant(11);
            var id = Sale(11, 12.5m);
            // false is passed as the third argument. The list should hold one row whose authorized
            // amount is the 12.5 sold.
            var row = Assert.Single(web.GetSingleTransaction(id, tenant, false));
            Assert.Equal(12.5m, row.AmountAuthorized);
            Assert.Equal("USD", (await web.GetRegionByDpmsMerchantIdAndTenantIdAsync(row.DpmsMerchantId, tenant)).CurrencyCode);
        }

        [Fact]
        public void J12_TransactionDetailsForDateRange_ListsTheTenantsTransactionsOfTheDays()
        {
            Merchant(12);
            Sale(12);
            Sale(12);
            var start = DateTime.Today;
            // Both sales fall on today in this tenant. Start and end are the same day, and both go
            // through Day, so exactly 2 are expected.
            Assert.Equal(2, web.GetTransactionsByTenantIdAndDateRange(tenant, Day(start), Day(start), TimeZoneInfo.Local.Id).Count);
        }

        [Fact]
        public void J13_PrintPDFReceipt_GivesThePdfOfTheTransaction()
        {
            Merchant(13);
            var id = Sale(13);
            Assert.Equal("US", web.GetTransactionMerchantRegion(tenant, id).CountryCode);
            using (var pdf = web.PostPrintReceipt(Receipt(id)))
            {
                // A PDF file starts with '%', so the first byte tells a PDF from an error text.
                Assert.Equal('%', pdf.ReadByte());
            }
        }

        [Fact]
        public async Task J14_ReprintReceiptOnDevice_PrintsOnTheMerchantsDevice()
        {
            Merchant(14);
            var info = web.GetTransaction(Sale(14), tenant);
            await web.GetRegionByDpmsMerchantIdAndTenantIdAsync(info.DpmsMerchantId, info.DpmsTenantId);
            var device = Assert.Single(web.GetDevicesByLocation(web.GetMerchant(info.DpmsMerchantId, tenant).LocationId));
            Version(14, device.DeviceId);
            var printed = web.PostPrintReceiptOnDevice(device.DeviceId, Receipt(info.DpmsTransactionId), 240000);
            Assert.Equal((true, "DONE"), (printed.IsSuccessful, printed.Status));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void J15_PrintDailyTransactionReport_GivesAPdfOrNoTransactions(bool sold)
        {
            Merchant(15);
            if (sold)
            {
                Sale(15);
            }
            var request = new PrintTransactionReportRequest { DpmsTenantId = tenant, StartDate = DateTime.Today, EndDate = DateTime.Today,
                TimeZoneId = TimeZoneInfo.Local.Id, DpmsMerchantId = 15 };
            if (sold)
            {
                using (var pdf = web.PrintDailyTransactionReport(request))
                {
                    Assert.Equal('%', pdf.ReadByte());
                }
            }
            else
            {
                // With no sale in the range, the report call is expected to throw
                // ApplicationException instead of giving an empty PDF.
                Assert.Throws<ApplicationException>(() => web.PrintDailyTransactionReport(request));
            }
        }

        [Fact]
        public void J16_GetToken_ReadsASavedToken()
        {
            Merchant(16);
            var token = web.GetToken(Capture(false, 16).DpmsTokenId);
            Assert.Equal(("G1", "Ann Lee"), (token.DpmsGuarantorId, token.CardholderName));
            // A token id that was never saved should give a WebException carrying a 404 response.
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)Assert.Throws<WebException>(() => web.GetToken("unknown")).Response).StatusCode);
        }

        [Fact]
        public async Task J17_Configure_SavesAndReadsBackItsTabs()
        {
            // A tenant without settings answers 404: the dialog then posts them.
            Assert.Contains("404", Assert.Throws<WebException>(() => web.GetConfiguration(tenant)).Message);
            // PostConfiguration creates the settings, and the returned object is then changed and
            // saved again with PutConfiguration.
            var configuration = web.PostConfiguration(new ConfigurationResult { DpmsTenantId = tenant, MachineName = "PC1", PrintReceipt = true });
            configuration.ReceiptCopies = 2;
            web.PutConfiguration(configuration);
            // A TenantId of -1 asks for a new tenant, and Description is then changed through
            // PutTenant.
            var saved = web.PostTenant(new Tenant { TenantId = -1, DpmsTenantId = tenant, Description = "A" });
            saved.Description = "B";
            web.PutTenant(saved);
            var location = web.PostLocation(new Location { LocationId = -1, Description = "Front" });
            location.Description = "Back";
            web.PutLocation(location);
            web.PutMerchant(new MerchantResult { DpmsTenantId = tenant, DpmsMerchantId = 17, DpmsMerchantName = "Clinic 17", ExternalMerchantId = "X17" });
            // This device has no MerchantId, unlike the ones Merchant makes; it is tied only to
            // its location.
            web.PutDevice(new DeviceResult { DeviceId = 1000 + location.LocationId, LocationId = location.LocationId, Description = "Reader", ExternalDeviceId = "E1" });

            Assert.Equal(2, web.GetConfiguration(tenant).ReceiptCopies);
            Assert.Equal("B", (await web.GetTenantsAsync()).Single(t => t.TenantId == saved.TenantId).Description);
            Assert.Equal("Back", (await web.GetLocationsAsync()).Single(l => l.LocationId == location.LocationId).Description);
            Assert.Equal("Reader", (await web.GetDevicesAsync()).Single(d => d.LocationId == location.LocationId).Description);
            // The tenant is new, so its one merchant must be number 17.
            Assert.Equal("Clinic 17", Assert.Single(await web.GetMerchantsAsync(tenant)).DpmsMerchantName);
        }

        [Fact]
        public async Task J18_DoCustomerOnboarding_AddsAndAuthorizesAMerchant()
        {
            Assert.False(string.IsNullOrEmpty(web.GetCustomerOnboardingInstructions()));
            Assert.Contains(await web.GetRegionsAsync(), r => r.CountryCode == "CA");
            var location = web.PostLocation(new Location { LocationId = -1, Description = "North" });
            // The "CLV" prefix plus a new id keeps each run's external merchant id unique. A
            // MerchantId of -1 asks for a new merchant.
            var merchant = web.PostMerchant(new CustomerOnboardingMerchantResult { MerchantId = -1, ExternalMerchantId = "CLV" + Id(), LocationId = location.LocationId, RegionId = 1, Description = "North" });
            merchant.Description = "North clinic";
            web.PutMerchant(merchant);

            // Reading by the new merchant's id should give just that merchant, with the
            // description saved by PutMerchant and region 1.
            var onboarded = Assert.Single(web.GetMerchantsForCustomerOnboarding(merchant.MerchantId));
            Assert.Equal(("North clinic", 1), (onboarded.Description, onboarded.RegionId));
            Assert.Contains(await web.GetMerchantsForCustomerOnboardingAsync(), m => m.MerchantId == merchant.MerchantId);
            Assert.StartsWith(StandInFixture.Prefix, web.GetAuthorizeMerchantUrlForCloverCustomerOnboarding(location.LocationId, 1, merchant.MerchantId));
            Assert.NotEqual(web.GetSuccessUrlForCustomerOnboarding(), web.GetErrorUrlForCustomerOnboarding());
            Assert.NotNull(web.RefreshDevicesForCustomerOnboarding(merchant.MerchantId));
        }

        [Theory]
        [InlineData(409, -4)]
        [InlineData(401, -5)]
        [InlineData(410, -3)]
        [InlineData(404, -2)]
        [InlineData(500, -6)]
        public void NativeAPIUtils_MapsAWebStatusToANativeStatus(int webStatus, int nativeStatus)
        {
            // The pairs checked are 409 to -4, 401 to -5, 410 to -3, 404 to -2 and 500 to -6.
            Assert.Equal(nativeStatus, NativeAPIUtils.ConvertWebStatusCodeToNativeStatusCode(webStatus));
        }

        [Theory]
        [InlineData("duplicate id", -4, "is used already.")]
        [InlineData("unknown original", -2, "Original transaction not found.")]
        [InlineData("wrong password", -5, "")]
        [InlineData("no server", -6, null)]
        public void WebUtils_MapsAWebErrorToANativeStatusAndItsMessage(string error, int status, string message)
        {
            // Each case makes a real failing call to get a WebException. They are a repeated
            // transaction id, an undo of the unknown original, a wrong password, and a client at
            // port 1 of localhost that is expected to get no answer.
            var ex = Assert.Throws<WebException>(() =>
            {
                // Only the "unknown original" case uses this request, but building it needs no
                // server, so it is built for every case.
                var request = Request(TransactionType.UndoCC, Id(), 1, 1m);
                request.TransactionRequestDetail.OriginalDpmsTransactionId = "unknown";
                switch (error)
                {
                    // Sale(1) posts an id and returns it, and posting a second sale with that same
                    // id is expected to be refused as a duplicate.
                    case "duplicate id": web.PostTransaction<PostTransactionResult>(Request(TransactionType.SaleCC, Sale(1), 1, 1m)); break;
                    case "unknown original": web.PostUndoTransaction<PostTransactionResult>(request); break;
                    case "wrong password": SignIn("wrong"); break;
                    default: new PaymentsWebClient { BaseAddress = "http://localhost:1/" }.GetTenants(); break;
                }
            });
            var utils = new WebUtils();
            Assert.Equal(status, utils.GetNativeStatusFromWebErrorResponse(ex));
            // EndsWith with an empty string is always true, so the wrong-password case checks only
            // the status. In the no-server case the message should end with the exception's own
            // message.
            Assert.EndsWith(message ?? ex.Message, utils.WebErrorResponseMessage(ex));
        }

        [Fact]
        public void TransactionTypes_CountsTheSignatureRejectionUndoAsAnUndoNotASale()
        {
            // The enum member's name is what the TransactionTypes checks take.
            var type = TransactionType.UndoCCRejectSignature.ToString();
            Assert.True(TransactionTypes.IsUndoTransactionType(type));
            Assert.False(TransactionTypes.IsSaleTransactionType(type));
        }

        /// <summary>
        /// Signs in as PaymentsWebClient.Authenticate does, with the test's credentials in place of
        /// PaymentsClient's.
        /// </summary>
        private class SigningInClient : PaymentsWebClient
        {
            /// <summary>
            /// SignIns counts each Authenticate call, the one the client makes after a 401.
            /// </summary>
            public int SignIns;
            public bool Refused;

            public override void Authenticate()
            {
                SignIns++;
                SecurityAccessToken = Refused ? "refused" : new AuthenticationTokenClient(new AuthenticationRequestModel { Username = StandInFixture.User, Password = StandInFixture.Password },
                    StandInFixture.Prefix).PostSecurityAccessRequest().Token;
            }

            /// <summary>
            /// Runs the same sign-in on the thread pool, so the async path counts in SignIns too.
            /// </summary>
            public override Task AuthenticateTask() => Task.Run(Authenticate);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task PaymentsWebClientBase_SignsInOnceAfterA401AndTriesAgain(bool async)
        {
            var client = new SigningInClient { BaseAddress = StandInFixture.Prefix, SecurityAccessToken = "expired" };
            Assert.NotNull(async ? await client.GetTenantsAsync() : client.GetTenants());
            Assert.Equal(1, client.SignIns);

            // From here on the new sign-in yields a refused token, so the repeated call fails as
            // well.
            client.Refused = true;
            client.SecurityAccessToken = "expired";
            // The second 401 is expected to come out as a WebException holding the Unauthorized
            // response. The client does not sign in again and again.
            var refused = async ? await Assert.ThrowsAsync<WebException>(client.GetTenantsAsync) : Assert.Throws<WebException>(() => client.GetTenants());
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
        }

        [Fact]
        public void PayFieldsConfig_WritesTheWebSettingsAndTheDefaultCardholderAsCamelCaseJson()
        {
            var json = JObject.Parse(new Gpi.PayFieldsConfig("1 Main St", "12345", "Ann Lee").ToJson());
            // The key and environment come from the web settings as "standin", and the registry
            // location is a fixed path. The postal code comes from the second constructor
            // argument, under defaultCardholder.
            Assert.Equal(new[] { "standin", "standin", @"SOFTWARE\CymeVel\ePayments\v3", "12345" },
                new[] { json["apiKey"], json["environment"], json["registryLocation"], json["defaultCardholder"]["postalCode"] }.Select(t => (string)t));
        }

        [Theory]
        [InlineData("{\"action\":\"Ready\"}", true)]
        [InlineData("{\"action\":\"Declined\"}", false)]
        public void WebViewMessage_ReadsOnlyTheActionsItKnows(string json, bool known)
        {
            // Ready is an action the message type knows, so it parses into MessageType.Ready.
            if (known)
            {
                Assert.Equal(Gpi.MessageType.Ready, Gpi.WebViewMessage<object>.FromJson(json).Action);
            }
            else
            {
                // Declined is not a known action, and parsing is expected to throw a JsonException
                // or a type derived from it, which ThrowsAny accepts.
                Assert.ThrowsAny<JsonException>(() => Gpi.WebViewMessage<object>.FromJson(json));
            }
        }
    }
}
