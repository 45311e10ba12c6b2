/*
 * Exercises the customer onboarding settings view model and its edit dialogs. It checks that
 * Cancel leaves the edited row unchanged, that a new merchant takes the picked location and the
 * default region, and that dialogs open for a device or merchant with no known location. The show
 * command stores each popup's view model in the popup field and the close command clears it, so a
 * test reads the opened dialog from there. xUnit makes a new instance for each test, so the lists
 * below start fresh every time.
 */
using System.Collections.Generic;
using System.Linq;
using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient;
using EPaymentsBELSAZOClient.Models;
using EPaymentsBELSAZOClient.Security;
using EPaymentsBELSAZOClient.ViewModels;
using Xunit;

namespace EPayments.Tests
{
    /// <summary>
    /// The customer onboarding settings tab and its edit dialogs, with the popups they show
    /// caught by the show command. The window's own view model builds on the WPF Application, so
    /// the settings tab is built without an owner.
    /// </summary>
    [Collection("StandIn")]
    public class CustomerOnboardingRulesTests
    {
        /// <summary>
        /// The one location, with id 5, is given both to the settings view model and to the edit
        /// dialogs built directly.
        /// </summary>
        private readonly List<Location> locations = new List<Location> { new Location { LocationId = 5, Description = "Front", ShowDevices = true } };
        /// <summary>
        /// This list starts empty and is given to the settings view model. AddMerchant expects the
        /// new merchant to be added to this same list.
        /// </summary>
        private readonly List<CustomerOnboardingMerchantResult> merchants = new List<CustomerOnboardingMerchantResult>();
        private object popup;

        private CustomerOnboardingSettingsViewModel Settings(int defaultRegionId = 1)
        {
            var web = PaymentsWebClient.CreateInstance();
            web.SecurityAccessToken = new AuthenticationTokenClient(new AuthenticationRequestModel { Username = StandInFixture.User, Password = StandInFixture.Password },
                web.AuthenticationAddress).PostSecurityAccessRequest().Token;
            return new CustomerOnboardingSettingsViewModel(null, new DelegateCommand(p => popup = p), new DelegateCommand(p => popup = null),
                locations, merchants, new List<DeviceResult>(), defaultRegionId, web);
        }

        private CustomerOnboardingMerchantResult AddMerchant(CustomerOnboardingSettingsViewModel settings)
        {
            // AddMerchantCommand opens its dialog through the show command, so popup then holds
            // the edit view model, and the cast fails if any other dialog opened.
            settings.AddMerchantCommand.Execute(null);
            var edit = (CustomerOnboardingEditMerchantViewModel)popup;
            edit.Description = "North";
            // There is only one location, so Single picks it. Selecting it and pressing Continue
            // should add exactly one merchant.
            edit.Locations.Single().IsSelected = true;
            edit.ContinueCommand.Execute(null);
            return merchants.Single();
        }

        [Fact]
        public void EditDevice_OpensForADeviceWithNoLocation()
        {
            // The device row gets no location, and the dialog should still open with its one
            // location unselected.
            var edit = new CustomerOnboardingEditDeviceViewModel(new CustomerOnboardingDeviceViewModel(null, locations) { Description = "Reader" }, locations);

            Assert.False(edit.Locations.Single().IsSelected);
        }

        [Fact]
        public void EditLocation_CancelKeepsTheDescription()
        {
            var row = new CustomerOnboardingLocationViewModel(null, locations[0]) { Description = "Front" };
            var edit = new CustomerOnboardingEditLocationViewModel(row) { Description = "Back" };

            // The dialog changed Description to "Back", and Cancel must leave the row at "Front".
            edit.CancelCommand.Execute(null);

            Assert.Equal("Front", row.Description);
        }

        [Fact]
        public void EditMerchant_CancelKeepsTheLocation()
        {
            var other = new Location { LocationId = 6, Description = "Back" };
            var row = new CustomerOnboardingMerchantViewModel(null, null, null, locations) { Location = locations[0] };
            var edit = new CustomerOnboardingEditMerchantViewModel(row, new List<Location> { locations[0], other });

            // Last picks "Back" (id 6). After Cancel, the row should still hold the same Location
            // object, which Same checks by reference.
            edit.Locations.Last().IsSelected = true;
            edit.CancelCommand.Execute(null);

            Assert.Same(locations[0], row.Location);
        }

        [Fact]
        public void AddMerchant_TakesThePickedLocation()
        {
            // 5 is the LocationId of the only location, the one AddMerchant selects.
            Assert.Equal(5, AddMerchant(Settings()).LocationId);
        }

        [Fact]
        public void AddMerchant_TakesTheDefaultRegion()
        {
            // Settings(7) makes 7 the default region, and the new merchant is expected to carry
            // it.
            Assert.Equal(7, AddMerchant(Settings(7)).RegionId);
        }

        [Fact]
        public void AuthorizeMerchant_OpensForAMerchantAtAnUnloadedLocation()
        {
            // Location 99 is not in the locations list, and the authorize dialog should still open
            // for this merchant.
            merchants.Add(new CustomerOnboardingMerchantResult { MerchantId = 10, LocationId = 99, RegionId = 1, Description = "North" });
            var settings = Settings();

            // The one merchant result becomes the one merchant row, which is passed as the
            // command's parameter.
            settings.AuthorizeMerchantCommand.Execute(settings.MerchantViewModels.Single());

            Assert.IsType<CustomerOnboardingAuthorizeMerchantViewModel>(popup);
        }
    }
}
