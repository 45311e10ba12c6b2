/*
 * Backs a simple error dialog. It holds a fixed title and the message passed at construction, and
 * its OK command raises OkEvent so a listener can close the dialog.
 */
using System;
using System.Windows.Input;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class ErrorMessageViewModel : ViewModelBase
    {
        private string errorMessage = null;

        public ErrorMessageViewModel(string errorMsg)
        {
            this.errorMessage = errorMsg;
            OkCommand = new DelegateCommand(OnOk);
        }

        public string Title
        {
            get { return "Payment Manager"; }
        }

        public string ErrorMessage
        {
            get { return this.errorMessage; }
        }

        public ICommand OkCommand { get; set; }

        public event EventHandler OkEvent;

        private void OnOk(object param)
        {
            if (OkEvent != null)
            {
                OkEvent(this, new EventArgs());
            }
        }
    }
}
