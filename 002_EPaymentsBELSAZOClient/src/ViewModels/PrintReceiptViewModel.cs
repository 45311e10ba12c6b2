/*
 * View model for a receipt dialog that reports the user's choice as events: ContinueCommand raises
 * ContinuedEvent, and CancelCommand sets IsCanceled and then raises CancelledEvent.
 * RadioButtonCommand maps a chosen value to one of two languages, and the constructor selects
 * English by default. Description and CountryCode raise change notifications for the flags derived
 * from them, so bound visibility follows the text.
 */
using System;
using EPayments.WebAPI.Contracts;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class PrintReceiptViewModel : ViewModelBase
    {
        public event EventHandler ContinuedEvent;

        public event EventHandler CancelledEvent;

        public bool IsCanceled { get; set; }

        public PrintReceiptViewModel()
        {
            this.ContinueCommand = new DelegateCommand(OnContinue, OnCanContinue);
            this.CancelCommand = new DelegateCommand(OnCancel);
            RadioButtonCommand = new DelegateCommand(OnRadioButtonSelect, OnRadioButtonCanSelect);
            // Runs the same path as a radio button click, so Language starts as "en-US";
            // CountryCode stays null until it is set.
            OnRadioButtonSelect("en-US");
        }

        public DelegateCommand ContinueCommand { get; private set; }

        private void OnContinue(object param)
        {
            if (ContinuedEvent != null)
            {
                ContinuedEvent.Invoke(this, new EventArgs());
            }
        }

        private bool OnCanContinue(object param)
        {
            return true;
        }

        private string description;
        private string countryCode;
        private string language;

        public string Title
        {
            get { return "Payment Manager"; }
        }

        public DelegateCommand CancelCommand { get; set; }
        private void OnCancel(object param)
        {
            // IsCanceled is set before the event fires so handlers can read it; nothing in this
            // class sets it back to false.
            IsCanceled = true;
            if (CancelledEvent != null)
            {
                CancelledEvent.Invoke(this, new EventArgs());
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    this.RaisePropertyChanged("Description");
                    // DescriptionVisible has no setter, so its change is announced here whenever
                    // Description changes.
                    this.RaisePropertyChanged("DescriptionVisible");
                }
            }
        }

        public bool DescriptionVisible
        {
            get { return !String.IsNullOrEmpty(description); }
        }

        public string CountryCode
        {
            get
            {
                return this.countryCode;
            }
            set
            {
                if (this.countryCode != value)
                {
                    this.countryCode = value;
                    this.RaisePropertyChanged("CountryCode");
                    // Language is announced as well, although its value does not change;
                    // LanguageVisible is computed from countryCode.
                    this.RaisePropertyChanged("Language");
                    this.RaisePropertyChanged("LanguageVisible");
                }
            }
        }

        public string Language
        {
            get { return language; }
            set
            {
                if (language != value)
                {
                    language = value;
                    RaisePropertyChanged("Language");
                }
            }
        }

        public bool LanguageVisible
        {
            get
            {
                // False only for "US" in any letter case; countryCode must be non-null when this
                // is read.
                return !countryCode.Equals("US", StringComparison.OrdinalIgnoreCase); 
            }
        }

        public ICommand RadioButtonCommand { get; set; }

        private void OnRadioButtonSelect(object param)
        {
            // Only the first two characters decide: "fr-CA" or "FR" give "fr-CA", while "en-US" or
            // any other prefix gives "en-US". param must be a string of at least two characters.
            if ((param as string).Substring(0, 2).Equals("FR", StringComparison.OrdinalIgnoreCase))
            {
                Language = "fr-CA";
            }
            else
            {
                Language = "en-US";
            }
        }

        private bool OnRadioButtonCanSelect(object param)
        {
            return true;
        }
    }

}
