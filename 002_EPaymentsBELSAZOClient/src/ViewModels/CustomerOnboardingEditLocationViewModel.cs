/*
 * Drives a dialog that edits one location's description and ShowDevices flag. Edits go straight
 * into the wrapped CustomerOnboardingLocationViewModel. Continue then copies them onto its
 * contract Location and raises FinishedEvent, while Cancel reloads both values from that contract
 * and raises CancelledEvent. The Continue command is enabled only while the description is
 * non-empty.
 */
using System;
using System.Windows.Input;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class CustomerOnboardingEditLocationViewModel : ViewModelBase
    {
        public CustomerOnboardingLocationViewModel Location { get; set; }

        public CustomerOnboardingEditLocationViewModel(CustomerOnboardingLocationViewModel locationViewModel)
        {
            Location = locationViewModel;

            ContinueCommand = new DelegateCommand(OnContinue, OnCanContinue);
            CancelCommand = new DelegateCommand(OnCancel);
        }

        public event EventHandler FinishedEvent;
        public event EventHandler CancelledEvent;

        #region Description Property

        public string Description
        {
            get { return (Location != null) ? Location.Description : null; }
            // The description is written straight into the wrapped location view model; Cancel
            // puts back the contract's.
            set
            {
                if (Location != null)
                {
                    Location.Description = value;
                    RaisePropertyChanged("Description");
                    RaisePropertyChanged("IsValid");
                    // Re-queries the Continue command so its enabled state follows IsValid; for
                    // example, clearing the text to an empty string disables it.
                    ContinueCommand.RaiseCanExecuteChanged();
                }
            }
        }

        #endregion

        #region ShowDevices Property

        public bool ShowDevices
        {
            get { return (Location != null) ? Location.ShowDevices : false; }
            set
            {
                if (Location != null)
                {
                    Location.ShowDevices = value;
                    RaisePropertyChanged("ShowDevices");
                }
            }
        }

        #endregion

        #region IsValid Property

        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(Description);
            }
        }

        #endregion

        #region ContinueCommand Property

        public DelegateCommand ContinueCommand { get; set; }

        private void OnContinue(object param)
        {
            // The copy to the contract and back happens only when a FinishedEvent handler is
            // attached; with none, Continue does nothing.
            if (FinishedEvent != null)
            {
                Location.Location.Description = Description;
                Location.Location.ShowDevices = ShowDevices;
                Location.Description = Description;
                Location.ShowDevices = ShowDevices;
                FinishedEvent(this, new System.EventArgs());
            }
        }

        private bool OnCanContinue(object param)
        {
            return IsValid;
        }

        #endregion

        #region CancelCommand Property

        public ICommand CancelCommand { get; set; }

        private void OnCancel(object param)
        {
            // Going through the Description and ShowDevices setters raises their change
            // notifications and refreshes IsValid. A null ShowDevices on the contract falls back
            // to true, the same default the location view model starts with.
            Description = Location.Location.Description;
            ShowDevices = Location.Location.ShowDevices ?? true;
            if (CancelledEvent != null)
            {
                CancelledEvent(this, new System.EventArgs());
            }
        }

        #endregion
    }
}
