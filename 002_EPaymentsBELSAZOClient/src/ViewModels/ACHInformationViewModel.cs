/*
 * Collects and validates ACH bank details in a modal form and turns them into an ACHRequestDetail.
 * The constructor builds one regex rule per validated field, picks the routing rule and the extra
 * financial institution field by region, then sets every field to empty so each one starts in
 * error. Each field setter passes its value through ValidateAndChangeProperty, which adds or
 * removes that field's single message in _propertyErrors and raises ErrorsChanged along with
 * change notices for ValidationErrors and CanSubmitForm. GetACHInformation shows the view with
 * this object as its data context and copies the fields into a result only when OkCommand ran.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using EPaymentsBELSAZOClient.Views;
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.ViewModels
{
    /// <summary>
    /// Implements INotifyDataErrorInfo so a bound view can ask GetErrors for each field's message
    /// and learn of changes through ErrorsChanged.
    /// </summary>
    internal sealed class ACHInformationViewModel : ViewModelBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// An event indicating the OK button command was triggered.
        /// </summary>
        public event EventHandler OkEvent;

        #region Public Properties
        /// <summary>
        /// Filled by the constructor with Checking and Savings.
        /// </summary>
        private ObservableCollection<AccountType> _accountTypes;
        public ObservableCollection<AccountType> AccountTypes
        {
            get { return _accountTypes; }
            set
            {
                _accountTypes = value;
                RaisePropertyChanged("AccountTypes");
            }
        }

        /// <summary>
        /// Starts as Checking and raises no change notice. GetACHInformation turns it into text
        /// with ToString.
        /// </summary>
        public AccountType SelectedAccountType
        {
            get;
            set;
        }

        /// <summary>
        /// Set once in the constructor. It also supplies the field name used in the routing error
        /// message.
        /// </summary>
        private string _routingNumberLabel;
        public string RoutingNumberLabel
        {
            get { return _routingNumberLabel; }
            private set
            {
                _routingNumberLabel = value;
                RaisePropertyChanged("RoutingNumberLabel");
            }
        }

        /// <summary>
        /// True only for Region.CA. It controls whether FinancialInstitution gets a validation rule
        /// and an initial value.
        /// </summary>
        private bool _displayCanadianInformation;
        public bool DisplayCandianInformation
        {
            get { return _displayCanadianInformation; }
            private set
            {
                _displayCanadianInformation = value;
                RaisePropertyChanged("DisplayCandianInformation");
            }
        }

        private string _firstName;
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                // Stores the value first and then validates it, so a failing value is kept as
                // typed and only flagged.
                ValidateAndChangeProperty("FirstName", value);
            }
        }

        private string _lastName;
        public string LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;
                ValidateAndChangeProperty("LastName", value);
            }
        }

        private string _accountNumber;
        public string AccountNumber
        {
            get { return _accountNumber; }
            set
            {
                _accountNumber = value;
                ValidateAndChangeProperty("AccountNumber", value);
            }
        }

        private string _routingNumber;
        public string RoutingNumber
        {
            get { return _routingNumber; }
            set
            {
                _routingNumber = value;
                ValidateAndChangeProperty("RoutingNumber", value);
            }
        }

        private string _financialInstitution;
        public string FinancialInstitution
        {
            get { return _financialInstitution; }
            set
            {
                _financialInstitution = value;
                ValidateAndChangeProperty("FinancialInstitution", value);
            }
        }

        /// <summary>
        /// Rebuilt from _propertyErrors on every read. OnErrorsChanged raises its change notice
        /// whenever an error is added or removed.
        /// </summary>
        public string ValidationErrors
        {
            get { return GetDisplayableValidationErrors(); }
        }
        #endregion

        #region Private Members/Properties

        /// <summary>
        /// Maps each validated property name to its rule. A setter whose name has no entry throws
        /// in ValidateAndChangeProperty.
        /// </summary>
        private readonly Dictionary<string, ValidationInformation> _propertyValidation = new Dictionary<string, ValidationInformation>();

        /// <summary>
        /// Holds at most one message per property, and only for properties whose current value
        /// fails. An empty dictionary means the form is valid.
        /// </summary>
        private readonly Dictionary<string, string> _propertyErrors = new Dictionary<string, string>();

        private sealed class ValidationInformation
        {
            public Regex Expression { get; set; }
            public string ErrorMessage { get; set; }
        };
        #endregion

        #region Constructors

        /// <summary>
        /// Public constructor
        /// </summary>
        public ACHInformationViewModel(Region region)
        {
            OkCommand = new DelegateCommand(OnOk);

            // These are the two choices the view can offer.
            AccountTypes = new ObservableCollection<AccountType>() { AccountType.Checking, AccountType.Savings };
            SelectedAccountType = AccountType.Checking;

            DisplayCandianInformation = (region == Region.CA);
            // Any region other than US gets the transit label and the 5 digit rule, not only CA.
            RoutingNumberLabel = (region == Region.US) ? "Routing Number:" : "Transit Number:";
            var routingNumberDigits = region == Region.US ? 9 : 5;
            // For example, US gives ^\d{9}$, so "123456789" passes and "12345678" fails, while CA
            // gives ^\d{5}$.
            var validationExpression = "^\\d{" + routingNumberDigits + "}$";

            // Accepts letters in words separated by single spaces. "Mary Ann" passes, while "Mary
            // Ann", "O'Neil", a leading space and the empty string fail.
            _propertyValidation.Add("FirstName", new ValidationInformation { Expression = new Regex("^[a-zA-Z]+( [a-zA-Z]+)*$"), ErrorMessage = "You must specify a valid First Name." });
            _propertyValidation.Add("LastName", new ValidationInformation { Expression = new Regex("^[a-zA-Z]+( [a-zA-Z]+)*$"), ErrorMessage = "You must specify a valid Last Name." });
            _propertyValidation.Add("AccountNumber", new ValidationInformation { Expression = new Regex("^\\d{1,17}$"), ErrorMessage = "Account Number must be 1-17 digits." });
            // TrimEnd drops the label's colon, so US yields "Routing Number must be 9 digits." and
            // CA yields "Transit Number must be 5 digits."
            _propertyValidation.Add("RoutingNumber", new ValidationInformation { Expression = new Regex(validationExpression), ErrorMessage = string.Format("{0} must be {1} digits.", RoutingNumberLabel.TrimEnd(':'), routingNumberDigits) });
            // Without this rule, assigning FinancialInstitution would make
            // ValidateAndChangeProperty throw.
            if (DisplayCandianInformation)
            {
                _propertyValidation.Add("FinancialInstitution", new ValidationInformation { Expression = new Regex("^\\d{3}$"), ErrorMessage = "Financial Institution must be 3 digits." });
            }

            // Has to run after the rules are added, because each setter looks up its rule.
            InvalidateForm();
        }
        #endregion

        #region INotifyDataErrorInfo members
        /// <summary>
        /// ValidationErrors should be Raised when the ErrorsChanged event is raised
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Indicates if there are any errors
        /// </summary>
        public bool HasErrors
        {
            get
            {
                // True right after construction, since InvalidateForm leaves every field empty and
                // failing.
                return _propertyErrors.Any();
            }
        }

        /// <summary>
        /// Indicates if the form is ready for sumission
        /// </summary>
        public bool CanSubmitForm
        {
            get
            {
                return (HasErrors == false);
            }
        }

        /// <summary>
        /// Returns the current validation errors
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public IEnumerable GetErrors(string propertyName)
        {
            string errorMessage;
            // An unknown or valid property yields null; a failing one yields its one message.
            _propertyErrors.TryGetValue(propertyName, out errorMessage);
            // The result is a one-element array because each property keeps a single message.
            return errorMessage == null ? null : new[] { errorMessage };
        }

        /// <summary>
        /// Internal method to validate a property
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        private void ValidateAndChangeProperty(string propertyName, string propertyValue)
        {
            ValidationInformation validation;
            // A property that has no rule for the current region ends up here.
            if (!_propertyValidation.TryGetValue(propertyName, out validation))
            {
                throw new NotImplementedException("Missing validation for validated property: " + propertyName + ".");
            }

            // Regex.IsMatch throws on a null input, so callers must pass a string, even an empty
            // one.
            if (!validation.Expression.IsMatch(propertyValue))
            {
                AddError(propertyName, validation.ErrorMessage);
            }
            else
            {
                RemoveError(propertyName);
            }
            // Raised for every set, valid or not, after the error state has been updated.
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Adds a property error to the specified property with an error message
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="errorMessage"></param>
        private void AddError(string propertyName, string errorMessage)
        {
            // Re-adding an existing error keeps the stored message and raises nothing, so
            // ErrorsChanged fires only when a property goes from valid to invalid.
            if (!_propertyErrors.ContainsKey(propertyName))
            {
                _propertyErrors.Add(propertyName, errorMessage);
                OnErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// Removes a property from the error list
        /// </summary>
        /// <param name="propertyName"></param>
        private void RemoveError(string propertyName)
        {
            // Mirrors AddError. Notices fire only when a property goes from invalid to valid.
            if (_propertyErrors.ContainsKey(propertyName))
            {
                _propertyErrors.Remove(propertyName);
                OnErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// When errors change, this method will be called
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnErrorsChanged(string propertyName)
        {
            // Both derived properties read _propertyErrors, so they are re-announced on every
            // change to it.
            RaisePropertyChanged("ValidationErrors");
            RaisePropertyChanged("CanSubmitForm");
            // Copying the handler to a local before the null check keeps the check and the call on
            // the same delegate.
            var handler = ErrorsChanged;
            if (handler != null)
            {
                handler(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns a newline delimited list of errors to be displayed if any
        /// </summary>
        /// <returns></returns>
        private string GetDisplayableValidationErrors()
        {
            if (_propertyErrors.Any() == false)
            {
                return string.Empty;
            }
            // Gives one line per failing field, in dictionary enumeration order, for example
            // "Account Number must be 1-17 digits." on a line of its own.
            return string.Join(Environment.NewLine, _propertyErrors.Select(e => e.Value));
        }
        #endregion

        #region Internal Methods

        private void InvalidateForm()
        {
            // Empty strings fail every rule, so after this each field has an error and
            // CanSubmitForm is false.
            FirstName = string.Empty;
            LastName = string.Empty;
            AccountNumber = string.Empty;
            RoutingNumber = string.Empty;
            // Guarded because FinancialInstitution has a rule only in the Canadian case.
            if (DisplayCandianInformation)
            {
                FinancialInstitution = string.Empty;
            }
        }
        #endregion

        #region Ok Command

        /// <summary>
        /// An ICommand object used for the OK button
        /// </summary>
        public ICommand OkCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Called when the OK button is pressed.
        /// </summary>
        /// <param name="param">null.</param>
        private void OnOk(object param)
        {
            // Raises OkEvent every time the command runs. It does not look at HasErrors.
            if (OkEvent != null)
            {
                OkEvent(this, new EventArgs());
            }
        }
        #endregion

        /// <summary>
        /// Shows the form modally. It returns the entered details when OK was used, or calls
        /// invalidFormAction and returns null when the dialog closed any other way.
        /// </summary>
        public static ACHRequestDetail GetACHInformation(Action<string> invalidFormAction, Region region = Region.US)
        {
            var validForm = false;
            var achView = new ACHInformationView();
            var achViewModel = new ACHInformationViewModel(region);

            // The only place validForm becomes true, so closing the window by any other means
            // counts as not submitted.
            achViewModel.OkEvent += (sender, e) =>
            {
                validForm = true;
                achView.Close();
            };

            achView.DataContext = achViewModel;
            // Blocks until the view closes, whether by the OK handler or by the user.
            achView.ShowDialog();
            achView.Close();
            if (validForm == false)
            {
                invalidFormAction("You must enter ACH information manually to");
                return null;
            }

            // The account type becomes its enum name, for example "Checking". FinancialInstitution
            // is sent only for CA and is null otherwise.
            return new ACHRequestDetail
            {
                AccountType = achViewModel.SelectedAccountType.ToString(),
                FirstName = achViewModel.FirstName,
                LastName = achViewModel.LastName,
                AccountNumber = achViewModel.AccountNumber,
                RoutingNumber = achViewModel.RoutingNumber,
                FinancialInstitution = (region == Region.CA ? achViewModel.FinancialInstitution : null)
            };

        }
    }
}
