/*
 * Holds one location's fields for the onboarding screens, together with the contract Location it
 * was built from and the command that opens its editor. ShowDevices starts true, which matches the
 * fallback the edit dialog's Cancel uses.
 */
using System.Windows.Input;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class CustomerOnboardingLocationViewModel : CustomerOnboardingViewModelBase
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public bool ShowDevices { get; set; }
        public string Site { get; set; }
        public EPayments.WebAPI.Contracts.Location Location { get; set; }

        public CustomerOnboardingLocationViewModel(ICommand editLocationCommand, EPayments.WebAPI.Contracts.Location location)
        {
            EditCommand = editLocationCommand;
            Id = -1;
            ShowDevices = true;
            Site = "-1";
            Location = location;
        }

        public ICommand EditCommand { get; set; }
    }
}
