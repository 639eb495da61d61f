/*
 * Wraps one device description for a selection list, exposing its serial number and ID as display
 * text and reusing the selection view model's connect command.
 */
using System;
using BeamPeek.Interfaces.Common;
using EvsaLix.UI.ViewModels;
using ReactiveUI;

namespace BeamPeek.UI.ViewModels
{
    public class BeamPeekDeviceViewModel : ViewModelBase
    {
        private bool _isConnected;

        public BeamPeekDeviceViewModel(IBPInfo device, DeviceSelectionViewModel deviceViewModel)
        {
            if (deviceViewModel == null)
            {
                throw new ArgumentNullException("deviceViewModel");
            }

            DataSourceInfo = device;
            // The command belongs to the selection view model and is shared by every device entry,
            // not created per device.
            ToggleConnectionCommand = deviceViewModel.ConnectCommand;
        }

        public ReactiveCommand<BeamPeekDeviceViewModel, BeamPeekDeviceViewModel> ToggleConnectionCommand { get; }

        public IBPInfo DataSourceInfo { get; }
        /// <summary>
        /// Example: SN "123" and ID "A" give "BeamPeek S/N: #123 ID: A".
        /// </summary>
        public string DeviceName => "BeamPeek S/N: #" + this.SerialNumber + " ID: " + this.AliasName;
        public string BeamWatchType { get; }
        public string SerialNumber => this.DataSourceInfo.SN;
        public string AliasName => this.DataSourceInfo.ID;

        public bool IsConnected
        {
            get => _isConnected;
            internal set => UpdateProperty(ref _isConnected, value);
        }
    }
}
