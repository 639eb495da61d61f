namespace Mivelin.PowerMeter.ComLM
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Creation and release of the COM object behind the wrapper.
    /// </summary>
    public partial class MivelinComLMAPI
    {
        /// <summary>
        /// Creates the COM object and hooks its measurement and plug-and-play events.
        /// </summary>
        private void InitializeAPI()
        {
            lock (this)
            {
                _ComLMObject = new MivelinLMMeasurementLib.CoLMMeasurement();
                _ComLMObject.DataReady += _ComLMObject_DataReady;
                _ComLMObject.PlugAndPlay += _ComLMObject_PlugAndPlay;
                _disposed = false;
            }
        }

        /// <summary>
        /// Stops the streams, closes every device, unhooks the events and releases the COM
        /// object; a second call does nothing. Callbacks stay registered for a ResetAPI.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (_disposed) return;
                _disposed = true;
                try
                {
                    StopAllStreams();
                    CloseAll();
                }
                catch (Exception)
                { }
                _deviceHandle = 0;
                _ComLMObject.DataReady -= _ComLMObject_DataReady;
                _ComLMObject.PlugAndPlay -= _ComLMObject_PlugAndPlay;
                if (Marshal.IsComObject(_ComLMObject))
                    Marshal.ReleaseComObject(_ComLMObject);
                _ComLMObject = null;
            }
        }
    }
}
