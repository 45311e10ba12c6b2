/*
 * Holds one row of the multi-merchant page: the display values that
 * ConfigurationMultiMerchantsViewModel copies in, and the MultiMerchantData the row was built
 * from, which the constructor keeps.
 */
using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient.Models;
using log4net;
using System.Windows;
using System.Windows.Controls;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class MultiMerchantViewModel : ConfigurationViewModelBase
    {
        public string MerchantName { get; set; }

        public string DpmsMerchantId { get; set; }

        public string TsysMerchantId { get; set; }

        public string DpmsTenantId { get; set; }

        public MultiMerchantData MultiMerchantData { get; set; }

        public MultiMerchantViewModel(MultiMerchantData merchant)
        {
            this.MultiMerchantData = merchant;
        }
    }
}
