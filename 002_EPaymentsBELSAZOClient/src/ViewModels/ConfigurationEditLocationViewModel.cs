/*
 * Backs the popup that adds or edits one location. The Description property reads and writes the
 * wrapped LocationViewModel. Each change re-evaluates IsValid and the Continue command, so
 * Continue can run only while the description is non-empty. Continue copies the description onto
 * the underlying Location and raises FinishedEvent, while Cancel raises CancelledEvent.
 */
using System;
using System.Windows.Input;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class ConfigurationEditLocationViewModel : ViewModelBase
    {
        public LocationViewModel LocationViewModel { get; set; }
        public ConfigurationEditLocationViewModel(LocationViewModel locationViewModel)
        {
            this.LocationViewModel = locationViewModel;

            this.ContinueCommand = new DelegateCommand(OnContinue, OnCanContinue);
            this.CancelCommand = new DelegateCommand(OnCancel);
        }

        public event EventHandler FinishedEvent;

        public string Description
        {
            get
            {
                if (LocationViewModel != null)
                {
                    return LocationViewModel.Description;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (LocationViewModel != null)
                {
                    LocationViewModel.Description = value;
                    RaisePropertyChanged("Description");
                    RaisePropertyChanged("IsValid");
                    this.ContinueCommand.RaiseCanExecuteChanged(); 
                    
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
        /// Title for the popup. It is "Edit " plus the description when the location has a real Id
        /// (not the -1 that LocationViewModel starts with) and a description; otherwise it is "Add
        /// New Location".
        /// </summary>
        public string EditLabel
        {
            get
            {
                if (LocationViewModel == null)
                {
                    return "Location was null";
                }
                else if (LocationViewModel.Id != -1 && LocationViewModel.Description != null)
                {
                    return "Edit " + LocationViewModel.Description;
                }
                else
                {
                    return "Add New Location";
                }
            }

        }


        #region continue command

        public DelegateCommand ContinueCommand { get; set; }
        void OnContinue(object param)
        {
            // The copy onto Location happens only inside this check, so it takes place only when a
            // FinishedEvent handler is attached. LocationViewModel and its Location must both be
            // non-null.
            if (FinishedEvent != null)
            {
                LocationViewModel.Location.Description = Description;
                FinishedEvent(this, new EventArgs());
            }
        }

        bool OnCanContinue(object param)
        {
            // Mirrors IsValid, so a null or empty description disables Continue.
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
