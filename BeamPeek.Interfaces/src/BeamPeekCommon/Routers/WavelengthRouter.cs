/*
 * Relays the wavelength and configuration-availability callbacks to matching events through
 * ?.Invoke, which reads each event field once and skips the call when no handler is attached;
 * UniqueKey is a fresh GUID per instance.
 */
using BeamPeek.Interfaces;
using BeamPeek.Interfaces.BeamPeek;
using System;

namespace BeamPeekCommon.Routers {
    public class WavelengthRouter : IWavelengthConfigChange {

        public event Events.Void_Object WavelengthChange;
        public event Events.Void_Object ConfigurationAvailableChange;

        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public void WavelengthChanged(object sender) {
            WavelengthChange?.Invoke(sender);
        }

        public void ConfigurationAvailableChanged(object sender) {
            ConfigurationAvailableChange?.Invoke(sender);
        }
    }
}
