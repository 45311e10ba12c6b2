/*
 * Holds one tenant row: its Id, description and DpmsTenantId alongside the Tenant contract, plus
 * the command that opens its editor. Id keeps its default of 0 unless the creator sets it.
 */
using EPayments.WebAPI.Contracts;
using System.Windows.Input;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class TenantViewModel : ConfigurationViewModelBase
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string DpmsTenantId { get; set; }
        public ICommand EditCommand { get; set; }

        public Tenant Tenant { get; set; }

        public TenantViewModel(ICommand editTenantCommand, Tenant tenant)
        {
            this.EditCommand = editTenantCommand;
            this.Tenant = tenant;
        }
    }
}
