/*
 * Backs the customer onboarding instructions step. It holds the instruction text, whose setter
 * raises a change notification, and a print command that opens a PDF of the instructions. The PDF
 * is looked for first in the current working directory, then under an install path read from the
 * local-machine registry. If neither file exists, an error box is shown instead.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
using EPaymentsBELSAZOClient.ViewModels;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class CustomerOnboardingInstructionsViewModel : CustomerOnboardingViewModelBase
    {
        private string instructions;

        private ICommand ShowPopupCommand { get; set; }

        private ICommand HidePopupCommand { get; set; }

        public CustomerOnboardingInstructionsViewModel(CustomerOnboardingViewModel owner, 
            ICommand showPopup, ICommand hidePopup, string instructions) : base(owner)
        {
            // The popup commands are stored, and Instructions is set through its setter so a
            // change notification is raised during construction.
            ShowPopupCommand = showPopup;
            HidePopupCommand = hidePopup;
            this.Instructions = instructions;
            PrintCommand = new DelegateCommand(OnPrint);
        }

         public string Instructions
        {
            get { return instructions; }
            set { instructions = value; RaisePropertyChanged("Instructions"); }
        }

        public string Name
        {
            get
            {
                return "Instructions";
            }
        }

        public override bool RequiresSecurity
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the Print command.
        /// </summary>
        public ICommand PrintCommand { get; set; }

        /// <summary>
        /// Handles the event when the user clicks the 'Print' button
        /// </summary>
        /// <param name="param"></param>
        private void OnPrint(object param)
        {
            // Open the printable pdf file in the default pdf viewer using process.start
            string path = Path.Combine(Directory.GetCurrentDirectory(), "Clover Customer Onboarding Instructions.pdf");

            // The working directory is checked first, so a copy there is opened in preference to
            // the installed one.
            if (File.Exists(path))
            {
                Process.Start(path);
            }
            else
            {
                // Retrieve the install path from the registry
                string itemPath = @"SOFTWARE\WOW6432Node\CymeVel\ePayments\v3";
                // The 32-bit registry view is tried first and the plain key second; the key is
                // closed once the path is read.
                RegistryKey key;
                key = Registry.LocalMachine.OpenSubKey(itemPath);

                if (key != null)
                {
                    // InstallPath is read as a string and the same file name is appended in both
                    // branches; the result is checked again before opening.
                    path = Path.Combine(key.GetValue("InstallPath") as string, "Clover Customer Onboarding Instructions.pdf");
                }
                else
                {
                    itemPath = @"SOFTWARE\CymeVel\ePayments\v3";
                    key = Registry.LocalMachine.OpenSubKey(itemPath);
                    if (key != null)
                    {
                        path = Path.Combine(key.GetValue("InstallPath") as string, "Clover Customer Onboarding Instructions.pdf");
                    }
                }
                key?.Close();

                // If neither registry key opened, path still holds the working-directory path that
                // already failed the first check, so this test fails again and the error box is
                // shown.
                if (File.Exists(path))
                {
                    Process.Start(path);
                }
                else
                {
                    System.Windows.MessageBox.Show("There has been an error and the instructions file can't be found.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }                
            }
        }
    }
}
