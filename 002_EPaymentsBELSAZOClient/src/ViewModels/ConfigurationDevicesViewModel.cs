/*
 * Builds the device section of the configuration screen. The constructor wraps each DeviceResult
 * in a DeviceViewModel, looking up its LocationId in the supplied locations, and keeps the raw
 * lists for write-back. Every row shares one EditDeviceCommand, which opens a
 * ConfigurationEditDeviceViewModel through the injected show-popup command. When that popup
 * finishes, the edited row is refreshed and its description and location are copied onto the
 * matching DeviceResult. Both the row and this section are then marked dirty and the popup is
 * closed through the hide-popup command.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Linq;
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class ConfigurationDevicesViewModel : ConfigurationViewModelBase
    {
        /// <summary>
        /// Supplied by the owner. It is executed with the editor view model as parameter to display
        /// the popup, and with null to close it again.
        /// </summary>
        private ICommand ShowPopupCommand { get; set; }
        private ICommand HidePopupCommand { get; set; }


        public ConfigurationDevicesViewModel(ConfigurationViewModel owner, ICommand showPopup, ICommand hidePopup, List<DeviceResult> devices, List<Location> locations)
            : base(owner)
        { 
            this.ShowPopupCommand = showPopup;
            this.HidePopupCommand = hidePopup;

            // Created before the rows below, because each DeviceViewModel receives this command
            // instance in its constructor.
            this.EditDeviceCommand = new DelegateCommand(OnEditDevice);


            DeviceViewModels = new ObservableCollection<DeviceViewModel>();
            foreach(var device in devices)
            {
                // A device whose LocationId matches none of the locations gets a null Location,
                // which DeviceViewModel shows as having no location.
                var location = locations.FirstOrDefault(l => l.LocationId == device.LocationId); 
                DeviceViewModels.Add(new DeviceViewModel(this.EditDeviceCommand, locations)
                {
                    Id = device.DeviceId,
                    ExternalDeviceId = device.ExternalDeviceId,
                    Description = device.Description,
                    Location = location,
                    
                });
            }

            this.Devices = devices;
            this.Locations = locations;
        }

       

        ObservableCollection<DeviceViewModel> deviceViewModels;
        public ObservableCollection<DeviceViewModel> DeviceViewModels
        {
            get
            {
                return this.deviceViewModels;
            }
            set
            {
                deviceViewModels = value;
                this.RaisePropertyChanged("DeviceViewModels");
            }
        }

        List<DeviceResult>  devices;
        public List<DeviceResult> Devices
        {
            get
            {
                return this.devices;
            }
            set
            {
                devices = value;
                this.RaisePropertyChanged("Devices");
            }
        }

        /// <summary>
        /// True only when the row collection exists and holds at least one row; an empty device
        /// list gives false.
        /// </summary>
        public bool HasDevices
        {
            get
            {
                if (DeviceViewModels != null && this.DeviceViewModels.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        List<Location> locations;
        public List<Location> Locations
        {
            get 
            { 
                return this.locations; 
            }
            set
            {
                this.locations = value;
                this.RaisePropertyChanged("Locations");
            }
        }

        public string Name { get { return "Devices"; } }

        /// <summary>
        /// This section returns false, unlike the location and merchant sections, which return
        /// true.
        /// </summary>
        public override bool RequiresSecurity
        {
            get
            {
                return false;
            }
        }

        public ICommand EditDeviceCommand { get; set; }
        private void OnEditDevice(object param)
        {
            // The parameter is expected to be the DeviceViewModel of the row whose edit command
            // was run.
            var deviceViewModel = param as DeviceViewModel;

            var editDevice = new ConfigurationEditDeviceViewModel(deviceViewModel, this.Locations);


            editDevice.CancelledEvent += (sender, e) =>
            {
                HidePopupCommand.Execute(null);
            };

            editDevice.FinishedEvent += (sender, e) =>
            {
                // An empty property name tells bindings that every property of the row may have
                // changed.
                deviceViewModel.RaisePropertyChanged("");

                deviceViewModel.SetDirty();

                // The row's Id was taken from DeviceId in the constructor, so this finds the
                // DeviceResult the row came from; First throws if no device has that id.
                var deviceResult = this.Devices.First(d => d.DeviceId == deviceViewModel.Id);

                deviceResult.Description = deviceViewModel.Description;
                // Reset first so that a device left with no location is written back as LocationId
                // 0. For example, a row moved to location 7 ends with 7, and a cleared one ends
                // with 0.
                deviceResult.LocationId = 0;

                if (deviceViewModel.Location != null)
                {
                    deviceResult.LocationId = deviceViewModel.Location.LocationId;
                }


                this.SetDirty();
                HidePopupCommand.Execute(null);
            };
            ShowPopupCommand.Execute(editDevice);
        }
    }
}
