namespace EPaymentsBELSAZOClient.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;

    using EPayments.WebAPI.Contracts;
    using EPaymentsBELSAZOClient.Security;

    /// <summary>
    /// The Config Tenants View Model
    /// </summary>
    public class ConfigurationTenantsViewModel : ConfigurationViewModelBase
    {
        private ObservableCollection<TenantViewModel> tenantViewModels;
        private List<Tenant> tenants;
        private ICommand ShowPopupCommand { get; set; }
        private ICommand HidePopupCommand { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationTenantsViewModel" /> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="showPopup">The show popup.</param>
        /// <param name="hidePopup">The hide popup.</param>
        /// <param name="tenants">The tenants.</param>
        public ConfigurationTenantsViewModel(ConfigurationViewModel owner, ICommand showPopup, ICommand hidePopup, List<Tenant> tenants)
            : base(owner)
        {
            this.ShowPopupCommand = showPopup;
            this.HidePopupCommand = hidePopup;
            this.AddTenantCommand = new DelegateCommand(this.OnAddTenant);
            this.EditTenantCommand = new DelegateCommand(this.OnEditTenant);

            // Each row shares EditTenantCommand and wraps the same Tenant object found in the
            // list.
            var tenantViewModels = tenants.Select(tenant => new TenantViewModel(this.EditTenantCommand, tenant)
            {
                Id = tenant.TenantId,
                Description = tenant.Description,
                DpmsTenantId = tenant.DpmsTenantId
            }).ToList();

            this.TenantViewModels = new ObservableCollection<TenantViewModel>(tenantViewModels);

            // Keeps the same list that was passed in, so tenants added later are also added to the
            // caller's list.
            this.Tenants = tenants;
        }

        /// <summary>
        /// Gets or sets the tenant view models.
        /// </summary>
        /// <value>
        /// The tenant view models.
        /// </value>
        public ObservableCollection<TenantViewModel> TenantViewModels
        {
            get { return this.tenantViewModels; }
            set
            {
                this.tenantViewModels = value;
                this.RaisePropertyChanged(nameof(this.TenantViewModels));
            }
        }

        /// <summary>
        /// Gets or sets the tenants.
        /// </summary>
        /// <value>
        /// The tenants.
        /// </value>
        public List<Tenant> Tenants
        {
            get { return this.tenants; }
            set
            {
                this.tenants = value;
                this.RaisePropertyChanged(nameof(this.Tenants));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has tenants.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has tenants; otherwise, <c>false</c>.
        /// </value>
        public bool HasTenants
        {
            get
            {
                return this.TenantViewModels.Count > 0;
            }
        }

        /// <summary>Edit Tenant command.</summary>
        public ICommand EditTenantCommand { get; set; }

        private void OnEditTenant(object param) {

            // If param is not a TenantViewModel, this is null and the Finished handler throws.
            TenantViewModel tenantViewModel = param as TenantViewModel;

            ConfigurationEditTenantViewModel editViewModel = new ConfigurationEditTenantViewModel(tenantViewModel);
            editViewModel.CancelledEvent += (sender, e) =>
            {
                this.HidePopupCommand.Execute(null);
            };

            editViewModel.FinishedEvent += (sender, e) =>
            {
                // An empty property name tells WPF that every property on the row has changed.
                tenantViewModel.RaisePropertyChanged("");
                tenantViewModel.SetDirty();

                // Both the row and this page are marked dirty, so the change is noticed at either
                // level.
                this.SetDirty();
                this.HidePopupCommand.Execute(null);

            };

            this.ShowPopupCommand.Execute(editViewModel);
        }

        /// <summary>
        /// Gets or sets the popup.
        /// </summary>
        /// <value>
        /// The popup.
        /// </value>
        public ConfigurationEditLocationViewModel Popup { get; set; }

        /// <summary>
        /// Gets or sets the add tenant command.
        /// </summary>
        /// <value>
        /// The add tenant command.
        /// </value>
        public ICommand AddTenantCommand { get; set; }

        private void OnAddTenant(object param) {

            Tenant tenant = new Tenant();
            // -1 marks a tenant that has not been saved yet.
            tenant.TenantId = -1;
            TenantViewModel tenantViewModel = new TenantViewModel(this.EditTenantCommand, tenant);

            ConfigurationEditTenantViewModel editViewModel = new ConfigurationEditTenantViewModel(tenantViewModel);
            editViewModel.CancelledEvent += (sender, e) =>
            {
                this.HidePopupCommand.Execute(null);
            };

            // The new tenant is added only on Finished; canceling throws away the draft tenant.
            editViewModel.FinishedEvent += (sender, e) =>
            {
                editViewModel.TenantViewModel.SetDirty();
                // Added to both collections so that the rows shown and the saved list stay the
                // same.
                this.TenantViewModels.Add(editViewModel.TenantViewModel);
                this.Tenants.Add(editViewModel.TenantViewModel.Tenant);
                this.RaisePropertyChanged(nameof(this.HasTenants));

                this.SetDirty();
                this.HidePopupCommand.Execute(null);

            };

            this.ShowPopupCommand.Execute(editViewModel);
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                return @"Tenant";
            }
        }

        /// <summary>
        /// Gets a value indicating whether [requires security].
        /// </summary>
        /// <value>
        /// <c>true</c> if [requires security]; otherwise, <c>false</c>.
        /// </value>
        public override bool RequiresSecurity
        {
            get
            {
                // Tenant settings always need support authorization.
                return true;
            }
        }
    }
}
