/*
 * Exposes two printing options of the practice configuration as bindable properties for the
 * Practice tab. Each setter writes straight into the ConfigurationResult passed to the constructor
 * and then calls SetDirty. SetDirty marks this tab and its owning ConfigurationViewModel dirty.
 * The owner saves that same object, but only when this tab is dirty.
 */
using System.Collections.Generic;
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class ConfigurationPrintingViewModel : ConfigurationViewModelBase
    {
        #region Properties       
        private ConfigurationResult PracticeConfig { get; set; }
        private WorkstationViewModel WorkstationViewModel { get; set; }
        #endregion

        public ConfigurationPrintingViewModel(ConfigurationViewModel owner, 
            ConfigurationResult existingConfig, WorkstationViewModel workstationViewModel,List<DeviceResult> devices)
            : base(owner)
        {
            PracticeConfig = existingConfig;
            WorkstationViewModel = workstationViewModel;
        }

        #region Bindings

        public bool PrintReceipt
        {
            get { return PracticeConfig.PrintReceipt; }
            set { PracticeConfig.PrintReceipt = value; RaisePropertyChanged("PrintReceipt"); SetDirty(); }
        }

        /// <summary>
        /// Fixed tab label; it is not read from the configuration.
        /// </summary>
        public string Name => "Practice";
        
        public bool GroupReportByDevice
        {
            get { return PracticeConfig.GroupReportByDevice; }
            set { PracticeConfig.GroupReportByDevice = value; RaisePropertyChanged("GroupReportByDevice"); SetDirty(); }
        }
        #endregion
    }
}
