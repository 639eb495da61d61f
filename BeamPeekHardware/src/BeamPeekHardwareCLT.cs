/*
 * Hardware trunk that creates components on request and saves and restores the device's
 * calibration state. Every name handled here except PORT_COMMUNICATOR is built once on first
 * request and then served by the base class.
 */
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using BeamPeek.Interfaces.Hardware;
using BeamPeek.Interfaces.Common;
using Fenreria.Shared;
using System.IO.Ports;
using BeamPeekCommon;
using BeamPeekCommon.Routers;


namespace BeamPeekHardware
{
    public class BeamPeekHardwareCLT : CoreLogicTrunk, IPersistent
    {
        #region Physical Component Creation Methods

        public override object GetInterfaceX(string interfaceX)
        {
            // Never cached: each caller gets its own communicator, and each one tracks its own
            // port.
            if (interfaceX == "PORT_COMMUNICATOR")
                return new BeamPeekPortCommunicator(this);

            // Names not handled here, such as ERROR_LOG, go straight to the base lookup.
            if (!_interfaceDict.ContainsKey(interfaceX))
            {
                if (interfaceX == "ENUMERATOR")
                    AddInterfaceX(interfaceX, new BPEnumerator(this));
                if (interfaceX == "PORT_INJECTOR")
                    AddInterfaceX(interfaceX, new SerialPortInjector());
                if (interfaceX == "PORT_FINDER")
                    AddInterfaceX(interfaceX, new USBToCom());
                if (interfaceX == "DEVICE")
                    AddInterfaceX(interfaceX, new BPDevice(this));
            }
            return base.GetInterfaceX(interfaceX);
        }

        #endregion

        #region Presistence Members

        public IPersistentStateDictionary GetState()
        {
            var d = new PersistentStateDictionary();
            // Device state is nested under "DEVICE"; asking for it creates BPDevice if it does not
            // exist yet.
            d.Add("DEVICE", (GetInterfaceX("DEVICE") as IPersistent).GetState());
            return d;
        }

        public void SetState(IPersistentStateDictionary state)
        {
            if (state == null) return;
            var p = state["DEVICE"];
            (GetInterfaceX("DEVICE") as IPersistent)?.SetState(p as IPersistentStateDictionary);
        }

        #endregion
    }
}
