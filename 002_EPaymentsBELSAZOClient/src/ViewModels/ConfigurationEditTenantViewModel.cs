/*
 * Backs the popup that adds or edits one tenant. Its two fields, Description and DpmsTenantId, are
 * stored in the wrapped TenantViewModel as they are typed. Each setter raises its own validity
 * flag, the combined IsValid and a re-query of Continue. Continue copies both values from the
 * TenantViewModel onto its Tenant and raises FinishedEvent, while Cancel raises CancelledEvent.
 * Both events are meant for the caller that opened the popup.
 */
using System;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class ConfigurationEditTenantViewModel : ViewModelBase
    {
        public TenantViewModel TenantViewModel { get; set; }

        public ConfigurationEditTenantViewModel(TenantViewModel tenantViewModel)
        {
            this.TenantViewModel = tenantViewModel;

            this.ContinueCommand = new DelegateCommand(OnContinue, OnCanContinue);
            this.CancelCommand = new DelegateCommand(OnCancel);
        }

        public event EventHandler FinishedEvent;

        public string Description
        {
            get
            {
                if (TenantViewModel != null)
                {
                    return TenantViewModel.Description;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (TenantViewModel != null)
                {
                    TenantViewModel.Description = value;
                    RaisePropertyChanged("Description");
                    RaisePropertyChanged("IsValid");
                    // IsDescriptionValid lets the view flag this one field; IsValid is raised too
                    // because it depends on the same value.
                    RaisePropertyChanged("IsDescriptionValid");
                    this.ContinueCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string DpmsTenantId
        {
            get
            {
                if (TenantViewModel != null)
                {
                    return TenantViewModel.DpmsTenantId;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (TenantViewModel != null)
                {
                    TenantViewModel.DpmsTenantId = value;
                    RaisePropertyChanged("DpmsTenantId");
                    RaisePropertyChanged("IsValid");
                    // Same pattern as Description: both the per-field flag and the combined
                    // IsValid depend on this value.
                    RaisePropertyChanged("IsDpmsTenantIdValid");
                    this.ContinueCommand.RaiseCanExecuteChanged();
                }
            }
        }

        #region continue command

        public DelegateCommand ContinueCommand { get; set; }
        void OnContinue(object param)
        {
            if (FinishedEvent != null)
            {
                // The copy happens only when a FinishedEvent handler exists and needs a non-null
                // TenantViewModel with a Tenant. The Tenant's own values stay untouched while the
                // user types.
                TenantViewModel.Tenant.DpmsTenantId = this.DpmsTenantId;
                TenantViewModel.Tenant.Description = this.Description;
                FinishedEvent(this, new EventArgs());
            }
        }

        bool OnCanContinue(object param)
        {
            // Returns true regardless of the field contents, so Continue stays enabled even when
            // IsValid is false.
            return true;
        }

        #endregion

        public event EventHandler CancelledEvent;

        #region cancel command

        public  DelegateCommand CancelCommand { get; set; }
        void OnCancel(object param)
        {
            if (CancelledEvent != null)
            {
                CancelledEvent(this, new EventArgs());
            }
        }

        #endregion

        public bool IsValid
        {
            get
            {
                // True only when both fields are non-empty; for example, a description with an
                // empty DpmsTenantId gives false.
                return IsDpmsTenantIdValid && IsDescriptionValid;
            }
        }

        public bool IsDpmsTenantIdValid
        {
            get
            {
                return !string.IsNullOrEmpty(DpmsTenantId);
            }
        }

        public bool IsDescriptionValid
        {
            get
            {
                return !string.IsNullOrEmpty(Description);
            }
        }


        /// <summary>
        /// Gives "Edit " plus the description when Id is not -1 and a description exists; otherwise
        /// gives "Add New Tenant".
        /// </summary>
        public string EditLabel
        {
            get
            {
                if (TenantViewModel == null)
                {
                    return "Location was null";
                }
                else if (TenantViewModel.Id != -1 && TenantViewModel.Description != null)
                {
                    return "Edit " + TenantViewModel.Description;
                }
                else
                {
                    return "Add New Tenant";
                }
            }

        }
    }

}
