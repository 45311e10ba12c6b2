/*
 * Holds one merchant's configuration for display. The edit action is supplied by the owner as a
 * command, and the stored credentials can be shown masked.
 */
using System;
using System.Windows.Input;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class MerchantViewModel : ConfigurationViewModelBase
    {
        public string DpmsTenantId { get; set; }
        public string MerchantId { get; set; }
        public int DpmsMerchantId { get; set; }
        public string Description { get; set; }
        public string AccountCredentials { get; set; }
        public string LocationName { get; set; }

        public MerchantViewModel(ICommand editCommand)
        {
            EditCommand = editCommand;
        }

        public ICommand EditCommand
        {
            get; set;
        }

        /// <summary>
        /// Keeps everything up to the last colon and replaces the rest with "xx", so "user:secret"
        /// becomes "user:xx". Null, empty, colon-free values and values whose only colon is the
        /// first character are returned unchanged.
        /// </summary>
        public string MaskedAccountCredentials
        {
            get
            {
                //This assumes password doesn't have ':'
                if (!string.IsNullOrEmpty(AccountCredentials))
                {
                    var index = AccountCredentials.LastIndexOf(':');
                    if (index > 0)
                    {
                        return AccountCredentials.Substring(0, index) + ":xx";
                    }
                }
                return AccountCredentials;
            }
        }

    }
}
