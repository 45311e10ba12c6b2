namespace EPaymentsBELSAZOClient.ViewModels
{
    using System;
    using System.Windows.Input;
    using EPaymentsBELSAZOClient.Models;
    using EPaymentsBELSAZOClient.Security;

    /// <summary>
    /// The Support Authorized View Model
    /// </summary>
    public class SupportAuthViewModel : ViewModelBase
    {
        private bool authorized;
        /// <summary>
        /// Starts empty so that IsValid and ShouldDisplayError are false before anything is typed.
        /// </summary>
        private string accessCode = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="SupportAuthViewModel" /> class.
        /// </summary>
        public SupportAuthViewModel()
        {
            this.ContinueCommand = new DelegateCommand(this.OnContinue, this.OnCanContinue);
            this.CancelCommand = new DelegateCommand(this.OnCancel);
        }

        /// <summary>
        /// Occurs when [authentication finished event].
        /// </summary>
        public event EventHandler AuthFinishedEvent;

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid
        {
            get
            {
                // The length test adds nothing after IsNullOrEmpty; an empty code never reaches
                // the validator.
                if (string.IsNullOrEmpty(accessCode) || this.accessCode.Length < 1)
                {
                    return false;
                }

                // Validated against the current local time, so a code that was valid can stop
                // being valid later on the same screen; AccountNumber must be set before typing.
                return new EcsAuthorizationCode().IsAuthorizationCodeValid(AccountNumber, accessCode, DateTime.Now);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [should display error].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [should display error]; otherwise, <c>false</c>.
        /// </value>
        public bool ShouldDisplayError
        {
            get
            {
                // No error is shown for an empty field, only for a non-empty code that fails
                // validation.
                if (string.IsNullOrEmpty(accessCode) || this.accessCode.Length < 1)
                {
                    return false;
                }

                return !this.IsValid;
            }
        }

        /// <summary>
        /// Gets or sets the account number.
        /// </summary>
        /// <value>
        /// The account number.
        /// </value>
        public string AccountNumber { get; set; }

        /// <summary>
        /// Gets or sets the access code.
        /// </summary>
        /// <value>
        /// The access code.
        /// </value>
        public string AccessCode
        {
            get { return this.accessCode; }
            set
            {
                if (this.accessCode != value)
                {
                    this.accessCode = value;
                    // IsValid and ShouldDisplayError are computed values, so they are raised here
                    // on each change to the code.
                    this.RaisePropertyChanged(nameof(this.IsValid));
                    this.RaisePropertyChanged(nameof(this.ShouldDisplayError));
                    this.OnPropertyChanged(nameof(this.AccessCode));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this  is authorized.
        /// </summary>
        /// <value>
        /// <c>true</c> if authorized; otherwise, <c>false</c>.
        /// </value>
        public bool IsAuthorized
        {
            get
            {
                return this.authorized;
            }

            set
            {
                this.authorized = value;
                this.OnPropertyChanged(nameof(this.IsAuthorized));
            }
        }

        /// <summary>
        /// Gets or sets the continue command.
        /// </summary>
        /// <value>
        /// The continue command.
        /// </value>
        public ICommand ContinueCommand { get; set; }

        private void OnContinue(object param)
        {
            // This check happens again on Continue, because OnCanContinue always allows the
            // command to run.
            if (!this.IsValid)
            {
                return;
            }

            this.IsAuthorized = true;
            // Listeners hear of success only after IsAuthorized has been set.
            if (AuthFinishedEvent != null)
            {
                AuthFinishedEvent.Invoke(this, new EventArgs());
            }
        }

        private bool OnCanContinue(object param)
        {
            // Always true, so Continue is never disabled; validity is checked inside OnContinue.
            return true;
        }

        /// <summary>
        /// Gets or sets the cancel command.
        /// </summary>
        /// <value>
        /// The cancel command.
        /// </value>
        public ICommand CancelCommand { get; set; }

        private void OnCancel(object param)
        {
            // Canceling is reported by throwing, so the code that shows this view has to catch
            // this exception type.
            throw new UserDefinedCancelException(@"SupportAuthView Cancelled");
        }
    }
}
