using System;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Mivelin.PowerMeter.ComLM
{
    //Trunks are the heart of the tree pattern and as a result they are the core of the implemented
    //functionality. The trunk is responsible for either returning or creating the APIs though which
    //the system interacts. In other words the trunk is responsible for being a factory for the core
    //components required for a power meter.
    public class ComLMCoreLogicTrunk : CoreLogicTrunk, IPowerMeterCoreLogicTrunk, IDisposable
    {
        /// <summary>
        /// Set only by InitializeMembers, so the API and select-connect objects are registered once
        /// for the life of the trunk.
        /// </summary>
        private bool _initialized;
        private void InitializeMembers()
        {
            _initialized = true;
            // The select-connect object below reads this entry on every use, so the API must be
            // registered first.
            AddInterfaceX(MivelinPowerMeterInterfaces.MIVELIN_COM_LM_API.ToString(), new MivelinComLMAPI());
            // One select-connect object is registered under two keys, so POWERMETERSELECTCONNECT
            // and POWERMETER always resolve to the same instance.
            var comApi = new ComLMSelectConnect(this);
            AddInterfaceX(PowerMeterInterfaces.POWERMETERSELECTCONNECT.ToString(), comApi);
            AddInterfaceX(PowerMeterInterfaces.POWERMETER.ToString(), comApi);
        }

        /// <summary>
        /// The enumerator and config objects are built lazily on first request and cached, without
        /// triggering InitializeMembers.
        /// </summary>
        public override object GetInterfaceX(string interfaceX)
        {
            if (_interfaceDict.ContainsKey(interfaceX))
                return _interfaceDict[interfaceX];

            if (interfaceX == PowerMeterInterfaces.POWERMETERENUMERATOR.ToString())
            {
                _interfaceDict[interfaceX] = new ComLMEnumerator(this);
                return _interfaceDict[interfaceX];
            }

            if (interfaceX == PowerMeterInterfaces.POWERMETERCONFIG.ToString())
            {
                _interfaceDict[interfaceX] = new OphirComLmPMConfig(this);
                return _interfaceDict[interfaceX];
            }

            // Any other key forces the one-time registration before falling back to the base
            // lookup.
            if (!_initialized)
            {
                InitializeMembers();
            }

            return base.GetInterfaceX(interfaceX);
        }

        #region IDisposable
        private bool _disposed;
        public void Dispose()
        {
            // A second call returns at once, and exceptions during release are swallowed so
            // Dispose never throws.
            if (_disposed) return;
            try
            {
                _disposed = true;
                //release the object through their dispose
                var api = _interfaceDict[MivelinPowerMeterInterfaces.MIVELIN_COM_LM_API.ToString()] as IMivelinComLMAPI;
                if (api != null)
                    (api as IDisposable).Dispose();
            }
            catch (Exception)
            { }
        }
        #endregion

        /// <summary>
        /// The flag is set inside InitializeMembers before its own AddInterfaceX calls return here,
        /// so this does not recurse.
        /// </summary>
        public override void AddInterfaceX(string interfaceX, object o)
        {
            if (!_initialized)
            {
                InitializeMembers();
            }
            base.AddInterfaceX(interfaceX, o);
        }
    }
}
