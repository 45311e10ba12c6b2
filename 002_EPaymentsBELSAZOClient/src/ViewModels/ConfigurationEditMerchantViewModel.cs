/*
 * Backs the popup that adds or edits one merchant, reading and writing the description of the
 * wrapped MerchantViewModel. Each description change re-raises IsValid and re-queries Continue,
 * which can run only while the description is non-empty. Continue raises FinishedEvent without
 * copying anything further, because edits already sit in the MerchantViewModel. Cancel raises
 * CancelledEvent.
 */
using System;
using System.Windows.Input;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class ConfigurationEditMerchantViewModel : ViewModelBase
    {
        public MerchantViewModel Merchant { get; set; }
        public ConfigurationEditMerchantViewModel(MerchantViewModel merchant)
        {
            Merchant = merchant;

            ContinueCommand = new DelegateCommand(OnContinue, OnCanContinue);
            CancelCommand = new DelegateCommand(OnCancel);
        }

        public event EventHandler FinishedEvent;

        public string Description
        {
            get
            {
                if (Merchant != null)
                {
                    return Merchant.Description;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (Merchant != null)
                {
                    Merchant.Description = value;
                    RaisePropertyChanged("Description");
                    RaisePropertyChanged("IsValid");
                    ContinueCommand.RaiseCanExecuteChanged();

                }
            }
        }



        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(Description);
            }
        }


        /// <summary>
        /// Gives "Edit " plus the description when the merchant has a non-empty DpmsTenantId and a
        /// non-null description; otherwise gives "Add New Merchant".
        /// </summary>
        public string EditLabel
        {
            get
            {
                if (Merchant == null)
                {
                    return "Merchant was null";
                }
                else if (!string.IsNullOrEmpty(Merchant.DpmsTenantId) && Merchant.Description != null)
                {
                    return "Edit " + Merchant.Description;
                }
                else
                {
                    return "Add New Merchant";
                }
            }

        }


        #region continue command

        public DelegateCommand ContinueCommand { get; set; }
        void OnContinue(object param)
        {
            if (FinishedEvent != null)
            {
                FinishedEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Mirrors IsValid, so a null or empty description disables Continue.
        /// </summary>
        bool OnCanContinue(object param)
        {
            return IsValid;
        }

        #endregion

        public event EventHandler CancelledEvent;

        #region cancel command

        public ICommand CancelCommand { get; set; }
        void OnCancel(object param)
        {
            if (CancelledEvent != null)
            {
                CancelledEvent(this, new EventArgs());
            }
        }

        #endregion

    }
}
