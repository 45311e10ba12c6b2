using System;
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.ViewModels
{
    /// <summary>
    /// Shows a page for refreshing a merchant's devices and reports whether the user continued or
    /// cancelled.
    /// </summary>
    public class CustomerOnboardingRefreshDevicesViewModel : ViewModelBase
    {
        /// <summary>
        /// The merchant of the devices being refreshed
        /// </summary>
        public CustomerOnboardingMerchantViewModel Merchant { get; set; }

        /// <summary>
        /// Track if there was an error loading the URL.  If there is
        /// and error, the contine button will be disabled.
        /// </summary>
        private bool Error { get; set; }

        /// <summary>
        /// This constructor is used when displaying a url to
        /// refresh a merchant and its devices
        /// </summary>
        /// <param name="merchant"></param>
        /// <param name="url"></param>
        /// <param name="error"></param>
        public CustomerOnboardingRefreshDevicesViewModel(CustomerOnboardingMerchantViewModel merchant, Uri url, bool error)
        {
            Merchant = merchant;
            // UriBuilder throws on a null url, so the about:blank fallback is only reached if Uri
            // returns null.
            Url = new UriBuilder(url).Uri ?? new Uri("about:blank");
            // Fixed for the lifetime of the view model; Continue stays disabled when the page
            // failed to load.
            Error = error;
            ContinueCommand = new DelegateCommand(OnContinue, OnCanContinue);
            CancelCommand = new DelegateCommand(OnCancel);
        }

        public event EventHandler FinishedEvent;

        public event EventHandler CancelledEvent;

        #region ResultUrl
        /// <summary>
        /// The Url to load.
        /// </summary>
        private Uri Url { get; set; }
        public Uri ResultUrl
        {
            get
            {
                // Falls back to about:blank so a browser bound to this always has an address to
                // show.
                if (Url != null)
                {
                    return Url;
                }

                return new Uri("about:blank");
            }

            set
            {
                Url = new UriBuilder(value).Uri ?? new Uri("about:blank");
            }
        }
        #endregion


        #region Continue Command

        /// <summary>
        /// An ICommand object used for the continue button
        /// </summary>
        public System.Windows.Input.ICommand ContinueCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Called when the continue button is pressed.
        /// </summary>
        /// <param name="param">null.</param>
        private void OnContinue(object param)
        {
            if (this.FinishedEvent != null)
            {
                this.FinishedEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Called to check if the continue button should be enabled.
        /// </summary>
        /// <param name="param">null.</param>
        /// <returns>true if Ok can be selected; otherwise false.</returns>
        private bool OnCanContinue(object param)
        {
            return !this.Error;
        }
        #endregion

        /// <summary>
        /// An ICommand object used for the cancel button
        /// </summary>
        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// Called when the cancel button is pressed.
        /// </summary>
        /// <param name="param">null.</param>
        private void OnCancel(object param)
        {
            if (this.CancelledEvent != null)
            {
                this.CancelledEvent(this, new EventArgs());
            }
        }
    }
}
