/*
 * Relays the beam-width basis and configuration-availability callbacks to matching events.
 * ?.Invoke reads each event field once and skips the call when no handler is attached, and
 * UniqueKey is a fresh GUID per instance.
 */
using BeamPeek.Interfaces;
using BeamPeek.Interfaces.BeamPeek;
using System;

namespace BeamPeekCommon.Routers {
    public class BeamwidthBasisRouter : IBeamwidthBasisChange {

        public event Events.Void_Object BeamwidthBasisChange;
        public event Events.Void_Object ConfigurationAvailableChange;

        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public void BeamwidthBasisChanged(object sender) {
            BeamwidthBasisChange?.Invoke(sender);
        }

        public void ConfigurationAvailableChanged(object sender) {
            ConfigurationAvailableChange?.Invoke(sender);
        }
    }
}
