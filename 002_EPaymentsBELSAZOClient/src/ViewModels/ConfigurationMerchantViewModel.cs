/*
 * Holds the merchant section for one tenant. The constructor maps each MerchantResult to a
 * MerchantViewModel, resolving its location name through the supplied locations, and keeps the raw
 * results for write-back. The shared EditMerchantCommand opens a
 * ConfigurationEditMerchantViewModel through the show-popup command. When the popup finishes, the
 * row is refreshed and the matching MerchantResult receives the edited name and credentials. Both
 * row and section are then marked dirty and the popup is hidden, while TenantName feeds the header
 * text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Linq;
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class ConfigurationMerchantViewModel : ConfigurationViewModelBase
    {
        ObservableCollection<MerchantViewModel> merchantViewModels;
        private ICommand ShowPopupCommand { get; set; }
        private ICommand HidePopupCommand { get; set; }
        List<MerchantResult> merchants;
        string tenantName;

        public ConfigurationMerchantViewModel(ConfigurationViewModel owner, ICommand showPopup, ICommand hidePopup, List<MerchantResult> merchants, List<Location> locations, string tenantName)
            : base(owner)

        {
            ShowPopupCommand = showPopup;
            HidePopupCommand = hidePopup;

            EditMerchantCommand = new DelegateCommand(OnEditMerchant);

            // The ?. gives a null LocationName when the merchant's LocationId matches no location.
            // MerchantId is taken from ExternalMerchantId, which the finish handler relies on to
            // find the result again.
            var merchantVMs = merchants.Select(merchant => new MerchantViewModel(EditMerchantCommand){ Description = merchant.DpmsMerchantName, DpmsMerchantId=merchant.DpmsMerchantId, DpmsTenantId=merchant.DpmsTenantId, MerchantId = merchant.ExternalMerchantId, AccountCredentials = merchant.AccountCredentials, LocationName = locations.FirstOrDefault(l=>l.LocationId == merchant.LocationId)?.Description  }).ToList();

            this.MerchantViewModels = new ObservableCollection<MerchantViewModel>(merchantVMs);

            this.Merchants = merchants;
            this.TenantName = tenantName;
        }

        public ObservableCollection<MerchantViewModel> MerchantViewModels
        {
            get
            {
                return merchantViewModels;
            }
            set
            {
                merchantViewModels = value;
                this.RaisePropertyChanged("MerchantViewModels");
            }
        }

        public List<MerchantResult> Merchants
        {
            get
            {
                return this.merchants;
            }
            set
            {
                this.merchants = value;
                this.RaisePropertyChanged("Merchants");
            }
        }

        /// <summary>
        /// Reads Count on the collection set by the constructor; no merchants gives false.
        /// </summary>
        public bool HasMerchants
        {
            get
            {
                return this.MerchantViewModels.Count > 0;
            }
        }

        public ICommand EditMerchantCommand { get; set; }

        private void OnEditMerchant(object param)
        {
            var merchantViewModel = param as MerchantViewModel;

            var editMerchant = new ConfigurationEditMerchantViewModel(merchantViewModel);


            editMerchant.CancelledEvent += (sender, e) =>
            {
                HidePopupCommand.Execute(null);
            };

            editMerchant.FinishedEvent += (sender, e) =>
            {
                merchantViewModel.RaisePropertyChanged("");

                merchantViewModel.SetDirty();

                // Matches on the pair of ExternalMerchantId and DpmsTenantId, since the row's
                // MerchantId came from ExternalMerchantId; First throws if no result matches.
                var merchantResult = this.Merchants.First(m => m.ExternalMerchantId == merchantViewModel.MerchantId && m.DpmsTenantId == merchantViewModel.DpmsTenantId);

                merchantResult.DpmsMerchantName = merchantViewModel.Description;
                // Credentials are copied back as well, even though the edit popup only exposes the
                // description.
                merchantResult.AccountCredentials = merchantViewModel.AccountCredentials;


                this.SetDirty();
                HidePopupCommand.Execute(null);
            };
            ShowPopupCommand.Execute(editMerchant);

        }

        public ConfigurationEditMerchantViewModel Popup { get; set; }
        public string Name { get { return "Merchant"; } }

        public string TenantName
        {
            get
            {
                return tenantName;
            }
            set
            {
                // Skips notifications when the same name is set again. Otherwise HeaderString is
                // raised too, because it is built from TenantName.
                if (tenantName != value)
                {
                    this.tenantName = value;
                    this.RaisePropertyChanged("TenantName");
                    this.RaisePropertyChanged("HeaderString");
                }
            }
        }

        /// <summary>
        /// For example, TenantName "North" gives "Merchant Settings for North", while a null or
        /// empty name gives "Merchant Settings".
        /// </summary>
        public string HeaderString
        {
            get
            {
                if (!string.IsNullOrEmpty(TenantName))
                {
                    return "Merchant Settings for " + TenantName;
                }
                return "Merchant Settings";
            }
        }
            public override bool RequiresSecurity
        {
            get
            {
                return true;
            }
        }
    }
}
